using System.Collections.Generic;
using lantaFen.Resources.Class.Abstract;

namespace lantaFen.Resources.Class
{
    /// <summary>
    /// Imports the terminals' note series, matched to the existing series by CD_SERIE.
    /// </summary>
    public class ImportarSerieNotas : ImportacaoVendasPDV
    {
        public override Dictionary<string, string> Importacao => new Dictionary<string, string>
        {
            { "TBL_EMPRESAS_FILIAIS_SERIE_NOTAS", "SeriesNota_" }
        };

        protected override IEnumerable<string> ChavesDeConsulta => new List<string> { "CD_SERIE" };
    }
}
