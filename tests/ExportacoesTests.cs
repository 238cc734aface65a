/*
 * Tests each export package against a seeded database. Each test inserts rows, runs one exporter's
 * ExportarDados, then reads the zip it wrote in the export folder to check entry names and single
 * values. A full export writes one fixed zip name per package. An incremental export
 * (TipoExportacao 1 with a DataExportacao) takes only rows updated after that cut-off and adds a
 * date-and-time suffix to the zip name. Values are read back as text: decimals with four places,
 * dates as year-month-day with 24-hour time, and an unset column as null.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace lantaFen.Tests
{
    public class ExportacoesTests : Ambiente
    {
        /// <summary>
        /// Path of the zip a full export writes for a package; incremental zips carry a timestamp
        /// suffix, so the tests for those search by pattern instead.
        /// </summary>
        private string Zip(string pacote) => Path.Combine(Exportacao, pacote + ".zip");

        [Fact]
        public void Impressoras()
        {
            Executar("INSERT INTO TBL_PDV_CONFIGURACOES (CD_IMPRESSORA, DS_CONFIGURACAO) VALUES (7, 'GAVETA')");
            Executar("INSERT INTO TBL_PDV_IMPRESSORAS_MODELOS (CD_MODELO, DS_MODELO) VALUES (1, 'MP-4200')");
            Executar("INSERT INTO TBL_PDV_IMPRESSORAS (CD_IMPRESSORA, NR_SERIE, CD_CONTA_CORRENTE) VALUES (7, 'SER7', 12)");

            new ExportacoesImpressoras().ExportarDados();

            // Printer files are named by printer code and serial, so printer 7 with serial SER7
            // gives Impressoras_7_SER7.JSON next to the two shared files.
            Assert.Equal(new[] { "ConfiguracoesPDV.JSON", "ImpressorasModelo.JSON", "Impressoras_7_SER7.JSON" }, Entradas(Zip("Impressoras")));
            // The account number comes back as the string 12, because the exported files hold
            // every value as text.
            Assert.Equal("12", Assert.Single(LinhasDoZip(Zip("Impressoras"), "Impressoras_7_SER7.JSON"))["CD_CONTA_CORRENTE"]);
        }

        [Fact]
        public void ImpressorasIncrementalSemOsModelos()
        {
            Executar("INSERT INTO TBL_PDV_CONFIGURACOES (CD_IMPRESSORA, DT_ATUALIZACAO) VALUES (7, @p0)", new DateTime(2026, 3, 1));
            Executar("INSERT INTO TBL_PDV_IMPRESSORAS_MODELOS (CD_MODELO, DT_ATUALIZACAO) VALUES (1, @p0)", new DateTime(2026, 3, 1));
            Executar("INSERT INTO TBL_PDV_IMPRESSORAS (CD_IMPRESSORA, NR_SERIE, DT_ATUALIZACAO) VALUES (7, 'SER7', @p0), (8, 'SER8', @p1)", new DateTime(2026, 3, 1), new DateTime(2026, 1, 1));
            var exportacao = new ExportacoesImpressoras();
            // Type 1 with a cut-off makes the run incremental: only rows whose DT_ATUALIZACAO is
            // after the cut-off are taken.
            exportacao.Configuracoes.TipoExportacao = 1;
            exportacao.Configuracoes.DataExportacao = new DateTime(2026, 2, 1);

            exportacao.ExportarDados();

            // The model row is newer than the cut-off, yet no model file is expected, so an
            // incremental printer export leaves models out; printer 8 is older than the cut-off
            // and is dropped as well.
            Assert.Equal(new[] { "ConfiguracoesPDV.JSON", "Impressoras_7_SER7.JSON" }, Entradas(Assert.Single(Directory.GetFiles(Exportacao, "Impressoras_*.zip"))));
        }

        [Fact]
        public void ProdutosSoOsAtivosComOsValoresComoTexto()
        {
            // FEIJAO has X_ATIVO 0, so only material 10 is expected to get a file.
            Executar("INSERT INTO TBL_MATERIAIS (CD_MATERIAL, DS_MATERIAL, VL_VENDA, X_ATIVO, DT_CADASTRO) VALUES (10, 'ARROZ', 12.5, 1, @p0), (11, 'FEIJAO', 8, 0, @p0)", new DateTime(2026, 3, 5, 10, 0, 0));
            Executar("INSERT INTO TBL_MATERIAIS_MARCA (CD_MARCA, DS_MARCA) VALUES (1, 'CASA')");

            new ExportacoesProdutos().ExportarDados();

            Assert.Equal(new[] { "MateriaisMarca.JSON", "Material_10.JSON" }, Entradas(Zip("Produtos")));
            var material = Assert.Single(LinhasDoZip(Zip("Produtos"), "Material_10.JSON"));
            // 12.5 must come back as 12.5000, the bit as 1, the date in year-month-day 24-hour
            // form, and DS_OBS, never set, as null.
            Assert.Equal(new[] { "10", "ARROZ", "12.5000", "1", "2026-03-05 10:00:00", null },
                new[] { material["CD_MATERIAL"], material["DS_MATERIAL"], material["VL_VENDA"], material["X_ATIVO"], material["DT_CADASTRO"], material["DS_OBS"] });
            // The first key of the row must be CD_MATERIAL, which pins the column order written to
            // the file.
            Assert.Equal("CD_MATERIAL", material.Keys.First());
        }

        [Fact]
        public void EntidadesComCidadesPorEstado()
        {
            Executar("INSERT INTO TBL_ENDERECO_ESTADOS (CD_ESTADO, DS_UF) VALUES (1, 'SP')");
            Executar("INSERT INTO TBL_ENDERECO_CIDADES (CD_CIDADE, CD_ESTADO, DS_CIDADE) VALUES (100, 1, 'CAMPINAS')");
            // Entity 4 has no document, so its file name ends with an empty part after the
            // underscore; entity 3's document loses its dots, slash and dash and becomes
            // 12345678000190.
            Executar("INSERT INTO TBL_ENTIDADES (CD_ENTIDADE, DS_ENTIDADE, NR_CPFCNPJ, X_ATIVO) VALUES (3, 'CLIENTE', '12.345.678/0001-90', 1), (4, 'SEM DOCUMENTO', NULL, 1)");

            new ExportacoesEntidades().ExportarDados();

            // Cities are written to one file per state, named by UF, so state 1 gives
            // Municipios_SP.JSON.
            Assert.Equal(new[] { "Entidade_3_12345678000190.JSON", "Entidade_4_.JSON", "Estados.JSON", "Municipios_SP.JSON" }, Entradas(Zip("Entidades")));
            Assert.Equal("CAMPINAS", Assert.Single(LinhasDoZip(Zip("Entidades"), "Municipios_SP.JSON"))["DS_CIDADE"]);
        }

        [Fact]
        public void TabelasDePreco()
        {
            Executar("INSERT INTO TBL_TABELA_PRECOS (CD_TABELA_PRECO, DS_TABELA_PRECO) VALUES (1, 'VAREJO')");
            Executar("INSERT INTO TBL_TABELA_PRECOS_ITENS (CD_ID, CD_TABELA_PRECO, CD_MATERIAL, VL_VENDA) VALUES (1, 1, 10, 9.9), (2, 1, 11, 4)");

            new ExportacoesTabelasPreco().ExportarDados();

            Assert.Equal(new[] { "TabelaPrecoCabecalhos.JSON", "TabelaPrecoItens.JSON" }, Entradas(Zip("TabelasPreco")));
            // Both item rows go into one file, expected in this order: 9.9 becomes 9.9000 and 4
            // becomes 4.0000.
            Assert.Equal(new[] { "9.9000", "4.0000" }, LinhasDoZip(Zip("TabelasPreco"), "TabelaPrecoItens.JSON").Select(l => l["VL_VENDA"]));
        }

        [Fact]
        public void UsuariosUmArquivoPorUsuario()
        {
            Executar("INSERT INTO TBL_USUARIOS_GRUPO (CD_GRUPO, DS_GRUPO) VALUES (1, 'CAIXAS')");
            Executar("INSERT INTO TBL_USUARIOS (CD_CODUSUARIO, DS_USUARIO, CD_GRUPO) VALUES ('ANA', 'Ana', 1), ('BIA', 'Bia', 1)");

            new ExportacoesUsuarios().ExportarDados();

            // Each user code gets its own file, while all groups share one file.
            Assert.Equal(new[] { "UsuariosGrupo.JSON", "Usuarios_ANA.JSON", "Usuarios_BIA.JSON" }, Entradas(Zip("Usuarios")));
        }

        [Fact]
        public void TabelasAuxiliares()
        {
            Executar("INSERT INTO TBL_EMPRESAS (CD_EMPRESA, DS_EMPRESA, X_ATIVA) VALUES (1, 'LOJA', 1)");
            Executar("INSERT INTO TBL_CME (CD_CME, DS_CME) VALUES (5, 'VENDA'), (6, 'DEVOLUCAO')");

            new ExportacoesTabelasAuxiliares().ExportarDados();

            var entradas = Entradas(Zip("TabelasAuxiliares"));
            // Each CME row gets its own file, and ConfiguracoesServerAPP.JSON is expected even
            // though the test seeds nothing for it.
            Assert.Equal(new[] { "CME_5.JSON", "CME_6.JSON", "ConfiguracoesServerAPP.JSON", "Empresas.JSON" }, entradas);
            // The X_ATIVA bit is written as the text 1.
            Assert.Equal("1", Assert.Single(LinhasDoZip(Zip("TabelasAuxiliares"), "Empresas.JSON"))["X_ATIVA"]);
        }

        [Fact]
        public void EstoquePorFilialEMaterial()
        {
            Executar("INSERT INTO TBL_MATERIAIS_ESTOQUE (CD_EMPRESA, CD_FILIAL, CD_MATERIAL, NR_ESTOQUE_DISPONIVEL) VALUES (1, 1, 10, 100), (1, 2, 10, 5)");

            new ExportacoesEstoque().ExportarDados();

            // Stock files are named by filial and material only: rows (1,1,10) and (1,2,10) give
            // ESTOQUE_1_10 and ESTOQUE_2_10, with CD_EMPRESA left out of the name.
            Assert.Equal(new[] { "ESTOQUE_1_10.JSON", "ESTOQUE_2_10.JSON" }, Entradas(Zip("Estoque")));
            Assert.Equal("100.0000", Assert.Single(LinhasDoZip(Zip("Estoque"), "ESTOQUE_1_10.JSON"))["NR_ESTOQUE_DISPONIVEL"]);
        }

        [Fact]
        public void ExportarDadosSoOsPacotesComIndicador1()
        {
            // These five package indicators are set to 0, so the combined export is expected to
            // write only the Estoque and Impressoras zips.
            foreach (string arquivo in new[] { "ArquivoProdutos", "ArquivoEntidades", "ArquivoTabelasPreco", "ArquivoUsuarios", "ArquivoTabelasAuxiliares" })
                Configurar(arquivo, 0);

            new Exportacoes().ExportarDados();

            Assert.Equal(new[] { "Estoque.zip", "Impressoras.zip" }, Directory.GetFiles(Exportacao, "*.zip").Select(Path.GetFileName).OrderBy(a => a));
        }

        [Fact]
        public void IncrementalLevaSoOQueMudouNumZipComDataEHora()
        {
            // ANA changed before the cut-off and BIA after it, so only BIA's file may be exported.
            Executar("INSERT INTO TBL_USUARIOS (CD_CODUSUARIO, DT_ATUALIZACAO) VALUES ('ANA', @p0), ('BIA', @p1)", new DateTime(2026, 1, 15), new DateTime(2026, 3, 1));
            var exportacao = new ExportacoesUsuarios();
            exportacao.Configuracoes.TipoExportacao = 1;
            exportacao.Configuracoes.DataExportacao = new DateTime(2026, 2, 1);

            exportacao.ExportarDados();

            string zip = Assert.Single(Directory.GetFiles(Exportacao, "*.zip"));
            // The name must be the package, then a four-digit year, then five more one- or
            // two-digit parts, all joined by underscores.
            Assert.Matches(@"Usuarios_\d{4}(_\d{1,2}){5}\.zip$", zip);
            Assert.Equal(new[] { "Usuarios_BIA.JSON" }, Entradas(zip));
        }

        [Fact]
        public void IncrementalSemMudancasNaoDeixaZipEGuardaOPacoteCompleto()
        {
            Executar("INSERT INTO TBL_TABELA_PRECOS (CD_TABELA_PRECO, DT_ATUALIZACAO) VALUES (1, @p0)", new DateTime(2026, 1, 15));
            // A full export runs first and leaves TabelasPreco.zip holding the header file.
            new ExportacoesTabelasPreco().ExportarDados();
            var exportacao = new ExportacoesTabelasPreco();
            exportacao.Configuracoes.TipoExportacao = 1;
            exportacao.Configuracoes.DataExportacao = new DateTime(2026, 2, 1);

            // No row is newer than the cut-off, so the incremental run must leave no zip of its
            // own, and the earlier full zip must stay the only entry in the folder, unchanged.
            exportacao.ExportarDados();

            Assert.Equal(new[] { Zip("TabelasPreco") }, Directory.GetFileSystemEntries(Exportacao));
            Assert.Equal(new[] { "TabelaPrecoCabecalhos.JSON" }, Entradas(Zip("TabelasPreco")));
        }
    }
}
