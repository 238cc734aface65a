using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace calviFen.StandAlone.Resources.Class.Abstract
{
    /// <summary>
    /// The settings and the ERP database. Each CnBanco access returns a new, open connection, so
    /// a connection closed by one call never breaks a command made on another; the object keeps
    /// them until FecharConexoes.
    /// </summary>
    public abstract class BancoDeDados
    {
        private readonly List<SqlConnection> Conexoes = new List<SqlConnection>();

        public XMLConfiguracoes Configuracoes { get; } = new XMLConfiguracoes();

        public SqlConnection CnBanco
        {
            get
            {
                SqlConnection conexao = new SqlHelper.SqlDb(GetType().Name, Configuracoes.Servidor, Configuracoes.NomeBanco, Configuracoes.Usuario, Configuracoes.Senha, 120).CnBanco;
                Conexoes.Add(conexao);
                return conexao;
            }
        }

        /// <summary>
        /// Closes every connection CnBanco handed out; for when none of them is in use any more.
        /// </summary>
        protected void FecharConexoes()
        {
            Conexoes.ForEach(c => c.Dispose());
            Conexoes.Clear();
        }

        public void GravarLog(string Erro, string ErroCompleto, string Funcao)
        {
            using (SqlConnection conexao = CnBanco)
            using (SqlCommand comando = new SqlCommand("INSERT INTO TBL_PDV_LOG_STANDALONE (DS_ERRO, DS_ERRO_COMPLETO, DS_FUNCAO, DT_CADASTRO) VALUES (@DS_ERRO, @DS_ERRO_COMPLETO, @DS_FUNCAO, @DT_CADASTRO)", conexao))
            {
                comando.Parameters.AddWithValue("@DS_ERRO", Erro);
                comando.Parameters.AddWithValue("@DS_ERRO_COMPLETO", ErroCompleto);
                comando.Parameters.AddWithValue("@DS_FUNCAO", Funcao);
                comando.Parameters.AddWithValue("@DT_CADASTRO", DateTime.Now);
                comando.ExecuteNonQuery();
            }
        }
    }
}
