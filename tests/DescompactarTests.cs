using System.IO;
using System.Linq;
using calviFenZip;
using Xunit;

namespace lantaFen.Tests
{
    public class DescompactarTests : Ambiente
    {
        [Fact]
        public void ExtraiOsPacotesValidosEMoveOsCorrompidos()
        {
            Pacote("pacote1", ("Inutilizacao_S1_1.JSON", "TBL_NFCE_INUTILIZADAS", new object[] { new { NR_SERIE = "S1" } }));
            File.WriteAllText(Path.Combine(Importacao, "Temporarios", "corrompido.zip"), "isto não é um zip");

            Diversos.DescompactarDiretorio();

            Assert.True(File.Exists(Path.Combine(Importacao, "Inutilizacao_S1_1.JSON")));
            Assert.True(File.Exists(Path.Combine(Importacao, "ArquivosInvalidos", "corrompido.zip")));
            Assert.Empty(Directory.GetFiles(Path.Combine(Importacao, "Temporarios")));
        }

        [Fact]
        public void ArquivoOKSoAceitaUmZipQueSeLeAteOFim()
        {
            string pasta = Path.Combine(Pasta, "conteudo");
            Directory.CreateDirectory(pasta);
            File.WriteAllText(Path.Combine(pasta, "a.JSON"), new string('x', 5000));
            string zip = Path.Combine(Pasta, "a.zip");
            Compress.CompressDirectory(zip, "", pasta);
            Assert.True(Validacoes.ArquivoOK(zip));

            byte[] bytes = File.ReadAllBytes(zip);
            bytes[bytes.Length / 3] ^= 0xFF;
            File.WriteAllBytes(zip, bytes);

            Assert.False(Validacoes.ArquivoOK(zip));
            Assert.False(Validacoes.ArquivoOK(null));
            Assert.False(Validacoes.ArquivoOK(Path.Combine(Pasta, "nenhum.zip")));
        }

        [Fact]
        public void CompressDirectorySubstituiOZipExistente()
        {
            string pasta = Path.Combine(Pasta, "conteudo");
            string zip = Path.Combine(Pasta, "b.zip");
            DiversosExtrair.LimparDiretorio(pasta);
            File.WriteAllText(Path.Combine(pasta, "velho.JSON"), "{}");
            Compress.CompressDirectory(zip, "", pasta);

            DiversosExtrair.LimparDiretorio(pasta);
            File.WriteAllText(Path.Combine(pasta, "novo.JSON"), "{}");
            Compress.CompressDirectory(zip, "", pasta);

            Assert.Equal(new[] { "novo.JSON" }, Entradas(zip).ToArray());
        }
    }
}
