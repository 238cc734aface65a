/*
 * Tests the import side. Each test builds a package of JSON files named the way the terminal names
 * them, each holding rows for one table. It unpacks the package with DescompactarDiretorio, runs
 * one importer or Importacoes for all of them, then queries the database. Terminal keys are 900000
 * plus the receipt number, and the tests check that saved rows get this server's own keys and that
 * child rows follow their parent's new key. They also cover stock movement, cancellation, errors
 * logged to TBL_PDV_LOG_STANDALONE, and whether imported JSON files leave the folder or stay
 * behind when a record fails.
 */
using System;
using System.IO;
using System.Linq;
using lantaFen.Resources.Class;
using Xunit;

namespace lantaFen.Tests
{
    public class ImportacoesTests : Ambiente
    {
        /// <summary>
        /// The files of one receipt as the terminal makes them: two items, two payments, a daily
        /// entry, a receivable with two installments. Terminal keys are large so they never match
        /// this server's.
        /// </summary>
        private static (string, string, object[])[] Cupom(int numero, string data, string status = "1")
        {
            // Takes the first ten characters, which are the date, and drops the dashes to make the
            // day part of the file names.
            string dia = data.Substring(0, 10).Replace("-", "");
            // Receipt 1001 gets terminal key 901001; item and payment keys append the line number,
            // giving 9010011 and 9010012.
            int terminal = 900000 + numero;
            return new (string, string, object[])[]
            {
                ($"CupomFiscal_S1_{numero}_{dia}.JSON", "TBL_PDV", new object[] { new {
                    // The status is a parameter so a test can send 2 to cancel a known receipt, or
                    // the non-numeric A to make this receipt fail.
                    CD_PDV = $"{terminal}", CD_EMPRESA = "1", CD_FILIAL = "1", CD_CLIENTE = "3", CD_STATUS = status, CD_USUARIO = "4", CD_USUARIOAT = "4",
                    CD_IMPRESSORA = "7", DT_LANCAMENTO = data.Substring(0, 10) + " 00:00:00", DT_CUPOM_FISCAL = data, NR_CUPOM_FISCAL = $"{numero}",
                    VL_TOTAL_CUPOM = "30.00", NR_SERIE = "S1", X_DESCONTO = "0", CD_REDUCAO_Z = (string)null } }),
                ($"ItensCupomFiscal_S1_{numero}.JSON", "TBL_PDV_ITENS", new object[] {
                    new { CD_ID = $"{terminal}1", CD_PDV = $"{terminal}", CD_ITEM = "1", CD_MATERIAL = "10", NR_QUANTIDADE = "2.0000", VL_UNITARIO = "10.00", VL_TOTAL = "20.00", DT_CADASTRO = (string)null },
                    new { CD_ID = $"{terminal}2", CD_PDV = $"{terminal}", CD_ITEM = "2", CD_MATERIAL = "11", NR_QUANTIDADE = "1.0000", VL_UNITARIO = "10.00", VL_TOTAL = "10.00" } }),
                ($"FormasPagamentoCupomFiscal_S1_{numero}.JSON", "TBL_PDV_FORMAS_PAGAMENTO_MULTIPLAS", new object[] {
                    new { CD_ID = $"{terminal}1", CD_PDV = $"{terminal}", CD_FORMA_PAGAMENTO = "1", VL_PAGAMENTO = "20.00" },
                    new { CD_ID = $"{terminal}2", CD_PDV = $"{terminal}", CD_FORMA_PAGAMENTO = "2", VL_PAGAMENTO = "10.00" } }),
                ($"LancamentoDiarioPDV_S1_{numero}.JSON", "TBL_FINANCEIRO_CONTA_CORRENTE_LANCAMENTOS_DIARIOS", new object[] { new {
                    // The daily entry points back to the receipt by CD_PDV, so the importer must
                    // rewrite that field to the receipt's server key.
                    CD_LANCAMENTO = $"{terminal}", CD_EMPRESA = "1", CD_FILIAL = "1", CD_PDV = $"{terminal}", DT_LANCAMENTO = data, DS_REFERENTE = "VENDA PDV", VL_ENTRADA = "20.00" } }),
                ($"ContasReceber_S1_{numero}_{dia}_1.JSON", "TBL_FINANCEIRO_TITULOS_ARECEBER", new object[] { new {
                    // The receivable uses the terminal key as its CD_LANCAMENTO, and the two
                    // installments below reference that same value.
                    CD_LANCAMENTO = $"{terminal}", CD_PDV = $"{terminal}", CD_EMPRESA = "1", CD_FILIAL = "1", DT_EMISSAO = data, VL_TITULO = "10.00" } }),
                ($"ContasReceberParcelas_S1_{numero}_{dia}_1_1.JSON", "TBL_FINANCEIRO_TITULOS_ARECEBER_PARCELAS", new object[] {
                    new { CD_ID = $"{terminal}1", CD_LANCAMENTO = $"{terminal}", NR_PARCELA = "1", DT_VENCIMENTO = "2026-04-05 00:00:00", VL_PARCELA = "5.00" },
                    new { CD_ID = $"{terminal}2", CD_LANCAMENTO = $"{terminal}", NR_PARCELA = "2", DT_VENCIMENTO = "2026-05-05 00:00:00", VL_PARCELA = "5.00" } }),
            };
        }

