/*
 * Gives every xUnit test a throwaway environment: the constructor copies the project's
 * Configuracoes.xml into a new temp folder with CaminhoImportacao and CaminhoExportacao pointed
 * inside it, makes that folder the process's working directory and deletes the rows of the listed
 * tables, and Dispose undoes the directory change and removes the folder. Because the working
 * directory is process-wide, the assembly attribute below turns off parallel tests. The SQL
 * helpers open a new connection per call and number their values @p0, @p1, and so on. Pacote
 * builds input zips, while LinhasDoZip and Entradas read the zips a test gets back.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using calviFen.StandAlone.Resources.Class;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace lantaFen.Tests
{
    /// <summary>
    /// Each test runs in a new working folder with its own Configuracoes.xml (the shipped one, with
    /// folders inside the test folder), against the stand-in database emptied of its rows.
    /// </summary>
    public abstract class Ambiente : IDisposable
    {
        /// <summary>
        /// Every table the constructor empties; a table left out keeps rows from earlier tests.
        /// </summary>
        private static readonly string[] Tabelas =
        {
            "TBL_PDV_ITENS", "TBL_PDV_FORMAS_PAGAMENTO_MULTIPLAS", "TBL_FINANCEIRO_CONTA_CORRENTE_LANCAMENTOS_DIARIOS",
            "TBL_FINANCEIRO_TITULOS_ARECEBER_PARCELAS", "TBL_FINANCEIRO_TITULOS_ARECEBER", "TBL_PDV",
            "TBL_PDV_REDUCAO_Z_ALIQUOTAS_ICMS", "TBL_PDV_REDUCAO_Z_ALIQUOTAS_ISSQN", "TBL_PDV_REDUCAO_Z",
            "TBL_PDV_DEMAIS_DOCUMENTOS", "TBL_NFCE_INUTILIZADAS", "TBL_EMPRESAS_FILIAIS_SERIE_NOTAS", "TBL_PDV_LOG_STANDALONE",
            "TBL_MATERIAIS_ESTOQUE", "TBL_MATERIAIS", "TBL_PDV_IMPRESSORAS", "TBL_PDV_CONFIGURACOES", "TBL_PDV_IMPRESSORAS_MODELOS",
            "TBL_FINANCEIRO_FORMAS_PAGAMENTO", "TBL_ENTIDADES", "TBL_ENDERECO_ESTADOS", "TBL_ENDERECO_CIDADES",
            "TBL_TABELA_PRECOS", "TBL_TABELA_PRECOS_ITENS", "TBL_USUARIOS", "TBL_USUARIOS_GRUPO", "TBL_CME", "TBL_EMPRESAS",
            "TBL_EMPRESAS_FILIAIS", "TBL_MATERIAIS_MARCA", "TBL_PDV_STANDALONE_REGISTROS_EXCLUIDOS"
        };

        /// <summary>
        /// Captured at field initialisation, before the constructor switches directories, so
        /// Dispose can return to it.
        /// </summary>
        private readonly string PastaAnterior = Directory.GetCurrentDirectory();
        /// <summary>
        /// A fresh GUID in "N" form (32 hex digits, no hyphens) gives each test instance its own
        /// folder.
        /// </summary>
        protected readonly string Pasta = Path.Combine(Path.GetTempPath(), "lantaFen-" + Guid.NewGuid().ToString("N"));
        protected string Importacao => Path.Combine(Pasta, "Importacao");
        protected string Exportacao => Path.Combine(Pasta, "Exportacao");

        protected Ambiente()
        {
            Directory.CreateDirectory(Pasta);
            // RaizDoProjeto returns a rooted path, so Path.Combine ignores PastaAnterior. It must
            // run before SetCurrentDirectory, because it searches upward from the current
            // directory.
            XElement xml = XElement.Load(Path.Combine(PastaAnterior, RaizDoProjeto(), "Configuracoes.xml"));
            xml.SetElementValue("CaminhoImportacao", Importacao);
            xml.SetElementValue("CaminhoExportacao", Exportacao);
            xml.Save(Path.Combine(Pasta, "Configuracoes.xml"));
            Directory.SetCurrentDirectory(Pasta);
            // One batch, e.g. "DELETE FROM TBL_PDV_ITENS;\nDELETE FROM
            // TBL_PDV_FORMAS_PAGAMENTO_MULTIPLAS;…", with no parameters.
            Executar(string.Join(";\n", Tabelas.Select(t => "DELETE FROM " + t)));
        }

        private static string RaizDoProjeto()
        {
            string pasta = Directory.GetCurrentDirectory();
            // With no Configuracoes.xml in any ancestor, GetDirectoryName of the root gives null
            // and Path.Combine then throws ArgumentNullException.
            while (!File.Exists(Path.Combine(pasta, "Configuracoes.xml")))
                pasta = Path.GetDirectoryName(pasta);
            return pasta;
        }

        public void Dispose()
        {
            // The directory is restored first, because the test folder is still the current
            // directory until this line.
            Directory.SetCurrentDirectory(PastaAnterior);
            Directory.Delete(Pasta, true);
        }

        /// <summary>
        /// Sets one element of this test's Configuracoes.xml.
        /// </summary>
        protected void Configurar(string elemento, object valor)
        {
            // A relative path, so this edits the copy in the test folder and not the project's
            // file.
            XElement xml = XElement.Load("Configuracoes.xml");
            xml.SetElementValue(elemento, valor);
            xml.Save("Configuracoes.xml");
        }

        protected static SqlConnection Conexao()
        {
            XMLConfiguracoes c = new XMLConfiguracoes();
            return new SqlHelper.SqlDb("testes", c.Servidor, c.NomeBanco, c.Usuario, c.Senha, 30).CnBanco;
        }

        /// <summary>
        /// Runs T-SQL whose values are @p0, @p1, … in order.
        /// </summary>
        protected static int Executar(string sql, params object[] valores)
        {
            // Returns ExecuteNonQuery's count of affected rows. The connection and command are
            // disposed on return.
            using (SqlConnection conexao = Conexao())
            using (SqlCommand comando = Comando(conexao, sql, valores))
                return comando.ExecuteNonQuery();
        }

        protected static object Valor(string sql, params object[] valores)
        {
            using (SqlConnection conexao = Conexao())
            using (SqlCommand comando = Comando(conexao, sql, valores))
                return comando.ExecuteScalar();
        }

        protected static List<Dictionary<string, object>> Linhas(string sql, params object[] valores)
        {
            var linhas = new List<Dictionary<string, object>>();
            using (SqlConnection conexao = Conexao())
            using (SqlCommand comando = Comando(conexao, sql, valores))
            using (SqlDataReader leitor = comando.ExecuteReader())
                while (leitor.Read())
                    linhas.Add(Enumerable.Range(0, leitor.FieldCount).ToDictionary(leitor.GetName, leitor.GetValue));
            return linhas;
        }

        private static SqlCommand Comando(SqlConnection conexao, string sql, object[] valores)
        {
            SqlCommand comando = new SqlCommand(sql, conexao);
            // For example, ("…@p0, @p1", 5, null) binds @p0 = 5 and @p1 = DBNull.Value. A plain
            // null would leave the parameter without a value.
            for (int i = 0; i < valores.Length; i++)
                comando.Parameters.AddWithValue("@p" + i, valores[i] ?? DBNull.Value);
            return comando;
        }

        /// <summary>
        /// A terminal's package: each file name → {"table": rows}, rows as anonymous objects of
        /// text values; zipped into Importacao/Temporarios as the terminal leaves it.
        /// </summary>
        protected void Pacote(string nome, params (string arquivo, string tabela, object[] linhas)[] arquivos)
        {
            // The files are staged in a folder under Pasta, zipped, and then the folder is
            // deleted. CreateFromDirectory throws if a zip of that name already exists in
            // Temporarios.
            string conteudo = Path.Combine(Pasta, nome);
            Directory.CreateDirectory(conteudo);
            foreach (var a in arquivos)
                File.WriteAllText(Path.Combine(conteudo, a.arquivo), JsonConvert.SerializeObject(new Dictionary<string, object[]> { { a.tabela, a.linhas } }));
            Directory.CreateDirectory(Path.Combine(Importacao, "Temporarios"));
            ZipFile.CreateFromDirectory(conteudo, Path.Combine(Importacao, "Temporarios", nome + ".zip"));
            Directory.Delete(conteudo, true);
        }

        /// <summary>
        /// The rows of a JSON file inside an exported zip.
        /// </summary>
        protected static List<Dictionary<string, string>> LinhasDoZip(string zip, string arquivo)
        {
            using (ZipArchive pacote = ZipFile.OpenRead(zip))
            using (StreamReader leitor = new StreamReader(pacote.GetEntry(arquivo).Open()))
            {
                // DateParseHandling.None keeps date strings exactly as exported instead of turning
                // them into DateTime. Single throws unless the file holds exactly one table key.
                var json = JsonConvert.DeserializeObject<Dictionary<string, List<Dictionary<string, string>>>>(leitor.ReadToEnd(), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                return json.Values.Single();
            }
        }

        protected static List<string> Entradas(string zip)
        {
            using (ZipArchive pacote = ZipFile.OpenRead(zip))
                return pacote.Entries.Select(e => e.FullName).OrderBy(e => e, StringComparer.Ordinal).ToList();
        }
    }
}
