/*
 * Configures the shared PDV import for receivable installment records. It maps table
 * TBL_FINANCEIRO_TITULOS_ARECEBER_PARCELAS to files prefixed ContasReceberParcelas_ and supplies
 * CD_LANCAMENTO and NR_PARCELA as the lookup keys. It also finds the files that belong to one
 * coupon.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using lantaFen.Resources.Class.Abstract;

namespace lantaFen.Resources.Class
{
    public class ImportarContasReceberParcelasPDV : ImportacaoVendasPDV
    {
        /// <summary>
        /// Must be set before ObterListaDeArquivos runs, which reads entries 1 to 4, so it needs at
        /// least five.
        /// </summary>
        public String[] DadosdoArquivoCupom { get; set; }

        public ImportarContasReceberParcelasPDV():base()
        {

        }
        public ImportarContasReceberParcelasPDV(int cd_PDV, String nr_Cupom, String nr_Serie, String dt_Cupom, int cd_Empresa, int cd_Filial, int cd_Lancamento_FinanceiroCR) : base( cd_PDV, nr_Cupom, nr_Serie, dt_Cupom, cd_Empresa,cd_Filial, cd_Lancamento_FinanceiroCR)
        {

        }

        public override Dictionary<String, String> Importacao
        {
            get
            {
                return new Dictionary<string, string>() { { "TBL_FINANCEIRO_TITULOS_ARECEBER_PARCELAS", "ContasReceberParcelas_" } };
            }
        }

        protected override IEnumerable<string> ChavesDeConsulta
        {
            get
            {
                return new List<string>() { "CD_LANCAMENTO", "NR_PARCELA" };
            }
        }

        protected override void Atualizar(String tabela, Dictionary<string, object> dados)
        {

        }
        protected override List<String> ObterListaDeArquivos(string arquivo)
        {
           // For example, arquivo "ContasReceberParcelas" with entries "3", "1050", "1" and "7"
           // gives "ContasReceberParcelas_3_1050_1_7_", and since that lacks "JSON", "*.JSON" is
           // appended.
           var filtroArquivo = String.Format("{0}{1}_{2}_{3}_{4}_",
                    arquivo.EndsWith("_") ? arquivo : arquivo + "_",
                    DadosdoArquivoCupom[1],
                    DadosdoArquivoCupom[2],
                    DadosdoArquivoCupom[3],
                    DadosdoArquivoCupom[4]);

            // Searches Configuracoes.CaminhoImportacao and all of its subdirectories.
            return (Directory.GetFiles(Configuracoes.CaminhoImportacao, filtroArquivo.Contains("JSON") ? filtroArquivo : String.Format("{0}*.JSON",filtroArquivo ), SearchOption.AllDirectories).AsParallel().AsEnumerable()).ToList();
        }

    }
}
