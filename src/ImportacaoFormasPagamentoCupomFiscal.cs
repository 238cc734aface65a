/*
 * Configures an ImportacaoVendasPDV import in which files prefixed FormasPagamentoCupomFiscal_
 * feed TBL_PDV_FORMAS_PAGAMENTO_MULTIPLAS, with CD_PDV, CD_FORMA_PAGAMENTO and CD_ID as the lookup
 * columns.
 */
using System;
using System.Collections.Generic;
using lantaFen.Resources.Class.Abstract;

namespace lantaFen
{
    public class ImportacaoFormasPagamentoCupomFiscal : ImportacaoVendasPDV
    {
        public ImportacaoFormasPagamentoCupomFiscal() { }

        /// <summary>
        /// Passes all seven values unchanged, in the same order, to the base constructor.
        /// </summary>
        public ImportacaoFormasPagamentoCupomFiscal(Int32 cd_PDV, string nr_Cupom, string nr_Serie, string dt_Cupom,
            Int32 cd_Empresa, Int32 cd_Filial, int cd_Lancamento_FinanceiroCR) : base(cd_PDV,
                nr_Cupom, nr_Serie, dt_Cupom, cd_Empresa, cd_Filial, cd_Lancamento_FinanceiroCR)
        {

        }

        public override Dictionary<string, string> Importacao
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "TBL_PDV_FORMAS_PAGAMENTO_MULTIPLAS", "FormasPagamentoCupomFiscal_"}
                };
            }
        }
        /// <summary>
        /// The order is CD_PDV, CD_FORMA_PAGAMENTO, then CD_ID; a fresh list is built on every
        /// read.
        /// </summary>
        protected override IEnumerable<string> ChavesDeConsulta
        {
            get
            {
                return new List<string> {
                    "CD_PDV",
                    "CD_FORMA_PAGAMENTO",
                    "CD_ID"
                };
            }
        }

        protected override void Atualizar(string tabela, Dictionary<string, object> dados)
        {
            // não implementado
        }
    }
}
