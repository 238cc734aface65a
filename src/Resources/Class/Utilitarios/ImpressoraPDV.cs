/*
 * Maps the printer table and looks up one printer by CD_IMPRESSORA, with its accounting,
 * bank-account and history codes.
 */
using System;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;
using System.Linq;

namespace lantaFen.Resources.Class.Utilitarios
{
    /// <summary>
    /// A receipt printer, with the accounts its sales are booked to.
    /// </summary>
    [Table(Name = "TBL_PDV_IMPRESSORAS")]
    public class ImpressoraPDV : Repositorio<ImpressoraPDV>
    {
        public Int32 CD_IMPRESSORA { get; set; }
        public Int32 CD_CONTA_CONTABIL { get; set; }
        public Int32 CD_CONTA_CORRENTE { get; set; }
        public Int32 CD_HISTORICO { get; set; }

        public ImpressoraPDV ObterImpressoras(Int32 cd_Impressora)
        {
            // FirstOrDefault gives null when no printer has that code, and the first row GetAll
            // returns when several do.
            return GetAll("CD_IMPRESSORA = @CD_IMPRESSORA", new SqlParameter("@CD_IMPRESSORA", cd_Impressora)).FirstOrDefault();
        }
    }
}
