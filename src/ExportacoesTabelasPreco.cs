/*
 * Exports price tables as JSON files into a TabelasPreco folder under the export path and packs
 * that folder into a zip. ExportarDados clears the folder, then calls the header exporter and the
 * item exporter, and each of them sets ArquivoIntegrar when it writes a file. With TipoExportacao
 * 0 every row is exported into a fixed TabelasPreco.zip. Any other value exports only rows updated
 * since DataExportacao, and builds a timestamped zip only if something was written. The resulting
 * zip name is then checked with ArquivoOK.
 */
using System;
using System.IO;
using calviFen.StandAlone.Resources.Class.Abstract;
using static calviFenZip.DiversosExtrair;
using static calviFenZip.Compress;
using static calviFenZip.Validacoes;

namespace lantaFen
{
    public class ExportacoesTabelasPreco : ExportacaoDeDados
    {
        private string CaminhoArquivos;
        private string NomeZip;
        /// <summary>
        /// Set by either exporter when it writes a JSON file; on an incremental run it decides
        /// whether a zip is built at all.
        /// </summary>
        private bool ArquivoIntegrar = false;

        public override void ExportarDados()
        {
            CaminhoArquivos = Path.Combine(Configuracoes.CaminhoExportacao, "TabelasPreco");
            // Nothing at all happens unless the price-table export is switched on with the value
            // 1.
            if (Configuracoes.ArquivoTabelasPreco == 1)
            {
                LimparDiretorio(CaminhoArquivos);
                ExportarTabeladePreco();
                ExportarTabeladePrecoItens();
                if (Configuracoes.TipoExportacao == 0)
                {
                    NomeZip = Path.Combine(Configuracoes.CaminhoExportacao, "TabelasPreco.zip");
                    CompressDirectory(NomeZip, "", CaminhoArquivos);
                }
                else if (ArquivoIntegrar)
                {
                    DateTime data = DateTime.Now;
                    // Date parts are not zero-padded, so a time of 9:05:07 ends the name in
                    // _9_5_7.
                    NomeZip = data.Year.ToString() + "_" + data.Month.ToString() + "_" + data.Day.ToString() + "_" + data.Hour.ToString() + "_" + data.Minute.ToString() + "_" + data.Second.ToString();
                    NomeZip = Configuracoes.CaminhoExportacao + "\\TabelasPreco_" + NomeZip + ".zip";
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
                        // Reached only while NomeZip is still null, as on an incremental run of a
                        // fresh instance in which neither exporter wrote a file.
                        Directory.Delete(CaminhoArquivos);
                        if (!ArquivoOK(CaminhoArquivos + ".zip"))
                        {
                            DeletarArquivo(CaminhoArquivos + ".zip");
                        }
                    }
                }
            }
        }

        private void ExportarTabeladePreco()
        {
            string query = string.Empty;
            if (Configuracoes.TipoExportacao == 0)
            {
                query = " SELECT * FROM DBO.TBL_TABELA_PRECOS ";
            }
            else
            {
                // Incremental mode keeps only rows whose DT_ATUALIZACAO is at or after
                // DataExportacao, cut to the minute.
                query = " SELECT * FROM DBO.TBL_TABELA_PRECOS  WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }
            Arquivo = this.GerarJSONEstruraTabela(query, "TBL_TABELA_PRECOS");
            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                this.GeraArquivo(CaminhoArquivos + "\\TabelaPrecoCabecalhos.JSON", Arquivo);
            }
        }

        private void ExportarTabeladePrecoItens()
        {
            string query = string.Empty;
            if (Configuracoes.TipoExportacao == 0)
            {
                query = " SELECT * FROM DBO.SEL_STANDALONE_TABELA_PRECOS_ITENS ";
            }
            else
            {
                query = " SELECT * FROM DBO.SEL_STANDALONE_TABELA_PRECOS_ITENS  WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }
            Arquivo = this.GerarJSONEstruraTabela(query, "TBL_TABELA_PRECOS_ITENS");
            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                this.GeraArquivo(CaminhoArquivos + "\\TabelaPrecoItens.JSON", Arquivo);
            }
        }
    }
}
