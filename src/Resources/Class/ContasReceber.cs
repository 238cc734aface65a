/*
 * Maps the receivable header table and returns the headers whose CD_PDV equals the given value,
 * bound as @CD_PDV; each header's CD_LANCAMENTO is the code ContaReceberParcela.ObterParcelasCR
 * filters installments by.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;

namespace lantaFen.Resources.Class
{
    /// <summary>
    /// A receivable header.
    /// </summary>
    [Table(Name = "TBL_FINANCEIRO_TITULOS_ARECEBER")]
    public class ContasReceber : Repositorio<ContasReceber>
    {
        public Int32 CD_LANCAMENTO { get; set; }

        public IEnumerable<ContasReceber> ObterContasReceber(Int32 cd_PDV)
        {
            return GetAll("CD_PDV = @CD_PDV", new SqlParameter("@CD_PDV", cd_PDV));
        }
    }
}