        /// <summary>
        /// Builds one Z reduction with one ICMS rate and one ISSQN rate; a null inicial becomes an
        /// empty string in the interpolated field.
        /// </summary>
        private static (string, string, object[])[] ReducaoZ(string data, int? inicial, int final, int terminal)
        {
            // The data here has no time part, so removing the dashes is enough to build the file
            // name.
            string dia = data.Replace("-", "");
            return new (string, string, object[])[]
            {
                ($"ReducaoZ_S1_{dia}_1.JSON", "TBL_PDV_REDUCAO_Z", new object[] { new {
                    // The initial and final document numbers bound the receipt numbers this
                    // reduction covers; the linking tests expect receipts in that range to take
                    // the reduction's server key.
                    CD_LANCAMENTO = $"{terminal}", CD_IMPRESSORA = "7", NR_SERIE = "S1", DT_MOVIMENTO = data + " 00:00:00",
                    NR_DOCUMENTO_INICIAL = $"{inicial}", NR_DOCUMENTO_FINAL = $"{final}", VL_VENDA_BRUTA = "30.00" } }),
                ($"ICMSReducaoZ_S1_{dia}_1_1.JSON", "TBL_PDV_REDUCAO_Z_ALIQUOTAS_ICMS", new object[] { new {
                    CD_ID = $"{terminal}", CD_LANCAMENTO = $"{terminal}", DS_ALIQUOTA = "T18", VL_BASE = "30.00", VL_IMPOSTO = "5.40" } }),
                ($"ISSQNReducaoZ_S1_{dia}_1_1.JSON", "TBL_PDV_REDUCAO_Z_ALIQUOTAS_ISSQN", new object[] { new {
                    CD_ID = $"{terminal}", CD_LANCAMENTO = $"{terminal}", DS_ALIQUOTA = "S05", VL_BASE = "0.00", VL_IMPOSTO = "0.00" } }),
            };
        }

        /// <summary>
        /// Builds the other-documents file from whatever anonymous rows the caller passes in.
        /// </summary>
        private static (string, string, object[]) OutrosDocumentos(params object[] linhas)
        {
            return ("DemaisDocumentosCupom_S1_1.JSON", "TBL_PDV_DEMAIS_DOCUMENTOS", linhas);
        }

        /// <summary>
        /// Seeds stock on filial 1: 100 of material 10 and 50 of material 11, the two materials
        /// each receipt sells.
        /// </summary>
        private void Estoque()
        {
            Executar("INSERT INTO TBL_MATERIAIS_ESTOQUE (CD_EMPRESA, CD_FILIAL, CD_MATERIAL, NR_ESTOQUE_DISPONIVEL) VALUES (1, 1, 10, 100), (1, 1, 11, 50)");
        }

