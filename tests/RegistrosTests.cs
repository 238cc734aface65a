using System;
using System.IO;
using System.Linq;
using lantaFen.Resources.Class;
using Xunit;

namespace lantaFen.Tests
{
    public class RegistrosTests : Ambiente
    {
        [Fact]
        public void LogGravadoELidoPorPeriodo()
        {
            DiversosDBServer.GravarLog("falhou", "falhou por completo", "Funcao");

            var doDia = new LOG().ObterLogPorData(DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5)).ToList();
            Assert.Equal("falhou por completo", Assert.Single(doDia).DS_ERRO_COMPLETO);
            Assert.Equal("Funcao", doDia[0].DS_FUNCAO);
            Assert.Empty(new LOG().ObterLogPorData(DateTime.Now.AddDays(-2), DateTime.Now.AddDays(-1)));
            Assert.Single(new LOG().ObterTodosLogs(null));
        }

        [Fact]
        public void IndicadorDeServidorStandaloneVaiEVolta()
        {
            DiversosDBServer.GravarOcorrenciaServidor(true);
            Assert.Equal("True", DiversosDBServer.RetornarServidorStandalone());

            DiversosDBServer.GravarOcorrenciaServidor(false);
            Assert.Equal("False", DiversosDBServer.RetornarServidorStandalone());
        }

        [Fact]
        public void UsuariosFTPAdicionadosListadosERemovidos()
        {
            Assert.Throws<FileNotFoundException>(() => UsuariosFTPUtil.ExcluirPessoa("ana"));

            UsuariosFTPUtil.AdicionarUsuario(new User { Username = "ana", Password = "1", HomeDir = "/ana" });
            UsuariosFTPUtil.AdicionarUsuario(new User { Username = "bia", Password = "2", HomeDir = "/bia" });
            UsuariosFTPUtil.ExcluirPessoa("ana");

            User restante = Assert.Single(UsuariosFTPUtil.ListarUsuariosFTP());
            Assert.Equal(new[] { "bia", "2", "/bia" }, new[] { restante.Username, restante.Password, restante.HomeDir });
        }
    }
}
