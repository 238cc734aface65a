/*
 * Exports product-related tables from SQL Server into JSON files in a "Produtos" folder under the
 * export path, then zips that folder. ExportarDados drives the run: it sets the folder path, calls
 * each exporter in turn, builds the zip and then checks it. Configuracoes.TipoExportacao selects
 * the mode. With 0, every table is dumped in full. With any other value, only rows whose
 * DT_ATUALIZACAO is at or after Configuracoes.DataExportacao are exported, and the tax-situation
 * and item-type tables are skipped. Each exporter puts its result in the inherited Arquivo field,
 * writes a file only when that result is not null, and then sets ArquivoIntegrar.
 */
using calviFen.StandAlone.Resources.Class.Abstract;
using calviFenZip;
using System;
using System.Data.SqlClient;
using System.IO;

namespace lantaFen
{
    public class ExportacoesProdutos : ExportacaoDeDados
    {
        /// <summary>
        /// Set at the start of ExportarDados to the "Produtos" subfolder of
        /// Configuracoes.CaminhoExportacao. Every exporter builds its output path from this field,
        /// so the public exporters ExportarMarca and ExportarMateriais depend on ExportarDados
        /// having run first on this instance.
        /// </summary>
        private string CaminhoArquivos;
        /// <summary>
        /// Full path of the zip built by this run. No code here clears it, so when an incremental
        /// run builds no zip it keeps its earlier value, which is null on a fresh instance. The
        /// validation step at the end of ExportarDados branches on whether it is null.
        /// </summary>
        private string NomeZip;

        /// <summary>
        /// Becomes true as soon as any exporter writes a file, and is never set back to false. An
        /// incremental run uses it to decide whether a zip is built at all.
        /// </summary>
        private bool ArquivoIntegrar;

