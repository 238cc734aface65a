/*
 * Reads and writes the X_SERVIDOR_STANDALONE flag of TBL_CONFIGURACOES_SERVER_APP and forwards
 * error logging. Each method takes its connection from a new Banco, the empty subclass of
 * BancoDeDados. Exceptions in either query are logged through GravarLog instead of being thrown to
 * the caller.
 */
using calviFen.StandAlone.Resources.Class.Abstract;
using System;
using System.Data.SqlClient;
using System.Reflection;

namespace lantaFen
{
    public class DiversosDBServer
    {
        /// <summary>
        /// Método que Grava Log
        /// </summary>
        public static void GravarLog(string Erro, string ErroCompleto, string Funcao)
        {
            new Banco().GravarLog(Erro, ErroCompleto, Funcao);
        }

        /// <summary>
        /// Método que grava se o Servidor é Standalone
        /// </summary>
        public static void GravarOcorrenciaServidor(bool X_SERVIDOR_STANDALONE)
        {
            SqlConnection CnBanco = new Banco().CnBanco;
            // The update runs only on a connection that is already open; otherwise nothing is
            // written and nothing is logged.
            try
            {
                //Verificando se o banco está aberto
                if (CnBanco.State == System.Data.ConnectionState.Open)
                {
                    // Without a WHERE clause the update sets the flag on every row of the table;
                    // true is written as 1 and false as 0.
                    SqlCommand cmd = new SqlCommand(
                       string.Format(@" UPDATE DBO.TBL_CONFIGURACOES_SERVER_APP SET X_SERVIDOR_STANDALONE = {0} ", (X_SERVIDOR_STANDALONE ? 1 : 0)), CnBanco);

                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                //Gravando Log
                DiversosDBServer.GravarLog(e.Message, e.ToString(), MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Método que o Servidor é Standalone
        /// </summary>
        public static string RetornarServidorStandalone()
        {
            String x_servidor_standalone = string.Empty;

            Banco db = new Banco();
            SqlCommand myCommand = new SqlCommand("SELECT X_SERVIDOR_STANDALONE FROM DBO.TBL_CONFIGURACOES_SERVER_APP", db.CnBanco);

            try
            {
                SqlDataReader dr = myCommand.ExecuteReader();
                // When several rows come back the last one wins; no rows or a NULL value leave the
                // empty string.
                while (dr.Read())
                {
                    if (dr.IsDBNull(0))
                    {
                        x_servidor_standalone = string.Empty;
                    }
                    else
                    {
                        x_servidor_standalone = dr[0].ToString();
                    }

                }
                dr.Close();
            }
            catch (Exception e)
            {
                // On failure the error is logged and the method returns whatever was read before
                // it, or the empty string if nothing was.
                DiversosDBServer.GravarLog(e.Message, e.ToString(), MethodBase.GetCurrentMethod().Name);
            }

            return x_servidor_standalone;
        }

        public class Banco : BancoDeDados
        {
        }
    }
}
