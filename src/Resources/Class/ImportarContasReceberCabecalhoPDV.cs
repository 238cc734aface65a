using System.Collections.Generic;
using lantaFen.Resources.Class.Abstract;

namespace lantaFen.Resources.Class
{
    /// <summary>
    /// Imports the receivable headers of one receipt, each followed by its installments, which are
    /// linked to the key this server gave the header.
    /// </summary>
    public class ImportarContasReceberCabecalhoPDV : ImportacaoVendasPDV
    {
        public ImportarContasReceberCabecalhoPDV(int cd_PDV, string nr_Cupom, string nr_Serie, string dt_Cupom, int cd_Empresa, int cd_Filial, int cd_Lancamento_FinanceiroCR)
            : base(cd_PDV, nr_Cupom, nr_Serie, dt_Cupom, cd_Empresa, cd_Filial, cd_Lancamento_FinanceiroCR)
        { }

        public override Dictionary<string, string> Importacao => new Dictionary<string, string>
        {
            { "TBL_FINANCEIRO_TITULOS_ARECEBER", "ContasReceber_" }
        };

        protected override void ProcessarImportacaoDoArquivo(string TabelaDeTrabalho, string fileLog, string arquivo)
        {
            base.ProcessarImportacaoDoArquivo(TabelaDeTrabalho, fileLog, arquivo);

            var parcelas = new ImportarContasReceberParcelasPDV(Cd_PDV, Nr_Cupom, Nr_Serie, Dt_Cupom, Cd_Empresa, Cd_Filial, Cd_Lancamento_FinanceiroCR)
            {
                DadosdoArquivoCupom = DadosDoArquivo
            };
            parcelas.ImportarESalvar();
        }
    }
}
