/*
 * Exports user data as JSON files into a Usuarios folder under the export path and zips that
 * folder. ExportarDados clears the folder and runs four exporters in order: groups, departments,
 * users, then shortcut keys. Each exporter sets ArquivoIntegrar when it writes a file.
 * TipoExportacao 0 exports everything into a fixed Usuarios.zip. Other values export rows changed
 * since DataExportacao and zip only when something was written. Shortcut keys are exported in full
 * mode only, and users are written as one file per user code.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using calviFen.StandAlone.Resources.Class.Abstract;
using static calviFenZip.DiversosExtrair;
using static calviFenZip.Compress;
using static calviFenZip.Validacoes;


namespace lantaFen
{
    public class ExportacoesUsuarios : ExportacaoDeDados
    {
        private string CaminhoArquivos;
        private string NomeZip;
        /// <summary>
        /// Shared by the four exporters; it stays false on an incremental run where every query
        /// returns nothing, so no timestamped zip is built.
        /// </summary>
        private bool ArquivoIntegrar = false;

        public override void ExportarDados()
        {
            CaminhoArquivos = Path.Combine(Configuracoes.CaminhoExportacao, "Usuarios");
            // The whole user export runs only when ArquivoUsuarios equals 1.
            if (Configuracoes.ArquivoUsuarios == 1)
            {
                LimparDiretorio(CaminhoArquivos);
                ExportarGrupoUsuarios();
                ExportarDepartamentos();
                ExportarUsuarios();
                ExportarTeclasUsuario();
                if (Configuracoes.TipoExportacao == 0)
                {
                    NomeZip = Path.Combine(Configuracoes.CaminhoExportacao, "Usuarios.zip");
                    CompressDirectory(NomeZip, "", CaminhoArquivos);
                }
                else if (ArquivoIntegrar)
                {
                    DateTime data = DateTime.Now;
                    // The timestamped incremental name goes into NomeZip, which the check below
                    // validates.
                    NomeZip = data.Year.ToString() + "_" + data.Month.ToString() + "_" + data.Day.ToString() + "_" + data.Hour.ToString() + "_" + data.Minute.ToString() + "_" + data.Second.ToString();
                    NomeZip = Configuracoes.CaminhoExportacao + "\\Usuarios_" + NomeZip + ".zip";
                    CompressDirectory(NomeZip, "", CaminhoArquivos);
                }
                if (!ArquivoOK(NomeZip))
                {
                    if (NomeZip != null)
                    {
                        MoverArquivoUnico(NomeZip, Configuracoes.CaminhoExportacao + "\\ArquivosInvalidos\\");
                        CompressDirectory(NomeZip, "", CaminhoArquivos);
                    }
                    else
                    {
                        // Only reached with NomeZip null, meaning no zip name was ever set on this
                        // instance; the export folder itself is then deleted.
                        Directory.Delete(CaminhoArquivos);
                        if (!ArquivoOK(CaminhoArquivos + ".zip"))
                        {
                            DeletarArquivo(CaminhoArquivos + ".zip");
                        }
                    }
                }
            }
        }


        private void ExportarTeclasUsuario()
        {
            // In any mode other than 0 this exporter writes nothing and leaves ArquivoIntegrar
            // untouched.
            if (Configuracoes.TipoExportacao == 0)
            {
                Arquivo = this.GerarJSONEstruraTabela("SELECT * FROM DBO.TBL_TECLAS_USUARIO ", "TBL_TECLAS_USUARIO");
                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;
                    this.GeraArquivo(CaminhoArquivos + "\\TeclasAtalhoUsuarios.JSON", Arquivo);

                }
            }
        }

        private void ExportarDepartamentos()
        {
            string query = string.Empty;
            if (Configuracoes.TipoExportacao == 0)
            {
                query = " SELECT * FROM DBO.TBL_DEPARTAMENTOS ";
            }
            else
            {
                query = " SELECT * FROM DBO.TBL_DEPARTAMENTOS  WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }
            Arquivo = this.GerarJSONEstruraTabela(query, "TBL_DEPARTAMENTOS");
            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                this.GeraArquivo(CaminhoArquivos + "\\Departamentos.JSON", Arquivo);
            }
        }

        private void ExportarGrupoUsuarios()
        {
            string query = string.Empty;
            if (Configuracoes.TipoExportacao == 0)
            {
                query = " SELECT * FROM DBO.TBL_USUARIOS_GRUPO ";
            }
            else
            {
                // DataExportacao is formatted as yyyy-MM-dd HH:mm, so seconds are dropped: with a
                // stamp of 10:30:45, a row updated at 10:30:10 is still included.
                query = " SELECT * FROM DBO.TBL_USUARIOS_GRUPO  WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }
            Arquivo = this.GerarJSONEstruraTabela(query, "TBL_USUARIOS_GRUPO");
            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                this.GeraArquivo(CaminhoArquivos + "\\UsuariosGrupo.JSON", Arquivo);
            }

        }

        private void ExportarUsuarios()
        {
            string query = string.Empty;
            // Only user codes are read here; full mode takes every user, incremental mode only
            // those with DT_ATUALIZACAO at or after DataExportacao.
            if (Configuracoes.TipoExportacao == 0)
            {
                query = " SELECT CD_CODUSUARIO FROM DBO.TBL_USUARIOS ";
            }
            else
            {
                query = " SELECT CD_CODUSUARIO FROM DBO.TBL_USUARIOS  WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }
            SqlCommand cmd = new SqlCommand(query, CnBanco);
            // The reader stays open while each user's row is fetched on a connection of its own.
            SqlDataReader rdr = cmd.ExecuteReader();
            while (rdr.Read())
            {
                string cdcodusuario = rdr[0].ToString();
                // Each code's row is then fetched from SEL_STANDALONE_USUARIOS with no date
                // filter; single quotes are doubled inside the literal, so a code O'B is sent as
                // 'O''B'.
                Arquivo = this.GerarJSONEstruraTabela("SELECT  * FROM DBO.SEL_STANDALONE_USUARIOS WHERE CD_CODUSUARIO = '" + cdcodusuario.Replace("'", "''") + "'  ", "TBL_USUARIOS");
                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;
                    // One file per user: code 15 gives Usuarios_15.JSON; the file name uses the
                    // code as read, without the quote doubling.
                    this.GeraArquivo(CaminhoArquivos + "\\Usuarios_" + cdcodusuario + ".JSON", Arquivo);
                }
            }
            rdr.Close();
        }
        
    }
}
