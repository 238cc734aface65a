using System;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;

namespace lantaFen.Resources.Class
{
    /// <summary>
    /// An item (material or service) of a sale receipt.
    /// </summary>
    [Table(Name = "TBL_PDV_ITENS")]
    public class ItemPDV : Repositorio<ItemPDV>
    {
        public Int32 CD_ID { get; set; }
        public Int32 CD_MATERIAL { get; set; }

        public IEnumerable<ItemPDV> ObterItensServicosVendas(Int32 cd_PDV)
        {
            return GetAll("CD_PDV = @CD_PDV", new SqlParameter("@CD_PDV", cd_PDV));
        }
    }
}
