/*
 * Maps the daily bank-account entries table onto typed properties through Repositorio and returns
 * the entries whose CD_PDV equals the given value, which is bound as @CD_PDV rather than written
 * into the filter.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;

namespace lantaFen.Resources.Class
{
    /// <summary>
    /// A daily bank-account ledger entry.
    /// </summary>
    [Table(Name = "TBL_FINANCEIRO_CONTA_CORRENTE_LANCAMENTOS_DIARIOS")]
    public class LancamentosDiariosContaCorrente : Repositorio<LancamentosDiariosContaCorrente>
    {
        public Int32 CD_LANCAMENTO { get; set; }
        public Int32 CD_EMPRESA { get; set; }
        public Int32 CD_FILIAL { get; set; }
        public Int32 CD_ENTIDADE { get; set; }
        public Int32 CD_PDV { get; set; }
        public Int32 CD_CONTA_ENTRADA { get; set; }
        public Int32 CD_CONTA_CORRENTE { get; set; }
        public Int32 CD_USUARIO { get; set; }
        public Int32 CD_USUARIOAT { get; set; }
        public Int32 CD_HISTORICO { get; set; }
        /// <summary>
        /// Like the Int32 and Decimal properties, these DateTime properties are value types and
        /// cannot hold null; when unset they stay DateTime.MinValue, as the numbers stay 0.
        /// </summary>
        public DateTime DT_LANCAMENTO { get; set; }
        public DateTime DT_CONTABIL { get; set; }
        public DateTime DT_CADASTRO { get; set; }
        public DateTime DT_ATUALIZACAO { get; set; }
        public String DS_REFERENTE { get; set; }
        public String NR_DOCUMENTO { get; set; }
        public Decimal VL_ENTRADA { get; set; }
        public Int32 CD_ORIGEM_DADOS { get; set; }

        public IEnumerable<LancamentosDiariosContaCorrente> ObterLancamentosDiarios(Int32 cd_PDV)
        {
            return GetAll("CD_PDV = @CD_PDV", new SqlParameter("@CD_PDV", cd_PDV));
        }
    }
}
