using System.Data;
using System.Data.SqlClient;

namespace calviFen.StandAlone.Resources.Class
{
    public static class SqlHelper
    {
        /// <summary>
        /// A database named by server, database and login; each CnBanco access opens a new
        /// connection.
        /// </summary>
        public class SqlDb
        {
            private readonly string StringDeConexao;

            public SqlDb(string nome, string servidor, string banco, string usuario, string senha, int timeout)
            {
                StringDeConexao = new SqlConnectionStringBuilder
                {
                    ApplicationName = nome,
                    DataSource = servidor,
                    InitialCatalog = banco,
                    UserID = usuario,
                    Password = senha,
                    ConnectTimeout = timeout
                }.ConnectionString;
            }

            public SqlConnection CnBanco
            {
                get
                {
                    SqlConnection conexao = new SqlConnection(StringDeConexao);
                    conexao.Open();
                    return conexao;
                }
            }

            /// <summary>
            /// The reader closes the command's connection when it is disposed.
            /// </summary>
            public SqlDataReader ExecuteReader(SqlCommand command)
            {
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
        }

        /// <summary>
        /// The columns of the table (name, ProviderType, IsIdentity…), read without rows.
        /// </summary>
        public static DataTable ObterEsquemaDaTabela(SqlConnection conexao, string tabela)
        {
            using (SqlCommand comando = new SqlCommand(string.Format("SELECT * FROM {0} WHERE 1 = 0", tabela), conexao))
            using (SqlDataReader leitor = comando.ExecuteReader())
            {
                return leitor.GetSchemaTable();
            }
        }
    }
}
