using System;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace calviFen.StandAlone.Resources.Class.Abstract
{
    /// <summary>
    /// Base of the exports: each writes the rows of its tables as JSON files and zips them.
    /// </summary>
    public abstract class ExportacaoDeDados : BancoDeDados
    {
        /// <summary>
        /// The JSON of the table being exported.
        /// </summary>
        protected string Arquivo { get; set; }

        public abstract void ExportarDados();

        /// <summary>
        /// Runs the query on its own connection and returns {"tabela":[{column: text, …}, …]},
        /// rows in query order, or null when the query returns no row. Values are text: bit
        /// "1"/"0", dates "yyyy-MM-dd HH:mm:ss", numbers with a dot, binary in Base64, NULL null.
        /// </summary>
        protected string GerarJSONEstruraTabela(string sql, string tabela)
        {
            using (SqlConnection conexao = CnBanco)
            using (SqlCommand comando = new SqlCommand(sql, conexao))
            using (SqlDataReader leitor = comando.ExecuteReader())
            {
                if (!leitor.HasRows)
                    return null;

                StringWriter texto = new StringWriter(CultureInfo.InvariantCulture);
                using (JsonTextWriter json = new JsonTextWriter(texto))
                {
                    json.WriteStartObject();
                    json.WritePropertyName(tabela);
                    json.WriteStartArray();
                    while (leitor.Read())
                    {
                        json.WriteStartObject();
                        for (int i = 0; i < leitor.FieldCount; i++)
                        {
                            json.WritePropertyName(leitor.GetName(i));
                            json.WriteValue(ValorComoTexto(leitor.GetValue(i)));
                        }
                        json.WriteEndObject();
                    }
                    json.WriteEndArray();
                    json.WriteEndObject();
                }
                return texto.ToString();
            }
        }

        private static string ValorComoTexto(object valor)
        {
            switch (valor)
            {
                case DBNull _:
                    return null;
                case bool bit:
                    return bit ? "1" : "0";
                case DateTime data:
                    return data.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                case byte[] binario:
                    return Convert.ToBase64String(binario);
                default:
                    return Convert.ToString(valor, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Writes the text to the path, whose parts may be joined with backslashes.
        /// </summary>
        protected void GeraArquivo(string caminho, string conteudo)
        {
            File.WriteAllText(caminho.Replace('\\', Path.DirectorySeparatorChar), conteudo);
        }
    }
}
