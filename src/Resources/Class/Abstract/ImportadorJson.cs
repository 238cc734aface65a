using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace calviFen.StandAlone.Resources.Class.Abstract
{
    /// <summary>
    /// Imports the JSON files that the terminals send: each file holds {"table":[{column: text,
    /// …}, …]}, and each record is updated when it exists or inserted when it does not.
    /// </summary>
    public abstract class ImportadorJson : ImportadorDeArquivos
    {
        /// <summary>
        /// A primary-key column of the table being imported.
        /// </summary>
        public class Chave
        {
            public string Coluna { get; set; }
            public bool Identity { get; set; }
        }

        /// <summary>
        /// Table → prefix of the names of its files.
        /// </summary>
        public abstract Dictionary<string, string> Importacao { get; }

        /// <summary>
        /// Only an import that integrates sales runs.
        /// </summary>
        public abstract bool IntegrarVendas { get; }

        protected string TabelaDeImportacao { get; set; }

        /// <summary>
        /// The parts of the file name, without extension, split at '_'.
        /// </summary>
        protected string[] DadosDoArquivo { get; set; }

        protected List<Chave> Chaves { get; set; }

        protected Dictionary<string, SqlDbType> TiposDeDadosDaTabela { get; set; }

        /// <summary>
        /// Imports every file of every table in Importacao; an imported file is deleted, so the
        /// next cycle does not import it again. A file that fails is logged and left in place.
        /// </summary>
        public virtual void ImportarESalvar()
        {
            if (!IntegrarVendas)
                return;

            foreach (KeyValuePair<string, string> importacao in Importacao)
            {
                foreach (string arquivo in ObterListaDeArquivos(importacao.Value))
                {
                    try
                    {
                        ProcessarImportacaoDoArquivo(importacao.Key, Path.GetFileName(arquivo), arquivo);
                        File.Delete(arquivo);
                    }
                    catch (Exception e)
                    {
                        GravarLog(e.Message, e.ToString(), Path.GetFileName(arquivo));
                    }
                    finally
                    {
                        FecharConexoes();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the table's columns and keys, then each record of the file in file order; a
        /// record that fails ends the file, which ImportarESalvar logs and leaves in place, so no
        /// child file is imported against the key of another record. The connections a record
        /// opened are closed after it.
        /// </summary>
        protected virtual void ProcessarImportacaoDoArquivo(string TabelaDeTrabalho, string fileLog, string arquivo)
        {
            TabelaDeImportacao = TabelaDeTrabalho;
            DadosDoArquivo = Path.GetFileNameWithoutExtension(arquivo).Split('_');
            LerEstruturaDaTabela(TabelaDeTrabalho);

            JObject conteudo;
            using (JsonTextReader leitor = new JsonTextReader(File.OpenText(arquivo)) { DateParseHandling = DateParseHandling.None })
            {
                conteudo = JObject.Load(leitor);
            }

            foreach (JObject registro in conteudo.Properties().First().Value)
            {
                Dictionary<string, object> dados = registro.Properties().ToDictionary(p => p.Name, p => p.Value.Type == JTokenType.Null ? DBNull.Value : (object)(string)p.Value);
                try
                {
                    if (VerificaSeRegistroExiste(TabelaDeTrabalho, dados))
                        Atualizar(TabelaDeTrabalho, dados);
                    else
                        Inserir(TabelaDeTrabalho, string.Empty, dados);
                }
                finally
                {
                    FecharConexoes();
                }
            }
        }

        private void LerEstruturaDaTabela(string tabela)
        {
            using (SqlConnection conexao = CnBanco)
            {
                List<DataRow> colunas = SqlHelper.ObterEsquemaDaTabela(conexao, tabela).Rows.Cast<DataRow>().ToList();
                TiposDeDadosDaTabela = colunas.ToDictionary(c => (string)c["ColumnName"], c => (SqlDbType)(int)c["ProviderType"]);

                SqlCommand comando = new SqlCommand(@"SELECT KCU.COLUMN_NAME FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS TC
                    INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE KCU ON KCU.CONSTRAINT_NAME = TC.CONSTRAINT_NAME AND KCU.TABLE_NAME = TC.TABLE_NAME
                    WHERE TC.CONSTRAINT_TYPE = 'PRIMARY KEY' AND TC.TABLE_NAME = @TABELA ORDER BY KCU.ORDINAL_POSITION", conexao);
                comando.Parameters.AddWithValue("@TABELA", tabela);

                Chaves = new List<Chave>();
                using (SqlDataReader leitor = comando.ExecuteReader())
                {
                    while (leitor.Read())
                    {
                        string coluna = leitor.GetString(0);
                        Chaves.Add(new Chave { Coluna = coluna, Identity = colunas.Any(c => coluna.Equals(c["ColumnName"]) && (bool)c["IsIdentity"]) });
                    }
                }
            }
        }

        /// <summary>
        /// The rows of the table; the caller disposes the reader, which closes its connection.
        /// </summary>
        protected virtual SqlDataReader Consultar(string tabela)
        {
            return new SqlCommand(string.Format("SELECT * FROM {0}", tabela), CnBanco).ExecuteReader(CommandBehavior.CloseConnection);
        }

        /// <summary>
        /// The [Description] of the method, or its name when it has none.
        /// </summary>
        protected string ObterDescricaoDoMetodo(MethodBase metodo)
        {
            DescriptionAttribute descricao = (DescriptionAttribute)metodo.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault();
            return descricao == null ? metodo.Name : descricao.Description;
        }

        protected abstract List<string> ObterListaDeArquivos(string arquivo);

        protected abstract bool VerificaSeRegistroExiste(string tabela, Dictionary<string, object> dados);

        protected abstract void Atualizar(string tabela, Dictionary<string, object> dados);

        protected abstract void Inserir(string tabela, string SqlQuery, Dictionary<string, object> dados);
    }
}
