/*
 * Maps rows of TBL_PDV_LOG_STANDALONE and reads them through the GetData extension with a SQL
 * filter string.
 */
using lantaFen.Resources.Class.Extensions;
using System;
using System.Collections.Generic;
using System.Data.Linq.Mapping;

namespace lantaFen.Resources.Class
{
    [Table(Name = "TBL_PDV_LOG_STANDALONE")]
    public class LOG : Repositorio<LOG> 
    { 
        public Int32 CD_ID { get; set; }
        public String DS_ERRO { get; set; }
        public String DS_FUNCAO { get; set; }
        public DateTime DT_CADASTRO { get; set; }
        public String DS_ERRO_COMPLETO  { get; set; }



        public IEnumerable<LOG> ObterTodosLogs(String filtro) 
        { 
            return new List<LOG>().GetData("TBL_PDV_LOG_STANDALONE",filtro);
        }


        public IEnumerable<LOG> ObterLogPorData(DateTime DataInicio, DateTime DataFim)
        {
            // Both bounds are inclusive and are written as yyyy-MM-dd HH:mm:ss text inside
            // CONVERT. For example, 5 March 2021 14:07:09 becomes '2021-03-05 14:07:09'.
            return ObterTodosLogs("DT_CADASTRO >= CONVERT(DATETIME,'" + DataInicio.ToString("yyyy-MM-dd HH:mm:ss") + "' , 102) AND DT_CADASTRO <= CONVERT(DATETIME,'" + DataFim.ToString("yyyy-MM-dd HH:mm:ss") + "' , 102)");
        }
    }
}