        /// <summary>
        /// Reads the available stock of one material on filial 1.
        /// </summary>
        private decimal EstoqueDe(int material)
        {
            return Convert.ToDecimal(Valor("SELECT NR_ESTOQUE_DISPONIVEL FROM TBL_MATERIAIS_ESTOQUE WHERE CD_FILIAL = 1 AND CD_MATERIAL = @p0", material));
        }

        /// <summary>
        /// Runs the full cycle for a package: writes it, unpacks it, and runs every importer
        /// through Importacoes.
        /// </summary>
        private void Importar(string pacote, params (string, string, object[])[] arquivos)
        {
            Pacote(pacote, arquivos);
            Diversos.DescompactarDiretorio();
            new Importacoes().ImportarDados();
        }

        [Fact]
        public void CuponsComFilhosLigadosAChaveDesteServidor()
        {
            Estoque();
            // One package holds two receipts with distinct numbers, six files each.
            Pacote("vendas", Cupom(1001, "2026-03-05 10:00:00").Concat(Cupom(1002, "2026-03-06 11:00:00")).ToArray());
            Diversos.DescompactarDiretorio();

            // Only the receipt importer runs here, so the test sends receipt files alone.
            new ImportacaoCupomFiscal().ImportarESalvar();

            var cupons = Linhas("SELECT CD_PDV, NR_CUPOM_FISCAL FROM TBL_PDV ORDER BY NR_CUPOM_FISCAL");
            Assert.Equal(2, cupons.Count);
            foreach (var cupom in cupons)
            {
                object cdPdv = cupom["CD_PDV"];
                // The saved key must be the server's own, below the 900000 range the terminal
                // used.
                Assert.True((int)cdPdv < 900000);
                Assert.Equal(2, Convert.ToInt32(Valor("SELECT COUNT(*) FROM TBL_PDV_ITENS WHERE CD_PDV = @p0", cdPdv)));
                Assert.Equal(30m, Convert.ToDecimal(Valor("SELECT SUM(VL_PAGAMENTO) FROM TBL_PDV_FORMAS_PAGAMENTO_MULTIPLAS WHERE CD_PDV = @p0", cdPdv)));
                Assert.Equal(1, Convert.ToInt32(Valor("SELECT COUNT(*) FROM TBL_FINANCEIRO_CONTA_CORRENTE_LANCAMENTOS_DIARIOS WHERE CD_PDV = @p0", cdPdv)));
                object titulo = Valor("SELECT CD_LANCAMENTO FROM TBL_FINANCEIRO_TITULOS_ARECEBER WHERE CD_PDV = @p0", cdPdv);
                // The installments are found by the title's server key, which shows the new title
                // key was also passed on to its children.
                Assert.Equal(2, Convert.ToInt32(Valor("SELECT COUNT(*) FROM TBL_FINANCEIRO_TITULOS_ARECEBER_PARCELAS WHERE CD_LANCAMENTO = @p0", titulo)));
            }
            // Each receipt sells 2 of material 10 and 1 of material 11: 100 − 2×2 = 96 and 50 −
            // 2×1 = 48.
            Assert.Equal(96m, EstoqueDe(10));
            Assert.Equal(48m, EstoqueDe(11));
            // A clean run removes every imported file from the folder and logs no error.
            Assert.Empty(Directory.GetFiles(Importacao, "*.JSON"));
            Assert.Empty(Linhas("SELECT DS_ERRO FROM TBL_PDV_LOG_STANDALONE"));
        }

