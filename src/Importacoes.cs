using calviFen.StandAlone.Resources.Class.Abstract;

namespace lantaFen
{
    /// <summary>
    /// The four imports run in this fixed order, and each one runs only after the previous one has
    /// returned.
    /// </summary>
    public class Importacoes : ImportadorDeArquivos
    {
        /// <summary>
        /// Método que Importa todos os dados para o Banco de Dados
        /// </summary>
        public void ImportarDados()
        {
            // Fiscal coupons are imported first, then other documents, then Z reductions, then
            // note series.
            new ImportacaoCupomFiscal().ImportarESalvar();
            new ImportacaoDemaisDocumentos().ImportarESalvar();
            new ImportacaoReducaoZ().ImportarESalvar();
            new Resources.Class.ImportarSerieNotas().ImportarESalvar();
        }
    }
}
