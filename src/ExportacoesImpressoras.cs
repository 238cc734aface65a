/*
 * Exports point-of-sale configuration, printer models and printers as JSON into an Impressoras
 * folder under the export path, then compresses it into a zip. ExportarDados clears the folder,
 * runs the three exporters in that order and applies the same zip naming and follow-up check as
 * the other exporters. The private methods share the inherited Arquivo member and set
 * ArquivoIntegrar whenever they write a file. TipoExportacao 0 exports everything; any other value
 * exports only rows whose DT_ATUALIZACAO is at or after DataExportacao.
 */
using calviFen.StandAlone.Resources.Class.Abstract;
using calviFenZip;
using System;
using System.Data.SqlClient;
using System.IO;

namespace lantaFen
{
    public class ExportacoesImpressoras : ExportacaoDeDados
    {
        string CaminhoArquivos;
        string NomeZip;
        /// <summary>
        /// Decides whether an incremental run builds a timestamped zip; it stays false when no
        /// exporter wrote a file.
        /// </summary>
        private bool ArquivoIntegrar = false;

        public override void ExportarDados()
        {
            //Caminho de Gerenciamento de Arquivos serem salvos
            CaminhoArquivos = Path.Combine(Configuracoes.CaminhoExportacao, "Impressoras");

            //Executar se estiver marcado a exportação para os desktops
            if (Configuracoes.ArquivoImpressoras == 1)
            {
                DiversosExtrair.LimparDiretorio(CaminhoArquivos);

                ExportarImpressorasConfiguracoes();
                ExportarImpressorasModelos();
                ExportarImpressoras();
                // A full export builds Impressoras.zip even when no file was written.
                if (Configuracoes.TipoExportacao == 0)
                {
                    NomeZip = Path.Combine(Configuracoes.CaminhoExportacao, "Impressoras.zip");
                    calviFenZip.Compress.CompressDirectory(NomeZip, "", CaminhoArquivos);
                }
                else
                {
                    if (ArquivoIntegrar)
                    {
                        DateTime data = DateTime.Now;
                        NomeZip = data.Year.ToString() + "_" + data.Month.ToString() + "_" + data.Day.ToString() + "_" + data.Hour.ToString() + "_" + data.Minute.ToString() + "_" + data.Second.ToString();
                        // Timestamp parts are not zero-padded; the zip goes beside the Impressoras
                        // folder, named Impressoras_ followed by the timestamp.
                        NomeZip = Configuracoes.CaminhoExportacao + @"\Impressoras_" + NomeZip + ".zip";

                        calviFenZip.Compress.CompressDirectory(NomeZip, "", CaminhoArquivos);
                    }
                }

                if (!Validacoes.ArquivoOK(NomeZip))
                {
                    if (NomeZip != null)
                    {
                        // The rejected zip is moved to ArquivosInvalidos under the export path,
                        // then the folder is compressed again to the same name.
                        DiversosExtrair.MoverArquivoUnico(NomeZip, Configuracoes.CaminhoExportacao + "\\ArquivosInvalidos\\");
                        calviFenZip.Compress.CompressDirectory(NomeZip, "", CaminhoArquivos);
                    }
                    else
                    {
                        // Reached only when NomeZip is null, an incremental run with no files;
                        // Directory.Delete throws IOException if the folder is not empty.
                        Directory.Delete(CaminhoArquivos);
                        if (!Validacoes.ArquivoOK(CaminhoArquivos + ".zip"))
                        {
                            calviFenZip.DiversosExtrair.DeletarArquivo(CaminhoArquivos + ".zip");
                        }
                    }

                }

            }
        }