        [Fact]
        public void CupomQueNaoEntraFicaComSeusArquivosSemPassarOsFilhosAOutro()
        {
            Estoque();
            // Receipt 1002 has status A and is expected to be refused while 1001 is saved.
            Pacote("vendas", Cupom(1001, "2026-03-05 10:00:00").Concat(Cupom(1002, "2026-03-06 11:00:00", status: "A")).ToArray());
            Diversos.DescompactarDiretorio();

            new ImportacaoCupomFiscal().ImportarESalvar();

            object cdPdv = Assert.Single(Linhas("SELECT CD_PDV FROM TBL_PDV"))["CD_PDV"];
            Assert.Equal(2, Convert.ToInt32(Valor("SELECT COUNT(*) FROM TBL_PDV_ITENS WHERE CD_PDV = @p0", cdPdv)));
            // The table-wide counts match one receipt only (2 items, 2 payments, 1 title), so none
            // of 1002's children were attached to 1001's key.
            Assert.Equal(new[] { 2, 2, 1 }, new[] { "TBL_PDV_ITENS", "TBL_PDV_FORMAS_PAGAMENTO_MULTIPLAS", "TBL_FINANCEIRO_TITULOS_ARECEBER" }.Select(t => Convert.ToInt32(Valor("SELECT COUNT(*) FROM " + t))));
            // All six files of the refused receipt stay in the import folder.
            Assert.Equal(6, Directory.GetFiles(Importacao, "*1002*.JSON").Length);
            Assert.NotEmpty(Linhas("SELECT DS_ERRO FROM TBL_PDV_LOG_STANDALONE"));
        }

        [Fact]
        public void CupomConhecidoCanceladoDevolveEstoqueEApagaFinanceiro()
        {
            Estoque();
            Importar("vendas", Cupom(1001, "2026-03-05 10:00:00"));
            // The sale takes 2 units of material 10, leaving 98 of 100.
            Assert.Equal(98m, EstoqueDe(10));

            // Only the header file is sent again, now with status 2; Take(1) drops the child
            // files.
            Importar("cancelamento", Cupom(1001, "2026-03-05 10:00:00", status: "2").Take(1).ToArray());

            // The known receipt is updated in place: its status becomes 2 and TBL_PDV still holds
            // one row.
            Assert.Equal(2, Convert.ToInt32(Valor("SELECT CD_STATUS FROM TBL_PDV WHERE NR_CUPOM_FISCAL = 1001")));
            // The cancelled quantities return: 98 + 2 = 100 for material 10 and 49 + 1 = 50 for
            // material 11.
            Assert.Equal(100m, EstoqueDe(10));
            Assert.Equal(50m, EstoqueDe(11));
            // The daily entry, the receivable and its installments are all deleted.
            Assert.Equal(0, Convert.ToInt32(Valor("SELECT COUNT(*) FROM TBL_FINANCEIRO_CONTA_CORRENTE_LANCAMENTOS_DIARIOS")));
            Assert.Equal(0, Convert.ToInt32(Valor("SELECT COUNT(*) FROM TBL_FINANCEIRO_TITULOS_ARECEBER")));
            Assert.Equal(0, Convert.ToInt32(Valor("SELECT COUNT(*) FROM TBL_FINANCEIRO_TITULOS_ARECEBER_PARCELAS")));
            Assert.Equal(1, Convert.ToInt32(Valor("SELECT COUNT(*) FROM TBL_PDV")));
        }

        [Fact]
        public void DemaisDocumentosEInutilizacoes()
        {
            Pacote("documentos",
                OutrosDocumentos(new { CD_ID = "900001", NR_SERIE = "S1", NR_DOCUMENTO = "55", DS_DENOMINACAO = "RG", DT_EMISSAO = "2026-03-05 11:00:00", VL_DOCUMENTO = "1.50" }),
                ("Inutilizacao_S1_1.JSON", "TBL_NFCE_INUTILIZADAS", new object[] { new { CD_ID = "900001", NR_SERIE = "S1", NR_INICIAL = "10", NR_FINAL = "12", DS_JUSTIFICATIVA = "FALHA" } }));
            Diversos.DescompactarDiretorio();

            new ImportacaoDemaisDocumentos().ImportarESalvar();

            var documento = Assert.Single(Linhas("SELECT NR_DOCUMENTO, DT_EMISSAO, VL_DOCUMENTO FROM TBL_PDV_DEMAIS_DOCUMENTOS"));
            // Text fields are stored with the table's types: the emission text becomes a DateTime
            // and 1.50 becomes the decimal 1.5, while NR_DOCUMENTO stays a string.
            Assert.Equal(new object[] { "55", new DateTime(2026, 3, 5, 11, 0, 0), 1.5m }, documento.Values.ToArray());
            // The inutilization file in the same package is saved by the same importer.
            Assert.Equal("FALHA", Valor("SELECT DS_JUSTIFICATIVA FROM TBL_NFCE_INUTILIZADAS WHERE NR_INICIAL = 10 AND NR_FINAL = 12"));
        }

