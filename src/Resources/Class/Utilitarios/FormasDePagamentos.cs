using System;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;
using System.Linq;

namespace lantaFen.Resources.Class.Utilitarios
{
    /// <summary>
    /// A payment method; X_CAIXA_DIARIO marks the ones booked in the daily cash book.
    /// </summary>
    [Table(Name = "TBL_FINANCEIRO_FORMAS_PAGAMENTO")]
    public class FormasDePagamentos : Repositorio<FormasDePagamentos>
    {
        public Int32 CD_FORMA_PAGAMENTO { get; set; }
        public Boolean X_CAIXA_DIARIO { get; set; }

        public static FormasDePagamentos ObterFormaDePagamento(Int32 cd_FormaPagamento)
        {
            return GetAll("CD_FORMA_PAGAMENTO = @CD_FORMA_PAGAMENTO", new SqlParameter("@CD_FORMA_PAGAMENTO", cd_FormaPagamento)).FirstOrDefault();
        }
    }
}
