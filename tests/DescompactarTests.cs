/*
 * Checks that unpacking the import folder extracts a valid package's file into it, moves a zip it
 * cannot read into ArquivosInvalidos, and leaves Temporarios empty.
 */
using System.IO;
using Xunit;

namespace lantaFen.Tests
{
    public class DescompactarTests : Ambiente
    {
        [Fact]
        public void ExtraiOsPacotesValidosEMoveOsCorrompidos()
        {
            Pacote("pacote1", ("Inutilizacao_S1_1.JSON", "TBL_NFCE_INUTILIZADAS", new object[] { new { NR_SERIE = "S1" } }));
            // Plain text under a .zip name cannot be opened as an archive, which drives the
            // invalid-file path.
            File.WriteAllText(Path.Combine(Importacao, "Temporarios", "corrompido.zip"), "isto não é um zip");

            Diversos.DescompactarDiretorio();

            Assert.True(File.Exists(Path.Combine(Importacao, "Inutilizacao_S1_1.JSON")));
            Assert.True(File.Exists(Path.Combine(Importacao, "ArquivosInvalidos", "corrompido.zip")));
            Assert.Empty(Directory.GetFiles(Path.Combine(Importacao, "Temporarios")));
        }
    }
}