        /// <summary>
        /// Does nothing unless Configuracoes.ArquivoProdutos is 1. Otherwise it fills the Produtos
        /// folder through the exporters, zips it, and then validates the zip. Each exporter runs to
        /// completion before the next one starts and reuses the shared Arquivo field.
        /// </summary>
        public override void ExportarDados()
        {

            // Every exporter concatenates "\\" and a file name onto this path, so it must be set
            // before any of them is called.
            CaminhoArquivos = Path.Combine(Configuracoes.CaminhoExportacao, "Produtos");

            if (Configuracoes.ArquivoProdutos == 1)
            {
                DiversosExtrair.LimparDiretorio(CaminhoArquivos);

                ExportarAlmoxarifados();
                ExportarSituacaoTributaria();
                ExportarSituacaoTributariaPISCOFINS();
                ExportarSituacaoTributariaISS();
                ExportarSituacaoTributariaIPI();
                ExportarMarca();
                ExportarGrupo();
                ExportarSubGrupo();
                ExportarUnidades();
                ExportarTipoItem();
                ExportarGenero();
                ExportarMaterialFornecedor();
                ExportarPromocoesNome();
                ExportarPromocao();
                ExportarLotes();
                ExportarMateriais();
                ExportarIcmsEmpresaFilial();

                // A full export always builds Produtos.zip, even if no exporter wrote a file. An
                // incremental export builds a timestamped zip only when at least one exporter
                // wrote something during this object's lifetime.
                if (Configuracoes.TipoExportacao == 0)
                {
                    NomeZip = Path.Combine(Configuracoes.CaminhoExportacao, "Produtos.zip");
                    Compress.CompressDirectory(NomeZip, "", CaminhoArquivos);
                }
                else if (ArquivoIntegrar)
                {
                    var data = DateTime.Now;
                    // The date and time parts are joined with underscores and are not zero-padded.
                    // For example, hour 9, minute 5 and second 7 end the name with "9_5_7" rather
                    // than "09_05_07". Because the name is built from the current time, a new zip
                    // name is produced each time this branch runs in a different second.
                    NomeZip = data.Year.ToString() + "_" +
                              data.Month.ToString() + "_" +
                              data.Day.ToString() + "_" +
                              data.Hour.ToString() + "_" +
                              data.Minute.ToString() + "_" +
                              data.Second.ToString();

                    NomeZip = Configuracoes.CaminhoExportacao + "\\Produtos_" + NomeZip + ".zip";
                    Compress.CompressDirectory(NomeZip, "", CaminhoArquivos);
                }

                // Validacoes.ArquivoOK decides whether the zip just built passes the check.
                // Nothing happens here when it passes.
                if (!Validacoes.ArquivoOK(NomeZip))
                {
                    if (NomeZip != null)
                    {
                        // The zip that failed is moved into the ArquivosInvalidos subfolder of the
                        // export path, and the folder is then compressed again under the same
                        // name. This leaves a newly built zip in place of the rejected one.
                        DiversosExtrair.MoverArquivoUnico(NomeZip, Configuracoes.CaminhoExportacao + "\\ArquivosInvalidos\\");
                        Compress.CompressDirectory(NomeZip, "", CaminhoArquivos);
                    }
                    else
                    {
                        // This branch is reached when no zip name was ever set, which happens in
                        // an incremental run on a fresh instance where no exporter wrote a file.
                        // Directory.Delete without the recursive flag only succeeds on an empty
                        // directory.
                        Directory.Delete(CaminhoArquivos);
                        // This checks the fixed full-export name (the Produtos folder path plus
                        // ".zip") and deletes that file if Validacoes.ArquivoOK does not accept
                        // it.
                        if (!Validacoes.ArquivoOK(CaminhoArquivos + ".zip"))
                        {
                            DiversosExtrair.DeletarArquivo(CaminhoArquivos + ".zip");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the pattern shared by most exporters. The method picks a full SELECT or an
        /// incremental one filtered on DT_ATUALIZACAO, turns the rows into JSON with
        /// GerarJSONEstruraTabela, and writes one file named after the table when the result is not
        /// null.
        /// </summary>
        private void ExportarAlmoxarifados()
        {
            string SQLALMOXARIFADO = string.Empty;

            if (Configuracoes.TipoExportacao == 0)
            {
                SQLALMOXARIFADO = " SELECT * FROM DBO.TBL_MATERIAIS_ALMOXARIFADO ";
            }
            else
            {
                // DataExportacao is formatted only to the minute, so its seconds are dropped. For
                // example, a DataExportacao of 10:30:45 becomes the filter ">= 10:30", which also
                // picks up rows updated at 10:30:10. The value is spliced into the SQL text as a
                // string literal.
                SQLALMOXARIFADO = " SELECT * FROM DBO.TBL_MATERIAIS_ALMOXARIFADO WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102)  ";
            }

            // Arquivo is an inherited field that every exporter overwrites. The null check below
            // must therefore read it right after this assignment, before another exporter runs.
            Arquivo = GerarJSONEstruraTabela(SQLALMOXARIFADO, "TBL_MATERIAIS_ALMOXARIFADO");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;

                GeraArquivo(CaminhoArquivos + "\\MateriaisAlmoxarifado.JSON", Arquivo);
            }
        }
 
        /// <summary>
        /// Runs only in full mode. An incremental run writes no file for this table and does not
        /// touch ArquivoIntegrar.
        /// </summary>
        private void ExportarSituacaoTributaria()
        {
            if (Configuracoes.TipoExportacao == 0)
            {
                Arquivo = GerarJSONEstruraTabela(" SELECT * FROM DBO.TBL_MATERIAIS_SITTRIBUTARIA ", "TBL_MATERIAIS_SITTRIBUTARIA");

                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;

                    GeraArquivo(CaminhoArquivos + "\\MateriaisSitTributaria.JSON", Arquivo);
                }
            }
        }

        /// <summary>
        /// Like the other tax-situation exporters, this runs only in full mode and has no
        /// incremental query.
        /// </summary>
        private void ExportarSituacaoTributariaPISCOFINS()
        {
            if (Configuracoes.TipoExportacao == 0)
            {
                Arquivo = GerarJSONEstruraTabela(" SELECT * FROM DBO.TBL_MATERIAIS_SITTRIBUTARIA_PIS_COFINS ", "TBL_MATERIAIS_SITTRIBUTARIA_PIS_COFINS");

                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;

                    GeraArquivo(CaminhoArquivos + "\\MateriaisSitTributariaPisCofins.JSON", Arquivo);
                }
            }
        }

        /// <summary>
        /// Runs only in full mode. In incremental mode this method does nothing.
        /// </summary>
        private void ExportarSituacaoTributariaISS()
        {
            if (Configuracoes.TipoExportacao == 0)
            {
                Arquivo = GerarJSONEstruraTabela(" SELECT * FROM DBO.TBL_MATERIAIS_SITTRIBUTARIA_ISS ", "TBL_MATERIAIS_SITTRIBUTARIA_ISS");

                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;

                    GeraArquivo(CaminhoArquivos + "\\MateriaisSitTributariaISS.JSON", Arquivo);
                }
            }
        }

        /// <summary>
        /// Runs only in full mode. In incremental mode this method does nothing.
        /// </summary>
        private void ExportarSituacaoTributariaIPI()
        {
            if (Configuracoes.TipoExportacao == 0)
            {
                Arquivo = GerarJSONEstruraTabela(" SELECT * FROM DBO.TBL_MATERIAIS_SITTRIBUTARIA_IPI ", "TBL_MATERIAIS_SITTRIBUTARIA_IPI");

                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;

                    GeraArquivo(CaminhoArquivos + "\\MateriaisSitTributariaIPI.JSON", Arquivo);
                }
            }
        }

