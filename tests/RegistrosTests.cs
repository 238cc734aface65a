/*
 * Tests the data-access classes directly against the database. The tests read a sale with every
 * column, post the daily cash entry for a sale through Financeiro, write and read the log, switch
 * the standalone server flag, and add and remove FTP users. Venda inserts one fixed sale and
 * returns the key the database assigned to it, which the first two tests use as their starting
 * row.
 */
using System;
using System.IO;
using System.Linq;
using lantaFen.Resources.Class;
using Xunit;

namespace lantaFen.Tests
{
    public class RegistrosTests : Ambiente
    {
        private static int Venda()
        {
            // CD_USUARIO 4 and CD_USUARIOAT 5 differ so the financial test can tell which one is
            // copied into the entry; X_DESCONTO 1 should read back as true.
            Executar(@"INSERT INTO TBL_PDV (CD_EMPRESA, CD_FILIAL, CD_CLIENTE, CD_STATUS, CD_USUARIO, CD_USUARIOAT, CD_IMPRESSORA, DT_LANCAMENTO,
                DT_CUPOM_FISCAL, NR_CUPOM_FISCAL, VL_TOTAL_CUPOM, X_DESCONTO, NR_SERIE, IM_XML) VALUES (1, 1, 3, 1, 4, 5, 7, @p0, @p1, 1001, 30.5, 1, 'S1', @p2)",
                new DateTime(2026, 3, 5), new DateTime(2026, 3, 5, 10, 0, 0), new byte[] { 1, 2, 3 });
            return Convert.ToInt32(Valor("SELECT CD_PDV FROM TBL_PDV WHERE NR_CUPOM_FISCAL = 1001"));
        }

        [Fact]
        public void FinanceiroLancaSoOsPagamentosDoCaixaDiario()
        {
            int cdPdv = Venda();
            Executar("INSERT INTO TBL_EMPRESAS_FILIAIS (CD_EMPRESA, CD_FILIAL) VALUES (1, 1)");
            Executar("INSERT INTO TBL_PDV_IMPRESSORAS (CD_IMPRESSORA, CD_CONTA_CONTABIL, CD_CONTA_CORRENTE, CD_HISTORICO) VALUES (7, 11, 12, 13)");
            Executar("INSERT INTO TBL_FINANCEIRO_FORMAS_PAGAMENTO (CD_FORMA_PAGAMENTO, X_CAIXA_DIARIO) VALUES (1, 1), (2, 0)");
            Executar("INSERT INTO TBL_PDV_FORMAS_PAGAMENTO_MULTIPLAS (CD_PDV, CD_FORMA_PAGAMENTO, VL_PAGAMENTO) VALUES (@p0, 1, 20.5), (@p0, 2, 10)", cdPdv);

            // The constructor alone writes the entry; the object is not kept.
            new Financeiro(1, 1, cdPdv);

            // Only form 1 has X_CAIXA_DIARIO set, so of the 20.5 and 10 payments only 20.5
            // produces an entry.
            var lancamento = Assert.Single(new LancamentosDiariosContaCorrente().ObterLancamentosDiarios(cdPdv));
            Assert.Equal(20.5m, lancamento.VL_ENTRADA);
            // Accounts 11, 12 and 13 come from printer 7's row, the entity from the sale's client
            // 3, and the user from CD_USUARIOAT 5 rather than CD_USUARIO 4.
            Assert.Equal(new[] { 11, 12, 13, 3, 5 }, new[] { lancamento.CD_CONTA_ENTRADA, lancamento.CD_CONTA_CORRENTE, lancamento.CD_HISTORICO, lancamento.CD_ENTIDADE, lancamento.CD_USUARIOAT });
            // The entry takes the receipt's date and time, and the receipt number as its document
            // text.
            Assert.Equal(new DateTime(2026, 3, 5, 10, 0, 0), lancamento.DT_LANCAMENTO);
            Assert.Equal("1001", lancamento.NR_DOCUMENTO);
        }

        [Fact]
        public void VendasLidasComTodasAsColunas()
        {
            int cdPdv = Venda();

            PDV venda = PDV.ObterVendaPDV(cdPdv);

            Assert.Equal(1001, venda.NR_CUPOM_FISCAL);
            Assert.Equal(30.5m, venda.VL_TOTAL_CUPOM);
            Assert.True(venda.X_DESCONTO);
            Assert.Null(venda.CD_REDUCAO_Z);
            Assert.Equal(new byte[] { 1, 2, 3 }, venda.IM_XML);
            Assert.Equal(new DateTime(2026, 3, 5, 10, 0, 0), venda.DT_CUPOM_FISCAL);
            // The argument is a condition on TBL_PDV columns, so series S2 matches nothing.
            Assert.Single(PDV.ObterTodasVendasPDV("NR_SERIE = 'S1'"));
            Assert.Empty(PDV.ObterTodasVendasPDV("NR_SERIE = 'S2'"));
            Assert.Equal(cdPdv, Assert.Single(Repositorio<PDV>.GetAll()).CD_PDV);
        }

        [Fact]
        public void LogGravadoELidoPorPeriodo()
        {
            DiversosDBServer.GravarLog("falhou", "falhou por completo", "Funcao");

            // A window five minutes either side of now catches the log just written, and a window
            // two days back finds none.
            var doDia = new LOG().ObterLogPorData(DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5)).ToList();
            Assert.Equal("falhou por completo", Assert.Single(doDia).DS_ERRO_COMPLETO);
            Assert.Equal("Funcao", doDia[0].DS_FUNCAO);
            Assert.Empty(new LOG().ObterLogPorData(DateTime.Now.AddDays(-2), DateTime.Now.AddDays(-1)));
            // With null, every log is returned, and here there is only this one.
            Assert.Single(new LOG().ObterTodosLogs(null));
        }

        [Fact]
        public void IndicadorDeServidorStandaloneVaiEVolta()
        {
            DiversosDBServer.GravarOcorrenciaServidor(true);
            // The flag is read back as the text True or False.
            Assert.Equal("True", DiversosDBServer.RetornarServidorStandalone());

            DiversosDBServer.GravarOcorrenciaServidor(false);
            Assert.Equal("False", DiversosDBServer.RetornarServidorStandalone());
        }

        [Fact]
        public void UsuariosFTPAdicionadosListadosERemovidos()
        {
            // With no user file yet, removing a user throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => UsuariosFTPUtil.ExcluirPessoa("ana"));

            UsuariosFTPUtil.AdicionarUsuario(new User { Username = "ana", Password = "1", HomeDir = "/ana" });
            UsuariosFTPUtil.AdicionarUsuario(new User { Username = "bia", Password = "2", HomeDir = "/bia" });
            // Removal goes by user name, so bia remains with the same password and home folder.
            UsuariosFTPUtil.ExcluirPessoa("ana");

            User restante = Assert.Single(UsuariosFTPUtil.ListarUsuariosFTP());
            Assert.Equal(new[] { "bia", "2", "/bia" }, new[] { restante.Username, restante.Password, restante.HomeDir });
        }
    }
}
