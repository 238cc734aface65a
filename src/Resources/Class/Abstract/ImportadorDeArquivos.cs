namespace calviFen.StandAlone.Resources.Class.Abstract
{
    /// <summary>
    /// Base of the imports: the settings (CaminhoImportacao) and the database of BancoDeDados.
    /// </summary>
    public abstract class ImportadorDeArquivos : BancoDeDados
    {
    }
}