        /// <summary>
        /// Exportar Configurações do PDV
        /// </summary>
        private void ExportarImpressorasConfiguracoes()
        {
            string Sql = string.Empty;
            //Verificar o tipo de exportação
            if (Configuracoes.TipoExportacao == 0)
            {
                // A full export puts every TBL_PDV_CONFIGURACOES row into the single
                // ConfiguracoesPDV.JSON; the incremental query adds an ORDER BY CD_IMPRESSORA.
                Sql = @" SELECT * FROM DBO.TBL_PDV_CONFIGURACOES  ";    //Todos
            }
            else
            {
                //Somente os que foram alterados depois da quantidade de Dias
                Sql = @" SELECT * FROM DBO.TBL_PDV_CONFIGURACOES WHERE  DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + @"', 102)  ORDER BY CD_IMPRESSORA  ";
            }

            //PEGANDO  DADOS 
            Arquivo = base.GerarJSONEstruraTabela(Sql, "TBL_PDV_CONFIGURACOES");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                //GERANDO TBL_PDV_CONFIGURACOES
                base.GeraArquivo(CaminhoArquivos + "\\ConfiguracoesPDV.JSON", Arquivo);
            }
        }

        /// <summary>
        /// Models are exported only on a full export; an incremental run writes no
        /// ImpressorasModelo.JSON and leaves ArquivoIntegrar untouched here.
        /// </summary>
        private void ExportarImpressorasModelos()
        {
            //Verificar o tipo de exportação
            if (Configuracoes.TipoExportacao == 0)
            {
                //PEGANDO  DADOS 
                Arquivo = base.GerarJSONEstruraTabela(@" SELECT * FROM DBO.TBL_PDV_IMPRESSORAS_MODELOS ", "TBL_PDV_IMPRESSORAS_MODELOS");

                if (Arquivo != null)
                {
                    //GERANDO TBL_PDV_IMPRESSORAS_MODELOS
                    ArquivoIntegrar = true;
                    base.GeraArquivo(CaminhoArquivos + "\\ImpressorasModelo.JSON", Arquivo);

                }
            }
        }

        /// <summary>
        /// Exportar Impressoras
        /// </summary>
        private void ExportarImpressoras()
        {
            // Declared outside the try so that the finally block can close the reader whether the
            // loop completes or throws.
            SqlDataReader dr = null;
            try
            {
                string Sql = string.Empty;
                //Verificar o tipo de exportação
                if (Configuracoes.TipoExportacao == 0)
                {
                    Sql = @" SELECT CD_IMPRESSORA, NR_SERIE FROM DBO.TBL_PDV_IMPRESSORAS ORDER BY CD_IMPRESSORA  ";    //Todos
                }
                else
                {
                    //Somente os que foram alterados depois da quantidade de Dias
                    Sql = @" SELECT CD_IMPRESSORA, NR_SERIE FROM DBO.TBL_PDV_IMPRESSORAS WHERE  DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + @"', 102)  ORDER BY CD_IMPRESSORA  ";
                }

                SqlCommand myCommand = new SqlCommand(Sql, CnBanco);

                dr = myCommand.ExecuteReader();
                while (dr.Read())
                {
                    // A NULL NR_SERIE gives empty text, so printer 3 without a serial number is
                    // written as Impressoras_3_.JSON, and with serial AB12 as
                    // Impressoras_3_AB12.JSON.
                    string Codigo = dr[0].ToString();
                    string NumeroSerie = dr[1].ToString();

                    //PEGANDO  DADOS 
                    Arquivo = base.GerarJSONEstruraTabela(@"  SELECT *  FROM DBO.SEL_STANDALONE_IMPRESSORAS WHERE CD_IMPRESSORA = " + Codigo + @"  ", "TBL_PDV_IMPRESSORAS");

                    // The list of printers and the date filter come from TBL_PDV_IMPRESSORAS,
                    // while each printer's data comes from SEL_STANDALONE_IMPRESSORAS; that JSON
                    // is still labelled TBL_PDV_IMPRESSORAS.
                    if (Arquivo != null)
                    {
                        ArquivoIntegrar = true;
                        //GERANDO 
                        base.GeraArquivo(CaminhoArquivos + "\\Impressoras_" + Codigo + "_" + NumeroSerie + ".JSON", Arquivo);
                    }
                }
            }
            catch (Exception)
            {
                // Passed on as it is, with its type and stack trace.
                throw;
            }
            finally { if (dr != null) dr.Close(); }

        }
    }
}
