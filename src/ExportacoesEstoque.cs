/*
 * Exports stock rows as one JSON file per branch and material into an Estoque folder under the
 * export path, then compresses that folder into a zip. ExportarDados clears the folder, runs
 * ExportarEstoque and names the zip Estoque.zip when TipoExportacao is 0, or a timestamped name
 * when an incremental run wrote a file. The same follow-up check on the zip as in the other
 * exporters runs last.
 */
using calviFen.StandAlone.Resources.Class.Abstract;
using calviFenZip;
using System;
using System.Data.SqlClient;
using System.IO;

namespace lantaFen
{
    public class ExportacoesEstoque : ExportacaoDeDados
    {
        string CaminhoArquivos;
        string NomeZip;
        /// <summary>
        /// Set by ExportarEstoque when any file is written; it decides whether an incremental run
        /// builds a zip at all.
        /// </summary>
        private bool ArquivoIntegrar = false;

        public override void ExportarDados()
        {
            //Caminho de Gerenciamento de Arquivos serem salvos
            CaminhoArquivos = Path.Combine(Configuracoes.CaminhoExportacao, "Estoque");

            //Executar se estiver marcado a exportação para os desktops
            if (Configuracoes.ArquivoEstoque == 1)
            {
                DiversosExtrair.LimparDiretorio(CaminhoArquivos);

                ExportarEstoque();
                // A full export builds Estoque.zip even if no stock row produced a file.
                if (Configuracoes.TipoExportacao == 0)
                {
                    NomeZip = Path.Combine(Configuracoes.CaminhoExportacao, "Estoque.zip");
                    calviFenZip.Compress.CompressDirectory(NomeZip, "", CaminhoArquivos);
                }
                else
                {
                    if (ArquivoIntegrar)
                    {
                        DateTime data = DateTime.Now;
                        NomeZip = data.Year.ToString() + "_" + data.Month.ToString() + "_" + data.Day.ToString() + "_" + data.Hour.ToString() + "_" + data.Minute.ToString() + "_" + data.Second.ToString();
                        NomeZip = Configuracoes.CaminhoExportacao + @"\Estoque_" + NomeZip + ".zip";

                        calviFenZip.Compress.CompressDirectory(NomeZip, "", CaminhoArquivos);
                    }
                }

                if (!Validacoes.ArquivoOK(NomeZip))
                {
                    if (NomeZip != null)
                    {
                        DiversosExtrair.MoverArquivoUnico(NomeZip, Configuracoes.CaminhoExportacao + "\\ArquivosInvalidos\\");
                        calviFenZip.Compress.CompressDirectory(NomeZip, "", CaminhoArquivos);
                    }
                    else
                    {
                        // Reached only when NomeZip is null, an incremental run with no stock
                        // files; the non-recursive delete throws IOException if the folder is not
                        // empty.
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
        /// Exportar Estoque
        /// </summary>
        private void ExportarEstoque()
        {
            string Sql = string.Empty;

            //Verificar o tipo de exportação
            if (Configuracoes.TipoExportacao == 0)
            {
                Sql = @" SELECT CD_FILIAL, CD_MATERIAL FROM DBO.TBL_MATERIAIS_ESTOQUE ORDER BY CD_FILIAL, CD_MATERIAL  ";    //Todos
            }
            else
            {
                //Somente os que foram alterados depois da quantidade de Dias
                Sql = @"SELECT A.CD_FILIAL, A.CD_MATERIAL FROM DBO.TBL_MATERIAIS_ESTOQUE A  INNER JOIN DBO.TBL_MATERIAIS B ON B.CD_MATERIAL = A.CD_MATERIAL  WHERE  A.DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + @"', 102) OR B.DT_CADASTRO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + @"', 102) ORDER BY A.CD_FILIAL, A.CD_MATERIAL  ";
            }

            // The incremental query also picks stock rows whose material has a DT_CADASTRO in
            // TBL_MATERIAIS at or after DataExportacao, even if the stock row itself is older.
            SqlCommand myCommand = new SqlCommand(Sql, CnBanco);

            SqlDataReader dr = myCommand.ExecuteReader();
            while (dr.Read())
            {
                // Both keys go into the per-row query and into the file name; branch 2 with
                // material 1050 gives ESTOQUE_2_1050.JSON.
                string CodigoFilial = dr[0].ToString();
                string CodigoMaterial = dr[1].ToString();

                //PEGANDO  DADOS 
                Arquivo = base.GerarJSONEstruraTabela(@"  SELECT CD_MATERIAL, CD_FILIAL, NR_ESTOQUE_DISPONIVEL, DT_ULTIMA_COMPRA, DT_MOVKARDEX, VL_CUSTO_MEDIO, VL_ULTIMA_COMPRA, CD_EMPRESA, VL_CUSTO_FINAL_MEDIO, VL_CUSTO_FINAL, DT_ATUALIZACAO FROM DBO.TBL_MATERIAIS_ESTOQUE  WHERE CD_FILIAL = " + CodigoFilial + @" AND CD_MATERIAL =  " + CodigoMaterial + @"  ", "TBL_MATERIAIS_ESTOQUE");

                // When the per-row query yields a null Arquivo, that branch and material get no
                // file and ArquivoIntegrar is left as it was.
                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;
                    //GERANDO 
                    base.GeraArquivo(CaminhoArquivos + "\\ESTOQUE_" + CodigoFilial + "_" + CodigoMaterial + ".JSON", Arquivo);
                }
            }

            dr.Close();
        }
    }
}
