/*
 * Maps the installment table through Repositorio and returns the installments whose CD_LANCAMENTO
 * equals the given code.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;

namespace lantaFen.Resources.Class
{
    /// <summary>
    /// An installment of a receivable.
    /// </summary>
    [Table(Name = "TBL_FINANCEIRO_TITULOS_ARECEBER_PARCELAS")]
    public class ContaReceberParcela : Repositorio<ContaReceberParcela>
    {
        public Int32 CD_ID { get; set; }

        public IEnumerable<ContaReceberParcela> ObterParcelasCR(Int32 cd_Lancamento)
        {
            // The code travels as the @CD_LANCAMENTO parameter, never inside the filter text.
            return GetAll("CD_LANCAMENTO = @CD_LANCAMENTO", new SqlParameter("@CD_LANCAMENTO", cd_Lancamento));
        }
    }
}