        /// <summary>
        /// Public, unlike most exporters. When it is called on its own, CaminhoArquivos has to have
        /// been set by an earlier ExportarDados call.
        /// </summary>
        public void ExportarMarca()
        {

            string SQLMARCA = string.Empty;

            if (Configuracoes.TipoExportacao == 0)
            {
                SQLMARCA = " SELECT * FROM DBO.TBL_MATERIAIS_MARCA ";
            }
            else
            {
                SQLMARCA = " SELECT * FROM DBO.TBL_MATERIAIS_MARCA WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102)  ";
            }

            Arquivo = GerarJSONEstruraTabela(SQLMARCA, "TBL_MATERIAIS_MARCA");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;

                GeraArquivo(CaminhoArquivos + "\\MateriaisMarca.JSON", Arquivo);
            }
        }

        private void ExportarGrupo()
        {
            string SQLGRUPO = string.Empty;

            if (Configuracoes.TipoExportacao == 0)
            {
                SQLGRUPO = " SELECT * FROM DBO.TBL_MATERIAIS_GRUPO  ";
            }
            else
            {
                SQLGRUPO = " SELECT * FROM DBO.TBL_MATERIAIS_GRUPO WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102)  ";
            }

            Arquivo = GerarJSONEstruraTabela(SQLGRUPO, "TBL_MATERIAIS_GRUPO");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;

                GeraArquivo(CaminhoArquivos + "\\MateriaisGrupo.JSON", Arquivo);
            }
        }

        private void ExportarSubGrupo()
        {
            string SQLSUBGRUPO = string.Empty;

            if (Configuracoes.TipoExportacao == 0)
            {
                SQLSUBGRUPO = " SELECT * FROM DBO.TBL_MATERIAIS_SUBGRUPO  ";
            }
            else
            {
                SQLSUBGRUPO = " SELECT * FROM DBO.TBL_MATERIAIS_SUBGRUPO WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102)  ";
            }

            Arquivo = GerarJSONEstruraTabela(SQLSUBGRUPO, "TBL_MATERIAIS_SUBGRUPO");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;

                GeraArquivo(CaminhoArquivos + "\\MateriaisSubGrupo.JSON", Arquivo);
            }
        }

        private void ExportarUnidades()
        {
            string SQLUNIDADE = string.Empty;

            if (Configuracoes.TipoExportacao == 0)
            {
                SQLUNIDADE = " SELECT * FROM DBO.TBL_MATERIAIS_UNIDADE  ";
            }
            else
            {
                SQLUNIDADE = " SELECT * FROM DBO.TBL_MATERIAIS_UNIDADE WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102)  ";
            }

            Arquivo = GerarJSONEstruraTabela(SQLUNIDADE, "TBL_MATERIAIS_UNIDADE");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;

                GeraArquivo(CaminhoArquivos + "\\MateriaisUnidades.JSON", Arquivo);
            }
        }

        /// <summary>
        /// Runs only in full mode. Incremental runs export no item types.
        /// </summary>
        private void ExportarTipoItem()
        {
            if (Configuracoes.TipoExportacao == 0)
            {
                Arquivo = GerarJSONEstruraTabela(" SELECT * FROM DBO.TBL_MATERIAIS_TIPO_ITEM  ", "TBL_MATERIAIS_TIPO_ITEM");

                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;

                    GeraArquivo(CaminhoArquivos + "\\MateriaisTipoItem.JSON", Arquivo);
                }
            }
        }

        private void ExportarGenero()
        {
            string SQLGENERO = string.Empty;

            if (Configuracoes.TipoExportacao == 0)
            {
                SQLGENERO = " SELECT * FROM DBO.TBL_MATERIAIS_GENERO  ";
            }
            else
            {
                SQLGENERO = " SELECT * FROM DBO.TBL_MATERIAIS_GENERO WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102)  ";
            }

            Arquivo = GerarJSONEstruraTabela(SQLGENERO, "TBL_MATERIAIS_GENERO");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                GeraArquivo(CaminhoArquivos + "\\MateriaisGenero.JSON", Arquivo);
            }
        }

        /// <summary>
        /// Works in two stages. A reader first lists the codes of active materials in ascending
        /// order. Then, for each code, a separate query pulls that one material's row and writes it
        /// to its own file. As a result, the materials produce one file per code rather than one
        /// file per table.
        /// </summary>
        public void ExportarMateriais()
        {
            string SQLMATERIAIS = string.Empty;

            if (Configuracoes.TipoExportacao == 0)
            {
                // Only rows with X_ATIVO = 1 are listed, so inactive materials are never exported
                // in either mode.
                SQLMATERIAIS = " SELECT  CD_MATERIAL FROM DBO.TBL_MATERIAIS WHERE X_ATIVO = 1 ORDER BY CD_MATERIAL  ";
            }
            else
            {
                // The DT_ATUALIZACAO filter applies only to this list of codes. The per-material
                // query below fetches each listed row without any date condition.
                SQLMATERIAIS = " SELECT  CD_MATERIAL FROM DBO.TBL_MATERIAIS WHERE X_ATIVO = 1 AND DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102)  ORDER BY CD_MATERIAL  ";
            }

            // This reader stays open while GerarJSONEstruraTabela runs further queries, each on
            // a connection of its own.
            SqlCommand dbCommand = new SqlCommand(SQLMATERIAIS, CnBanco);
            SqlDataReader regBanco = dbCommand.ExecuteReader();

            while (regBanco.Read())
            {
                // The code is read as text from the first column. It is used both in the file name
                // and, unquoted, in the per-material WHERE clause.
                string CodigoMaterial = regBanco[0].ToString();

                // Uses an explicit column list instead of SELECT *. A column added to
                // TBL_MATERIAIS is therefore not exported until it is added to this list.
                Arquivo = GerarJSONEstruraTabela("  SELECT CD_MATERIAL, CD_UNIDADE, CD_SUBGRUPO, CD_TIPO_ITEM, CD_USUARIO, CD_USUARIOAT, CD_CME_DUF, CD_CME_FUF, CD_CODBARRA, CD_IMPORTACAO, CD_MARCA, CD_CODFISCAL, CD_NCM, CD_EX, CD_GENERO, CD_IDENTIFICACAO, CD_ORIGEM, DS_MATERIAL, DS_MATERIAL_NF, NR_ESTOQUE_DISPONIVEL, NR_ESTOQUE_RESERVADO, NR_ESTOQUE_MINIMO, NR_ESTOQUE_MAXIMO, NR_DIAS_REPOSICAO, NR_PESO_BRUTO, NR_PESO_LIQUIDO, NR_MARGEM_SITUACAO_TRIBUTARIA, NR_PERCENTUAL_RED_ICMS, AL_IPI, AL_ICMS_DENTRO_UF, AL_FUNRURAL, VL_CUSTO_REPOSICAO, VL_VENDA, VL_MINIMO_VENDA, NR_PERCENTUAL_COMISSAO, NR_INDICE,  X_ATIVO, X_ISENTO_COFINS, X_ISENTO_PIS, DT_CADASTRO, DT_ATUALIZACAO, X_GERA_DACON, X_INCENTIVO_FISCAL, VL_VALOR_PAUTA, X_CONTROLAR_PAUTA_FORA_UF, DS_OBS, X_AGROTOXICO, PR_II, CD_CLASSIFICACAO, NR_CERTIFICADO, DS_UF_CERTIFICADO, NR_SITTRIBUTARIA_ECF, NR_INDICADOR_ARREDONDAMENTO, NR_INDICADOR_PRODUCAO, X_SERVICO, CD_LISTA_SERVICO, AL_ISS, X_RETEM_IRRF, X_RETEM_INSS, X_RETEM_COFINS, X_RETEM_PIS, X_RETEM_CSSL, CD_SERVICO_ANTIGO, X_CONTROLADO, DS_OBSNF, PR_INSS, DS_LOCALIZACAO_ESTOQUE, CD_CONTA_CTB, CD_LOCALIZACAO_ESTOQUE_CADASTRO, X_RETEM_ISS, CD_MATERIAL_FRACIONADO, NR_DENSIDADE, CD_INTELIGENTE, NR_ALTURA, NR_LARGURA, NR_COMPRIMENTO, NR_ESPESSURA, CD_CONTA_CTB_APRAZO, CD_FINAME, CD_TIPO, CD_FORMA, CD_MODELO, VL_VENDA_DOIS, VL_CUSTO_GERENCIAL, NR_CONCENTRACAO, VL_MINIMO_RETENCAO_INSS, X_ALTEROU_DADO_BANCO, NR_MARGEM_SITUACAO_TRIBUTARIA_SIMPLES, NR_LUCRO_ESTIMADO, NR_LUCRO_MINIMO_ESTIMADO, X_EXIBIR_PDV, VL_MINIMO_RETENCAO_INSS_PF, CD_FORNECEDOR, CD_TIPO_EMBALAGEM, CD_GRADE_TRIBUTARIA, CD_MEDIDA, NR_PERCENTUAL_RED_ISS, DS_CODIGO_TRIBUTACAO_NFSE, CD_CONTA_CONTABIL_DESPESA, CD_HISTORICO_DESPESA, VL_CUSTO_FINAL, VL_MINIMO_RETENCAO_ISS, VL_MINIMO_RETENCAO_ISS_PF, DS_REGRA_OBS_IMPOSTOS_SERVICOS, PR_IRRF, CD_MUNICIPIO_SERVICO, VL_MINIMO_RETENCAO_IRRF, VL_MINIMO_RETENCAO_IRRF_PF, DS_REGRA_BASE_ISS, DS_REGRA_BASE_INSS, CD_CENTRO_CUSTO_SAIDA, CD_CONTA_GERENCIAL_SAIDA, CD_CENTRO_CUSTO_ENTRADA, CD_CONTA_GERENCIAL_ENTRADA, CD_FILIAL_MATERIAL, PR_REDUCAO_ST, X_INTEGRACAO_PEDIDO_WEB, DS_REGRA_VALOR_ISS, DS_REGRA_VALOR_INSS, CD_SITTRIBUTARIA_PIS_COFINS_ENTRADA, CD_SITTRIBUTARIA_PIS_COFINS_SAIDA, CD_TABELA_SPED_TIPO_CREDITO_PIS_COFINS, CD_TABELA_SPED_TIPO_DEBITO_PIS_COFINS, AL_PIS_DACON, AL_COFINS_DACON, CD_TIPO_APURACAO_DACON, CD_MATERIAL_DACON, X_CALCULA_METRO_CUBICO, DS_REGRA_VALOR_IRRF, DS_REGRA_BASE_IRRF, X_CALCULA_METRO_QUADRADO, NR_ALTURA_MINIMA, NR_LARGURA_MINIMA, NR_METRO_QUADRADO_MINIMO, CD_CONTA_GERENCIAL_PIS_RETIDO, CD_CONTA_GERENCIAL_COFINS_RETIDO, CD_CONTA_GERENCIAL_IRRF_RETIDO, CD_CONTA_GERENCIAL_INSS_RETIDO, CD_CONTA_GERENCIAL_CSLL_RETIDO, CD_CONTA_GERENCIAL_ISS_RETIDO, CD_CENTRO_CUSTO_PIS_RETIDO, CD_CENTRO_CUSTO_COFINS_RETIDO, CD_CENTRO_CUSTO_IRRF_RETIDO, CD_CENTRO_CUSTO_INSS_RETIDO, CD_CENTRO_CUSTO_CSLL_RETIDO, CD_CENTRO_CUSTO_ISS_RETIDO, DS_CLASSIFICACAO_CURVA_ABC, NR_INDICE_CALCULO_QUANTIDADE_PESO, CD_CONTA_CONTABIL_SPED, CD_REFERENCIA, DT_ULTIMA_COMPRA, DT_ULTIMA_VENDA, AL_PIS_DACON_ENTRADA, AL_COFINS_DACON_ENTRADA, DS_ESTADO_PRODUTO, CD_TIPO_GARANTIA, X_LEMBRETE_VENDA_OBS, X_ATUALIZA_CUSTO_MATERIA_PRIMA_OS, NR_INDICADOR_PROPRIEDADE, DS_REGRA_CUSTO_FINAL, PR_CUSTO_ALOCADO_MARKUP, PR_DESPESA_ALOCADA_MARKUP, NR_ALIQUOTA_TRIBUTOS_NF, NR_ALIQUOTA_TRIBUTOS_NF_IMPORTACAO, CD_NBS, DS_REGRA_VALOR_COFINS_RETIDO, DS_REGRA_VALOR_PIS_RETIDO, DS_REGRA_VALOR_ISS_RETIDO, DS_COR, DS_TAMANHO, CD_UNIDADE_INDICE, CD_ENTIDADE_PROPRIEDADE, DS_REGRA_VALOR_INSS_RETIDO, DS_REGRA_VALOR_IRRF_RETIDO, NR_QUANTIDADE_UNITARIA, AL_PIS_QUANTIDADE, AL_COFINS_QUANTIDADE, AL_IPI_QUANTIDADE, X_GERA_COMISSAO, CD_ATIVIDADE_FEDERAL, X_EXIBIR_RELATORIO_INVENTARIO, NR_INDICE_VOLUME, X_CALCULA_METRO_LINEAR, NR_FREQUENCIA_MANUTENCAO, CD_SITTRIBUTARIA_PIS_MATERIAL, CD_SITTRIBUTARIA_COFINS_MATERIAL, DS_MD5_CD_MATERIAL, DS_MD5_DS_MATERIAL, DS_MD5_AL_ICMS, DS_MD5_VL_VENDA, DS_MD5_NR_SITTRIBUTARIA_ECF, DS_MD5_AL_ISS, X_VL_VENDA_EDITADO_MARKUP, DS_REGRA_BASE_CALCULO_CSLL, DS_REGRA_VALOR_CSLL, DS_REGRA_VALOR_CSLL_RETIDO, VL_PIS_COFINS_CSLL_RETIDO, CD_CEST, X_CALCULA_FCP  FROM DBO.TBL_MATERIAIS WHERE CD_MATERIAL = " + CodigoMaterial + "  ", "TBL_MATERIAIS");

                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;

                    // Each material gets its own file named after its code. For example, code 15
                    // is written to Material_15.JSON.
                    GeraArquivo(CaminhoArquivos + "\\Material_" + CodigoMaterial + ".JSON", Arquivo);
                }

            }

            // The reader is closed only after every material has been processed.
            regBanco.Close();
       }

        /// <summary>
        /// Exports supplier links for all materials as one table. It uses the same full or
        /// incremental filter as the simpler exporters.
        /// </summary>
        private void ExportarMaterialFornecedor()
        {
            string SQLMATERIALFORNECEDOR = string.Empty;

            if (Configuracoes.TipoExportacao == 0)
            {
                SQLMATERIALFORNECEDOR = " SELECT * FROM DBO.TBL_MATERIAIS_FORNECEDOR ";
            }
            else
            {
                SQLMATERIALFORNECEDOR = " SELECT * FROM DBO.TBL_MATERIAIS_FORNECEDOR WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }

            Arquivo = GerarJSONEstruraTabela(SQLMATERIALFORNECEDOR, "TBL_MATERIAIS_FORNECEDOR");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;

                // The output file name keeps the "_01_01" suffix as written here.
                GeraArquivo(CaminhoArquivos + "\\MateriaisFornecedor_01_01.JSON", Arquivo);            }
        }

        /// <summary>
        /// In incremental mode the date filter is split across two concatenated strings. The
        /// resulting SQL is the same shape as in the single-line exporters.
        /// </summary>
        private void ExportarPromocoesNome()
        {
            string SQLMATERIALPROMOCAONOME = string.Empty;

            if (Configuracoes.TipoExportacao == 0)
            {
                SQLMATERIALPROMOCAONOME = " SELECT * FROM DBO.TBL_MATERIAIS_PROMOCAO_NOME ";
            }
            else
            {
                SQLMATERIALPROMOCAONOME = " SELECT * FROM DBO.TBL_MATERIAIS_PROMOCAO_NOME " +
                                          " WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102)   ";
            }

            Arquivo = GerarJSONEstruraTabela(SQLMATERIALPROMOCAONOME, "TBL_MATERIAIS_PROMOCAO_NOME");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;

                GeraArquivo(CaminhoArquivos + "\\MateriaisPromocaoNome.JSON", Arquivo);
            }
        }
 
        /// <summary>
        /// Runs after ExportarPromocoesNome in ExportarDados and writes its own file,
        /// MateriaisPromocao.JSON.
        /// </summary>
        private void ExportarPromocao()
        {
            string SQLMATERIAPROMOCAO = string.Empty;

            if (Configuracoes.TipoExportacao == 0)
            {
                SQLMATERIAPROMOCAO = " SELECT * FROM DBO.TBL_MATERIAIS_PROMOCAO  ";
            }
            else
            {
                SQLMATERIAPROMOCAO = " SELECT * FROM DBO.TBL_MATERIAIS_PROMOCAO " +
                                     " WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102)   ";
            }

            Arquivo = GerarJSONEstruraTabela(SQLMATERIAPROMOCAO, "TBL_MATERIAIS_PROMOCAO");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;

                GeraArquivo(CaminhoArquivos + "\\MateriaisPromocao.JSON", Arquivo);
            }
        }

        /// <summary>
        /// Reads TBL_LOTES, a table whose name does not start with TBL_MATERIAIS like the others.
        /// Its output file is still named MateriaisLote.JSON.
        /// </summary>
        private void ExportarLotes()
        {
            string SQLMATERIALLOTE = string.Empty;

            if (Configuracoes.TipoExportacao == 0)
            {
                SQLMATERIALLOTE = " SELECT * FROM DBO.TBL_LOTES  ";
            }
            else
            {
                SQLMATERIALLOTE = " SELECT * FROM DBO.TBL_LOTES " +
                                  " WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102)   ";
            }

            Arquivo = GerarJSONEstruraTabela(SQLMATERIALLOTE, "TBL_LOTES");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;

                GeraArquivo(CaminhoArquivos + "\\MateriaisLote.JSON", Arquivo);
            }
        }

        private void ExportarIcmsEmpresaFilial()
        {
            string SQLMATERIALICMSEMPRESAFILIAL = string.Empty;

            if (Configuracoes.TipoExportacao == 0)
            {
                // Unlike the other queries, this one names the table without the DBO prefix, so
                // SQL Server resolves it through the default schema of the connection's user.
                SQLMATERIALICMSEMPRESAFILIAL = " SELECT * FROM TBL_MATERIAIS_ICMS_EMPRESA_FILIAL  ";
            }
            else
            {
                SQLMATERIALICMSEMPRESAFILIAL = " SELECT * FROM TBL_MATERIAIS_ICMS_EMPRESA_FILIAL " +
                                               " WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102)   ";
            }

            Arquivo = GerarJSONEstruraTabela(SQLMATERIALICMSEMPRESAFILIAL, "TBL_MATERIAIS_ICMS_EMPRESA_FILIAL");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;

                // This is the last exporter called by ExportarDados. After it returns, the folder
                // is zipped.
                GeraArquivo(CaminhoArquivos + "\\MateriaisIcmsEmpresaFilial.JSON", Arquivo);
            }
        }
      }
}
