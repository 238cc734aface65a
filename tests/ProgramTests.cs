/*
 * Runs one full cycle through Program.Main and checks both directions: a waiting documents package
 * is unpacked and imported, and each of seven export packages leaves its zip.
 */
using System.IO;
using Xunit;

namespace lantaFen.Tests
{
    public class ProgramTests : Ambiente
    {
        [Fact]
        public void UmCicloDescompactaImportaEExporta()
        {
            Pacote("documentos", ("DemaisDocumentosCupom_S1_1.JSON", "TBL_PDV_DEMAIS_DOCUMENTOS", new object[] { new { CD_ID = "900001", NR_SERIE = "S1", NR_DOCUMENTO = "55" } }));

            Program.Main();

            Assert.Equal("55", Valor("SELECT NR_DOCUMENTO FROM TBL_PDV_DEMAIS_DOCUMENTOS"));
            foreach (string pacote in new[] { "Impressoras", "Produtos", "Entidades", "TabelasPreco", "Usuarios", "TabelasAuxiliares", "Estoque" })
                Assert.True(File.Exists(Path.Combine(Exportacao, pacote + ".zip")), pacote);
        }
    }
}
