namespace lantaFen
{
    /// <summary>
    /// One sync cycle with the settings of Configuracoes.xml in the working folder: unpack the
    /// received packages, import them, then export the enabled packages.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Diversos.DescompactarDiretorio();
            new Importacoes().ImportarDados();
            new Exportacoes().ExportarDados();
        }
    }
}