        [Fact]
        public void RegistroComCampoQueATabelaNaoTemVaiAoLogEORestoEntra()
        {
            // The first row carries a column the table does not have.
            Pacote("documentos", OutrosDocumentos(
                new { CD_ID = "900001", NR_SERIE = "S1", NR_DOCUMENTO = "55", CAMPO_INEXISTENTE = "x" },
                new { CD_ID = "900002", NR_SERIE = "S1", NR_DOCUMENTO = "56" }));
            Diversos.DescompactarDiretorio();

            new ImportacaoDemaisDocumentos().ImportarESalvar();

            // Both rows must be saved, so the unknown column stops neither row.
            Assert.Equal(new[] { "55", "56" }, Linhas("SELECT NR_DOCUMENTO FROM TBL_PDV_DEMAIS_DOCUMENTOS ORDER BY NR_DOCUMENTO").Select(l => l["NR_DOCUMENTO"]));
            // The logged error must name the unknown column.
            Assert.Contains(new LOG().ObterTodosLogs(null), l => l.DS_ERRO.Contains("CAMPO_INEXISTENTE"));
        }

        [Fact]
        public void ReducoesZComAliquotasEOsCuponsLigadosAElas()
        {
            // Only the header files of receipts 1001 and 1002 are imported, so the reductions have
            // receipts to link to.
            Importar("vendas", Cupom(1001, "2026-03-05 10:00:00").Take(1).Concat(Cupom(1002, "2026-03-06 11:00:00").Take(1)).ToArray());
            // The first reduction covers numbers 1000 to 1001 and the second 1002 to 1003, so each
            // one takes one receipt.
            Pacote("reducoes", ReducaoZ("2026-03-05", 1000, 1001, 900001).Concat(ReducaoZ("2026-03-06", 1002, 1003, 900002)).ToArray());
            Diversos.DescompactarDiretorio();

            new ImportacaoReducaoZ().ImportarESalvar();

            var reducoes = Linhas("SELECT CD_LANCAMENTO, DT_MOVIMENTO FROM TBL_PDV_REDUCAO_Z ORDER BY DT_MOVIMENTO");
            Assert.Equal(2, reducoes.Count);
            // The reductions, ordered by movement date, are paired with receipts 1001 and 1002 in
            // turn.
            foreach (var (reducao, cupom) in reducoes.Zip(new[] { 1001, 1002 }, (r, c) => (r["CD_LANCAMENTO"], c)))
            {
                Assert.True((int)reducao < 900000);
                // The receipt's CD_REDUCAO_Z must hold the server key of its reduction, not the
                // terminal key.
                Assert.Equal(reducao, Valor("SELECT CD_REDUCAO_Z FROM TBL_PDV WHERE NR_CUPOM_FISCAL = @p0", cupom));
                Assert.Equal("T18", Valor("SELECT DS_ALIQUOTA FROM TBL_PDV_REDUCAO_Z_ALIQUOTAS_ICMS WHERE CD_LANCAMENTO = @p0", reducao));
                Assert.Equal("S05", Valor("SELECT DS_ALIQUOTA FROM TBL_PDV_REDUCAO_Z_ALIQUOTAS_ISSQN WHERE CD_LANCAMENTO = @p0", reducao));
            }
            // Two reductions must give exactly two ISSQN rows in all.
            Assert.Equal(2, Convert.ToInt32(Valor("SELECT COUNT(*) FROM TBL_PDV_REDUCAO_Z_ALIQUOTAS_ISSQN")));
        }

