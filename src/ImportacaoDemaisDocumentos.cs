/*
 * Maps two import tables, TBL_PDV_DEMAIS_DOCUMENTOS and TBL_NFCE_INUTILIZADAS, to the file-name
 * prefixes DemaisDocumentosCupom_ and Inutilizacao_; everything else is inherited from
 * ImportacaoVendasPDV.
 */
using System.Collections.Generic;
using lantaFen.Resources.Class.Abstract;

namespace lantaFen
{
    public class ImportacaoDemaisDocumentos : ImportacaoVendasPDV
    {
        public ImportacaoDemaisDocumentos() { }

        public override Dictionary<string, string> Importacao
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "TBL_PDV_DEMAIS_DOCUMENTOS", "DemaisDocumentosCupom_"},
                    { "TBL_NFCE_INUTILIZADAS", "Inutilizacao_"}
                };
            }
        }
    }
}
