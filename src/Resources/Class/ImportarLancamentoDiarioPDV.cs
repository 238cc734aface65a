using System.Collections.Generic;
using lantaFen.Resources.Class.Abstract;

namespace lantaFen.Resources.Class
{
    /// <summary>
    /// Imports the daily cash entries of one receipt, linked to the receipt's key on this server.
    /// </summary>
    public class ImportarLancamentoDiarioPDV : ImportacaoVendasPDV
    {
        public ImportarLancamentoDiarioPDV(int cd_PDV, string nr_Cupom, string nr_Serie, string dt_Cupom, int cd_Empresa, int cd_Filial, int cd_Lancamento_FinanceiroCR)
            : base(cd_PDV, nr_Cupom, nr_Serie, dt_Cupom, cd_Empresa, cd_Filial, cd_Lancamento_FinanceiroCR)
        { }

        public override Dictionary<string, string> Importacao => new Dictionary<string, string>
        {
            { "TBL_FINANCEIRO_CONTA_CORRENTE_LANCAMENTOS_DIARIOS", "LancamentoDiarioPDV_" }
        };
    }
}