        [Fact]
        public void ReducaoZQueNaoLigaOsCuponsReligaOGatilho()
        {
            // A receipt with printer 7 and number 1001, which the reduction below names as its
            // final number while its initial number is empty.
            Executar("INSERT INTO TBL_PDV (CD_IMPRESSORA, NR_CUPOM_FISCAL, CD_STATUS) VALUES (7, 1001, 1)");
            Pacote("reducoes", ReducaoZ("2026-03-05", null, 1001, 900001));
            Diversos.DescompactarDiretorio();

            new ImportacaoReducaoZ().ImportarESalvar();

            // The UPDATE is expected to fill DT_ATUALIZACAO, which the insert never set, so
            // whatever sets it on update must still work after an import whose reduction links no
            // receipt.
            Executar("UPDATE TBL_PDV SET CD_STATUS = 2");
            Assert.IsType<DateTime>(Valor("SELECT DT_ATUALIZACAO FROM TBL_PDV"));
        }

        [Fact]
        public void SerieDeNotasAtualizadaPeloCodigo()
        {
            // Series 5 already exists, so the file's row must update it by code instead of adding
            // a second row; the null DS_LOGOMARCA must be accepted without an error.
            Executar("INSERT INTO TBL_EMPRESAS_FILIAIS_SERIE_NOTAS (CD_SERIE, CD_EMPRESA, CD_FILIAL, DS_SERIE, NR_ULTIMA_NSU) VALUES (5, 1, 1, 'NFCE', 10)");
            Pacote("series", ("SeriesNota_S1.JSON", "TBL_EMPRESAS_FILIAIS_SERIE_NOTAS", new object[] { new { CD_SERIE = "5", CD_EMPRESA = "1", CD_FILIAL = "1", DS_SERIE = "NFCE 1", NR_ULTIMA_NSU = "42", DS_LOGOMARCA = (string)null } }));
            Diversos.DescompactarDiretorio();

            new ImportarSerieNotas().ImportarESalvar();

            var serie = Assert.Single(Linhas("SELECT CD_SERIE, DS_SERIE, NR_ULTIMA_NSU FROM TBL_EMPRESAS_FILIAIS_SERIE_NOTAS"));
            // A single row is expected, with the new description and NSU 42.
            Assert.Equal(new object[] { 5, "NFCE 1", 42 }, serie.Values.ToArray());
            Assert.Empty(Linhas("SELECT DS_ERRO FROM TBL_PDV_LOG_STANDALONE"));
        }

        [Fact]
        public void ImportarDadosTrazCuponsDocumentosReducoesESeries()
        {
            Estoque();
            // Series 6 exists beforehand, so the series file in the package updates it.
            Executar("INSERT INTO TBL_EMPRESAS_FILIAIS_SERIE_NOTAS (CD_SERIE, DS_SERIE) VALUES (6, 'NFCE')");
            // One package holds every import kind, and Importar runs them all through Importacoes.
            Importar("tudo", Cupom(1001, "2026-03-05 10:00:00")
                .Concat(ReducaoZ("2026-03-05", 1000, 1001, 900001))
                .Concat(new[] {
                    OutrosDocumentos(new { CD_ID = "900001", NR_SERIE = "S1", NR_DOCUMENTO = "55" }),
                    ("SeriesNota_S1.JSON", "TBL_EMPRESAS_FILIAIS_SERIE_NOTAS", new object[] { new { CD_SERIE = "6", DS_SERIE = "NFCE 2" } }) })
                .ToArray());

            // The receipt must carry the server key of the reduction imported in the same run.
            Assert.Equal(Valor("SELECT CD_LANCAMENTO FROM TBL_PDV_REDUCAO_Z"), Valor("SELECT CD_REDUCAO_Z FROM TBL_PDV"));
            Assert.Equal("55", Valor("SELECT NR_DOCUMENTO FROM TBL_PDV_DEMAIS_DOCUMENTOS"));
            Assert.Equal("NFCE 2", Valor("SELECT DS_SERIE FROM TBL_EMPRESAS_FILIAIS_SERIE_NOTAS WHERE CD_SERIE = 6"));
            Assert.Empty(Directory.GetFiles(Importacao, "*.JSON"));
        }
    }
}
