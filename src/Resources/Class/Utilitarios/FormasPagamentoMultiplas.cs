/*
 * Maps the receipt-payment table and returns the payment rows whose CD_PDV equals the given value,
 * bound as @CD_PDV, each with its method code and amount.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;

namespace lantaFen.Resources.Class.Utilitarios
{
    /// <summary>
    /// A payment of a sale receipt.
    /// </summary>
    [Table(Name = "TBL_PDV_FORMAS_PAGAMENTO_MULTIPLAS")]
    public class FormasPagamentoMultiplas : Repositorio<FormasPagamentoMultiplas>
    {
        /// <summary>
        /// The code that FormasDePagamentos.ObterFormaDePagamento looks up.
        /// </summary>
        public Int32 CD_FORMA_PAGAMENTO { get; set; }
        public Decimal VL_PAGAMENTO { get; set; }

        public IEnumerable<FormasPagamentoMultiplas> ObterFormasPagamentoCupom(Int32 cd_PDV)
        {
            return GetAll("CD_PDV = @CD_PDV", new SqlParameter("@CD_PDV", cd_PDV));
        }
    }
}
