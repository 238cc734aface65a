/*
 * Builds the auxiliary-table package. It reads configuration and master tables through the SQL
 * Server connection CnBanco, writes each result as a JSON file into a TabelasAuxiliares folder
 * under Configuracoes.CaminhoExportacao, and compresses that folder into a zip. ExportarDados is
 * the only public entry point: it clears the folder, calls every private exporter in a fixed
 * sequence, then builds and checks the zip. The exporters share the inherited Arquivo slot, the
 * CaminhoArquivos folder and the ArquivoIntegrar flag, so CaminhoArquivos must be set before any
 * of them runs. Configuracoes.TipoExportacao chooses a full dump (0) or an update limited to rows
 * changed since Configuracoes.DataExportacao, and some tables are exported in full mode only.
 */
using calviFen.StandAlone.Resources.Class.Abstract;
using System;
using System.Data.SqlClient;
using System.IO;

namespace lantaFen
{
    /// <summary>
    /// Inherits Arquivo, CnBanco, GerarJSONEstruraTabela and GeraArquivo from ExportacaoDeDados.
    /// Each private exporter follows one pattern: build a SELECT for the current mode, pass it with
    /// a table name to GerarJSONEstruraTabela, and write the result to a fixed .JSON name only when
    /// the result is not null.
    /// </summary>
    public class ExportacoesTabelasAuxiliares : ExportacaoDeDados
    {
        /// <summary>
        /// Folder that receives every JSON file. It is assigned at the start of ExportarDados, and
        /// each exporter appends "\\&lt;name&gt;.JSON" to it. Those exporters can run only after it
        /// is set.
        /// </summary>
        private string CaminhoArquivos;
        /// <summary>
        /// Full path of the zip that ExportarDados builds. It stays as it was when the update
        /// branch finds nothing to integrate, and the validation block depends on that state to
        /// pick its branch.
        /// </summary>
        private string NomeZip;
        /// <summary>
        /// Set to true by any exporter whose GerarJSONEstruraTabela result is not null, so it means
        /// at least one JSON file was written. Only the update branch reads it, to decide whether a
        /// timestamped zip is created.
        /// </summary>
        private Boolean ArquivoIntegrar;

        /// <summary>
        /// Runs the whole export in three phases: clear the folder, write every JSON file, then zip
        /// and validate. The zip is built only after all exporters return, so it contains every
        /// file from this run. An exception thrown by any exporter ends the run before the zip
        /// step.
        /// </summary>
        public override void ExportarDados()
        {
            // With an export root of C:\Exp this gives C:\Exp\TabelasAuxiliares. The validation
            // branch below adds ".zip" to the same path, so that name matches the zip that full
            // mode builds.
            CaminhoArquivos = Path.Combine(Configuracoes.CaminhoExportacao, "TabelasAuxiliares");

            // Any value other than 1 makes the method return without touching the folder or any
            // zip.
            if (Configuracoes.ArquivoTabelasAuxiliares == 1)
            {
                // Clears the folder first, so files left by an earlier run cannot end up in this
                // run's zip.
                calviFenZip.DiversosExtrair.LimparDiretorio(CaminhoArquivos);

                // The order below is the order in which the files are written. Each call
                // overwrites Arquivo, so the value only lasts from one exporter's query to its own
                // GeraArquivo call.
                ExportarEmpresas();
                ExportarEmpresasFiliais();
                ExportarOperacaoFiscal();
                ExportarNaturezaTransacao();
                ExportarCFOP();
                ExportarNatureza();
                ExportarCarteira();
                ExportarFormaPagamento();
                ExportarFormaPagamentoIntervalo();
                ExportarConfiguracoesPadraoSistema();
                ExportarConfiguracoesPAFECF();
                ExportarHistoricoContabil();
                ExportarTiposContaCorrentes();
                ExportarContaCorrente();
                ExportarPlanodeContas();
                ExportarConfiguracoesServerAPP();
                ExportarConfiguracoesPersonalizacao();
                ExportarImpostos();
                ExportarConfiguracoesFinanceiro();
                ExportarConfiguracoesOrcamentos();
                ExportarConfiguracoesFaturamento();
                ExportarSituacoesOS();
                ExportarRegistrosExcluidos();
                ExportarNaturezaPorEmpresa();
                ExportarSerieNotas();
                ExportarConfiguracoesNFCE();

                // In full mode the zip is always built under a fixed name, even when no exporter
                // wrote a file, because ArquivoIntegrar is not checked here.
                if (Configuracoes.TipoExportacao == 0)
                {
                    // The fixed name means each full export replaces the same
                    // TabelasAuxiliares.zip in the export root.
                    NomeZip = Path.Combine(Configuracoes.CaminhoExportacao, "TabelasAuxiliares.zip");
                    // Packs the contents of CaminhoArquivos into NomeZip.
                    calviFenZip.Compress.CompressDirectory(NomeZip, "", CaminhoArquivos);
                }
                else
                {
                    // In update mode a zip is built only when at least one table produced output.
                    // Otherwise NomeZip keeps its earlier value, which is null on a fresh
                    // instance.
                    if (ArquivoIntegrar)
                    {
                        DateTime data = DateTime.Now;
                        // Fields are joined with "_" and are not zero-padded. For example, 9 h 5
                        // min 7 s ends the stamp with "9_5_7", and month 3 appears as "3". The
                        // stamp has one-second resolution, so two update runs in the same second
                        // get the same name.
                        NomeZip = data.Year.ToString() + "_" + data.Month.ToString() + "_" + data.Day.ToString() + "_" + data.Hour.ToString() + "_" + data.Minute.ToString() + "_" + data.Second.ToString();
                        // The result looks like <export root>\TabelasAuxiliares_<stamp>.zip. It is
                        // built by string concatenation with a backslash, not with Path.Combine.
                        NomeZip = Configuracoes.CaminhoExportacao + "\\TabelasAuxiliares_" + NomeZip + ".zip";
                        calviFenZip.Compress.CompressDirectory(NomeZip, "", CaminhoArquivos);
                    }
                }

                // 26/12/2016 - Valida os arquivos integridade e se existe erro move para pasta de arquivos invalidos.
                if (calviFenZip.Validacoes.ArquivoOK(NomeZip) == false)
                {
                    // A non-null name means a zip was built in this run, or in an earlier run on
                    // the same instance. That zip is moved aside and rebuilt from the same folder.
                    // A null name means the update branch built nothing.
                    if (NomeZip != null)
                    {
                        // 19/10/2017 - Move o arquivo para o diretório de arquivos inválidos e gera o arquivo novamente.
                        calviFenZip.DiversosExtrair.MoverArquivoUnico(NomeZip, Configuracoes.CaminhoExportacao + "\\ArquivosInvalidos\\");
                        // Rebuilds the zip under the same name, now that the failed copy has been
                        // moved to ArquivosInvalidos. The rebuilt zip is not checked again.
                        calviFenZip.Compress.CompressDirectory(NomeZip, "", CaminhoArquivos);
                    }
                    else
                    {
                        // Directory.Delete without the recursive flag removes only an empty
                        // folder. This branch runs when no exporter wrote a file in this run.
                        Directory.Delete(CaminhoArquivos);
                        // The full package of an earlier run stays, unless it fails the same
                        // check.
                        if (!calviFenZip.Validacoes.ArquivoOK(CaminhoArquivos + ".zip"))
                        {
                            calviFenZip.DiversosExtrair.DeletarArquivo(CaminhoArquivos + ".zip");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exports the note series table. Full mode uses SELECT * ordered by CD_SERIE. Update mode
        /// lists its columns explicitly and has no ORDER BY, so the two modes can produce files
        /// with different column sets.
        /// </summary>
        private void ExportarSerieNotas()
        {
            string sql = string.Empty;

            // Full - Preencher dados
            if (Configuracoes.TipoExportacao == 0)
            {
                // Full mode: every row and every column.
                sql = " SELECT * FROM DBO.TBL_EMPRESAS_FILIAIS_SERIE_NOTAS ORDER BY CD_SERIE ";
            }
            // Atualizacao - Preencher dados
            else
            {
                // Update filter. DataExportacao is formatted to the minute, so seconds are
                // dropped. A cutoff of 14:30:45 becomes '... 14:30', and a row updated at 14:30:10
                // is still selected. The same filter is used in every update query in this class,
                // except where noted.
                sql = " SELECT CD_SERIE, CD_EMPRESA, CD_FILIAL, CD_USUARIO, CD_USUARIOAT, DS_SERIE, DS_SPED, DT_CADASTRO, DT_ATUALIZACAO, NR_SERIE_DANFE, X_ATIVO, NR_ULTIMA_NSU, CD_SINTEGRA, DS_ESPECIE_NF, X_FATURA, X_CONTINGENCIA_SCAN, DS_NOME_FATURA, NR_LOTE_NFSE, X_DIGITACAO_RETROATIVA, DS_NOME_NOTA_VENDAS, X_GERA_ISS_INF_AD_FISCAL, X_ENVIAR_DADOS_NFSE, CD_SERIE_ENVIAR_DADOS_NFSE, X_EXIBIR_NUMERO_NFSE, CD_TIPO_NFSE, X_PERMITE_DETALHAR_SERVICOS, DS_LOGOMARCA FROM DBO.TBL_EMPRESAS_FILIAIS_SERIE_NOTAS WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }

            // The second argument is the table name passed along with the query. The result
            // replaces the shared Arquivo.
            Arquivo = GerarJSONEstruraTabela(sql, "TBL_EMPRESAS_FILIAIS_SERIE_NOTAS");

            // A null result writes no file and leaves ArquivoIntegrar unchanged. This check is
            // what lets an update run with no changes produce no zip.
            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                GeraArquivo(CaminhoArquivos + "\\SeriesNota.JSON", Arquivo);
            }
        }

        /// <summary>
        /// Exports the NFC-e configuration table with SELECT * in both modes. Update mode uses the
        /// DT_ATUALIZACAO cutoff.
        /// </summary>
        private void ExportarConfiguracoesNFCE()
        {
            string sql = string.Empty;

            // Full - Preencher dados
            if (Configuracoes.TipoExportacao == 0)
            {
                sql = " SELECT * FROM DBO.TBL_NFCE_CONFIGURACOES ";
            }
            // Atualizacao - Preencher dados
            else
            {
                sql = " SELECT * FROM DBO.TBL_NFCE_CONFIGURACOES WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }

            Arquivo = GerarJSONEstruraTabela(sql, "TBL_NFCE_CONFIGURACOES");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                GeraArquivo(CaminhoArquivos + "\\NFCEConfiguracoes.JSON", Arquivo);
            }
        }
        /// <summary>
        /// Exports the service-order status table to ConfiguracoesStatusOrdemServico.JSON. Update
        /// mode uses the DT_ATUALIZACAO cutoff.
        /// </summary>
        private void ExportarSituacoesOS()
        {
            string sql = string.Empty;

            // Full - Preencher dados
            if (Configuracoes.TipoExportacao == 0)
            {
                sql = " SELECT * FROM  DBO.TBL_STATUS_ORDEM_SERVICO ";
            }
            // Atualizacao - Preencher dados
            else
            {
                sql = " SELECT * FROM DBO.TBL_STATUS_ORDEM_SERVICO WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }

            Arquivo = GerarJSONEstruraTabela(sql, "TBL_STATUS_ORDEM_SERVICO");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                GeraArquivo(CaminhoArquivos + "\\ConfiguracoesStatusOrdemServico.JSON", Arquivo);
            }
        }
        /// <summary>
        /// Exports the companies table with an explicit column list in both modes, so columns that
        /// are not listed are never exported. A column added to one query has to be added to the
        /// other to keep full and update files the same shape.
        /// </summary>
        private void ExportarEmpresas()
        {
            string sql = string.Empty;

            // Full - Preencher dados
            if (Configuracoes.TipoExportacao == 0)
            {
                // This column list matches the update query below except for the WHERE clause.
                sql = " SELECT CD_EMPRESA, CD_TRIBUTACAO, CD_ENTIDADE, CD_USUARIO, CD_USUARIOAT, CD_EMPRESA_MIVORIO, DS_EMPRESA,  DT_CADASTRO, DT_ATUALIZACAO, X_ATIVA, X_CAL_VOL_AUTOMATICO, NR_CNPJCPF, X_GERA_CONTA_CTB_AUTOMATICA, CD_MODELO, DS_ESPECIE_NF, X_DESDOBRA_PLANO_GERENCIAL_BAIXAS, NR_DIAS_LIBERAR_VENDAS, X_USA_CONTROLE_LOTES, X_DESCONTA_AGRICOLA_LIQUIDO, X_VLCUSTO_REQUISICAO, X_USA_MODULO_AVIACAO, X_NATUREZA_ESTOQUE_USUARIO, X_INTEGRACAO_WEBSERVICE, DS_URL_WEBSERVICE, NR_TIPO_EMPRESA, NR_REGIME_TRIBUTACAO, X_USA_TIPO_EMBALAGEM, NR_CODIGO_PRODUTO_NFE, X_GERA_MSG_CONSUMO_OP, X_DIVIDE_COMISSAO_VENDEDOR, NR_FORMA_RATEIO_FRETE_NF_ENTRADA, X_USA_CONTA_CTB_MATRIZ_FILIAL, X_GERAR_CONTA_ADIANTAMENTO_CLIENTE_AUTOMATICO, CD_CONTA_CTB_ADIANTAMENTO_CLIENTE_AUTOMATICO, X_USA_CONTROLE_ALMOXARIFADO, NR_PADRAO_LEI_TRANSPARENCIA, CD_CONTA_CORRENTE_TARIFA_TEF, CD_CONTA_CTB_TARIFA_TEF, CD_HISTORICO_TARIFA_TEF, NR_METODO_GERAR_OBS_LEI_TRANSPARENCIA, NR_PREFIXO_EAN, PR_DESPESAS_VENDA, PR_DESPESAS_ADMINISTRATIVAS, PR_DESPESAS_FINANCEIRAS, PR_DESPESAS_GERAIS, PR_PROVISAO_CSLL, NR_METODO_GERAR_OBSERVACAO_IMPOSTO_SERVICO FROM DBO.TBL_EMPRESAS ";
            }
            // Atualizacao - Preencher dados
            else
            {
                sql = "  SELECT CD_EMPRESA, CD_TRIBUTACAO, CD_ENTIDADE, CD_USUARIO, CD_USUARIOAT, CD_EMPRESA_MIVORIO, DS_EMPRESA,  DT_CADASTRO, DT_ATUALIZACAO, X_ATIVA, X_CAL_VOL_AUTOMATICO, NR_CNPJCPF, X_GERA_CONTA_CTB_AUTOMATICA, CD_MODELO, DS_ESPECIE_NF, X_DESDOBRA_PLANO_GERENCIAL_BAIXAS, NR_DIAS_LIBERAR_VENDAS, X_USA_CONTROLE_LOTES, X_DESCONTA_AGRICOLA_LIQUIDO, X_VLCUSTO_REQUISICAO, X_USA_MODULO_AVIACAO, X_NATUREZA_ESTOQUE_USUARIO, X_INTEGRACAO_WEBSERVICE, DS_URL_WEBSERVICE, NR_TIPO_EMPRESA, NR_REGIME_TRIBUTACAO, X_USA_TIPO_EMBALAGEM, NR_CODIGO_PRODUTO_NFE, X_GERA_MSG_CONSUMO_OP, X_DIVIDE_COMISSAO_VENDEDOR, NR_FORMA_RATEIO_FRETE_NF_ENTRADA, X_USA_CONTA_CTB_MATRIZ_FILIAL, X_GERAR_CONTA_ADIANTAMENTO_CLIENTE_AUTOMATICO, CD_CONTA_CTB_ADIANTAMENTO_CLIENTE_AUTOMATICO, X_USA_CONTROLE_ALMOXARIFADO, NR_PADRAO_LEI_TRANSPARENCIA, CD_CONTA_CORRENTE_TARIFA_TEF, CD_CONTA_CTB_TARIFA_TEF, CD_HISTORICO_TARIFA_TEF, NR_METODO_GERAR_OBS_LEI_TRANSPARENCIA, NR_PREFIXO_EAN, PR_DESPESAS_VENDA, PR_DESPESAS_ADMINISTRATIVAS, PR_DESPESAS_FINANCEIRAS, PR_DESPESAS_GERAIS, PR_PROVISAO_CSLL, NR_METODO_GERAR_OBSERVACAO_IMPOSTO_SERVICO FROM DBO.TBL_EMPRESAS WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }

            Arquivo = GerarJSONEstruraTabela(sql, "TBL_EMPRESAS");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                GeraArquivo(CaminhoArquivos + "\\Empresas.JSON", Arquivo);
            }
        }
        /// <summary>
        /// Exports branch offices with one long explicit column list, repeated in both modes. The
        /// two lists differ only by the DT_ATUALIZACAO filter, so changes must be made in both
        /// strings.
        /// </summary>
        private void ExportarEmpresasFiliais()
        {
            string sql = string.Empty;

            // Full - Preencher dados
            if (Configuracoes.TipoExportacao == 0)
            {
                sql = " SELECT CD_FILIAL, CD_EMPRESA, CD_ENTIDADE, CD_USUARIO, CD_USUARIOAT, CD_CME_DUF, CD_CME_FUF, DS_FILIAL, DT_CADASTRO, DT_ATUALIZACAO, CD_CONTA_CTB_JURO_REC, CD_CONTA_CTB_DESCONTO_REC, CD_CONTA_CTB_VARIACAO_REC, CD_CONTA_CTB_JURO_PAG, CD_CONTA_CTB_DESCONTO_PAG, CD_CONTA_CTB_VARIACAO_PAG, X_SEG_NR_FORM, DS_NOME_NOTA, NR_ULTIMA_NF_EMITIDA, CD_CME_PADRAO_IMP_ORDEM_COMPRA, CD_CONTA_CORRENTE_CAIXA, CD_CONTA_CTB_RECEITA_AVISTA, CD_HISTORICO_RECEITAS, X_USA_NFE, X_DANFE_PAI_RET, NR_CASAS_DECIMAIS_QUANTIDADES, NR_CASAS_DECIMAIS_VALOR_UNITARIO, CD_RESPTECNICO, CD_HISTORICO_JURO_REC, CD_HISTORICO_JURO_PAGO, CD_HISTORICO_DESCONTOS_REC, CD_HISTORICO_DESCONTOS_PAGO, CD_HISTORICO_PDV, CD_CONTA_CONTABIL_PDV, CD_CONTA_CORRENTE_PDV, X_USA_CONTROLE_ENTREGA, CD_CENTRO_CUSTO, DS_NOME_NOTA_OUTRAS, DS_NOME_NOTA_VENDAS, NR_SEAPA, CD_CONTA_CONTABIL_SUPRIMENTO_PDV, CD_HISTORICO_SANGRIA_PDV, CD_CONTA_CONTABIL_SANGRIA_PDV, CD_CONTA_CORRENTE_SANGRIA_PDV, CD_CONTADOR, X_APURACAO_IPI, NR_METODO_CALCULO_ST, CD_FILIAL_MIVORIO, CD_HISTORICO_DESPESAS, X_ATUALIZA_FICHA_TECNICA_NFENTRADA, NR_METODO_CALCULO_ST_BASE, X_INTEGRACAO_WEBSERVICE, DS_URL_WEBSERVICE, CD_TABELA_PRECO, X_NOME_VENDA_MATERIAIS, DS_TEXTO_PROMOCIONAL_PDV, DS_SOFTWARE_NFSE, NR_RENASEM, X_DATA_HORA_SAIDA_NF, NR_FORMA_FATURAMENTO_ORDEM_SERVICO, NR_REGIME_APURACAO_CUSTOS, X_PLANO_PADRAO_INTEGRACAO_CONTABIL, CD_EMPRESA_MIVORIO, CD_CONTA_CTB_PAGAMENTO_AVISTA, CD_HISTORICO_ADIANTAMENTO_CLIENTE, X_ATIVA, DS_URL_ARMAZENAMENTO_XML, X_USA_METODO_INTEGRACAO_WEB, CD_CONTA_CORRENTE_DEVOLUCAO, CD_HISTORICO_DEVOLUCAO, X_ARMAZENA_XML, CD_ALMOXARIFADO_PADRAO, CD_CONTA_CTB_RECEITA_SERVICOS_AVISTA, NR_CASAS_DECIMAIS_QUANTIDADES_ENTRADA, NR_CASAS_DECIMAIS_VALOR_UNITARIO_ENTRADA, NR_FORMA_FATURAMENTO_ORCAMENTO, X_VALIDAR_LICENCA_POLICIA_FEDERAL_ENTIDADE, CD_HISTORICO_ADIANTAMENTO_FORNECEDOR, CD_ENTIDADE_ESCRITORIO_CTB, CD_HISTORICO_MULTA_REC, CD_HISTORICO_MULTA_PAG, CD_CONTA_CTB_MULTA_REC, CD_CONTA_CTB_MULTA_PAG, X_HABILITAR_PERSONALIZACAO_MENU, NR_EAN, CD_CONTA_CONTABIL_OUTROS_ACRESCIMOS_CR, CD_CONTA_CONTABIL_OUTRAS_DEDUCOES_CR, CD_CONTA_CONTABIL_OUTROS_ACRESCIMOS_CP, CD_CONTA_CONTABIL_OUTRAS_DEDUCOES_CP, X_INTEGRACAO_MONSANTO FROM DBO.TBL_EMPRESAS_FILIAIS ";
            }
            // Atualizacao - Preencher dados
            else
            {
                sql = " SELECT CD_FILIAL, CD_EMPRESA, CD_ENTIDADE, CD_USUARIO, CD_USUARIOAT, CD_CME_DUF, CD_CME_FUF, DS_FILIAL, DT_CADASTRO, DT_ATUALIZACAO, CD_CONTA_CTB_JURO_REC, CD_CONTA_CTB_DESCONTO_REC, CD_CONTA_CTB_VARIACAO_REC, CD_CONTA_CTB_JURO_PAG, CD_CONTA_CTB_DESCONTO_PAG, CD_CONTA_CTB_VARIACAO_PAG, X_SEG_NR_FORM, DS_NOME_NOTA, NR_ULTIMA_NF_EMITIDA, CD_CME_PADRAO_IMP_ORDEM_COMPRA, CD_CONTA_CORRENTE_CAIXA, CD_CONTA_CTB_RECEITA_AVISTA, CD_HISTORICO_RECEITAS, X_USA_NFE, X_DANFE_PAI_RET, NR_CASAS_DECIMAIS_QUANTIDADES, NR_CASAS_DECIMAIS_VALOR_UNITARIO, CD_RESPTECNICO, CD_HISTORICO_JURO_REC, CD_HISTORICO_JURO_PAGO, CD_HISTORICO_DESCONTOS_REC, CD_HISTORICO_DESCONTOS_PAGO, CD_HISTORICO_PDV, CD_CONTA_CONTABIL_PDV, CD_CONTA_CORRENTE_PDV, X_USA_CONTROLE_ENTREGA, CD_CENTRO_CUSTO, DS_NOME_NOTA_OUTRAS, DS_NOME_NOTA_VENDAS, NR_SEAPA, CD_CONTA_CONTABIL_SUPRIMENTO_PDV, CD_HISTORICO_SANGRIA_PDV, CD_CONTA_CONTABIL_SANGRIA_PDV, CD_CONTA_CORRENTE_SANGRIA_PDV, CD_CONTADOR, X_APURACAO_IPI, NR_METODO_CALCULO_ST, CD_FILIAL_MIVORIO, CD_HISTORICO_DESPESAS, X_ATUALIZA_FICHA_TECNICA_NFENTRADA, NR_METODO_CALCULO_ST_BASE, X_INTEGRACAO_WEBSERVICE, DS_URL_WEBSERVICE, CD_TABELA_PRECO, X_NOME_VENDA_MATERIAIS, DS_TEXTO_PROMOCIONAL_PDV, DS_SOFTWARE_NFSE, NR_RENASEM, X_DATA_HORA_SAIDA_NF, NR_FORMA_FATURAMENTO_ORDEM_SERVICO, NR_REGIME_APURACAO_CUSTOS, X_PLANO_PADRAO_INTEGRACAO_CONTABIL, CD_EMPRESA_MIVORIO, CD_CONTA_CTB_PAGAMENTO_AVISTA, CD_HISTORICO_ADIANTAMENTO_CLIENTE, X_ATIVA, DS_URL_ARMAZENAMENTO_XML, X_USA_METODO_INTEGRACAO_WEB, CD_CONTA_CORRENTE_DEVOLUCAO, CD_HISTORICO_DEVOLUCAO, X_ARMAZENA_XML, CD_ALMOXARIFADO_PADRAO, CD_CONTA_CTB_RECEITA_SERVICOS_AVISTA, NR_CASAS_DECIMAIS_QUANTIDADES_ENTRADA, NR_CASAS_DECIMAIS_VALOR_UNITARIO_ENTRADA, NR_FORMA_FATURAMENTO_ORCAMENTO, X_VALIDAR_LICENCA_POLICIA_FEDERAL_ENTIDADE, CD_HISTORICO_ADIANTAMENTO_FORNECEDOR, CD_ENTIDADE_ESCRITORIO_CTB, CD_HISTORICO_MULTA_REC, CD_HISTORICO_MULTA_PAG, CD_CONTA_CTB_MULTA_REC, CD_CONTA_CTB_MULTA_PAG, X_HABILITAR_PERSONALIZACAO_MENU, NR_EAN, CD_CONTA_CONTABIL_OUTROS_ACRESCIMOS_CR, CD_CONTA_CONTABIL_OUTRAS_DEDUCOES_CR, CD_CONTA_CONTABIL_OUTROS_ACRESCIMOS_CP, CD_CONTA_CONTABIL_OUTRAS_DEDUCOES_CP, X_INTEGRACAO_MONSANTO FROM DBO.TBL_EMPRESAS_FILIAIS WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }

            Arquivo = GerarJSONEstruraTabela(sql, "TBL_EMPRESAS_FILIAIS");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                GeraArquivo(CaminhoArquivos + "\\EmpresasFiliais.JSON", Arquivo);
            }
        }
        /// <summary>
        /// Full mode only. In update mode this method writes nothing and leaves ArquivoIntegrar as
        /// it was.
        /// </summary>
        private void ExportarOperacaoFiscal()
        {
            if (Configuracoes.TipoExportacao == 0)
            {
                Arquivo = GerarJSONEstruraTabela(" SELECT * FROM DBO.TBL_OPERACAO_FISCAL  ", "TBL_OPERACAO_FISCAL");

                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;
                    GeraArquivo(CaminhoArquivos + "\\OperacaoFiscal.JSON", Arquivo);
                }
            }
        }
        /// <summary>
        /// Full mode only. It exports the whole TBL_CME_TRANSACAO table to TransacaoNatureza.JSON.
        /// </summary>
        private void ExportarNaturezaTransacao()
        {
            if (Configuracoes.TipoExportacao == 0)
            {
                Arquivo = GerarJSONEstruraTabela(" SELECT * FROM DBO.TBL_CME_TRANSACAO  ", "TBL_CME_TRANSACAO");

                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;
                    GeraArquivo(CaminhoArquivos + "\\TransacaoNatureza.JSON", Arquivo);
                }
            }
        }
        /// <summary>
        /// Full mode only. The whole CFOP table goes into a single file, CFOP_01.JSON.
        /// </summary>
        private void ExportarCFOP()
        {
            if (Configuracoes.TipoExportacao == 0)
            {
                Arquivo = GerarJSONEstruraTabela(" SELECT *  FROM DBO.TBL_CFOP ", "TBL_CFOP");

                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;
                    GeraArquivo(CaminhoArquivos + "\\CFOP_01.JSON", Arquivo);
                }
            }
        }
        /// <summary>
        /// Writes one file per TBL_CME row. A first query lists the CD_CME keys, then each key is
        /// fetched and written separately. In update mode only the key list is filtered by
        /// DT_ATUALIZACAO, and each selected key is still exported as its full row.
        /// </summary>
        private void ExportarNatureza()
        {
            string sql = string.Empty;

            if (Configuracoes.TipoExportacao == 0)
            {
                // Ordered by CD_CME, so files are written in ascending key order.
                sql = " SELECT CD_CME FROM DBO.TBL_CME ORDER BY CD_CME  ";
            }
            else
            {
                // Same DT_ATUALIZACAO cutoff as the other update queries, applied to the key list.
                sql = " SELECT CD_CME FROM DBO.TBL_CME WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102)  ORDER BY CD_CME  ";
            }

            // The reader stays open on CnBanco while the loop below runs the per-key queries.
            SqlCommand cmd = new SqlCommand(sql, CnBanco);
            SqlDataReader dr = cmd.ExecuteReader();

            while (dr.Read())
            {
                // The key is inserted without quotes, so this query assumes CD_CME has a numeric
                // value.
                Arquivo = GerarJSONEstruraTabela(

                 "  SELECT *  FROM DBO.TBL_CME WHERE CD_CME = " + dr[0] + "  ", "TBL_CME");

                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;
                    // The file name carries the key. For example, CD_CME 12 is written to
                    // CME_12.JSON, so each row gets its own file.
                    GeraArquivo(CaminhoArquivos + "\\CME_" + dr[0] + ".JSON", Arquivo);
                }
            }

            // Closes the reader only after the loop ends normally. An exception inside the loop
            // skips this line.
            dr.Close();
        }
        /// <summary>
        /// Exports the wallet table to Carteira_01.JSON. Update mode uses the DT_ATUALIZACAO
        /// cutoff.
        /// </summary>
        private void ExportarCarteira()
        {
            string sql = string.Empty;

            // Full - Preencher dados
            if (Configuracoes.TipoExportacao == 0)
            {
                sql = " SELECT * FROM  DBO.TBL_FINANCEIRO_CARTEIRA ";
            }
            // Atualizacao - Preencher dados
            else
            {
                sql = " SELECT * FROM DBO.TBL_FINANCEIRO_CARTEIRA WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }

            Arquivo = GerarJSONEstruraTabela(sql, "TBL_FINANCEIRO_CARTEIRA");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                GeraArquivo(CaminhoArquivos + "\\Carteira_01.JSON", Arquivo);
            }
        }
        /// <summary>
        /// Exports payment methods to FormasdePagamento.JSON. Update mode uses the DT_ATUALIZACAO
        /// cutoff.
        /// </summary>
        private void ExportarFormaPagamento()
        {
            string sql = string.Empty;

            // Full - Preencher dados
            if (Configuracoes.TipoExportacao == 0)
            {
                sql = " SELECT * FROM  DBO.TBL_FINANCEIRO_FORMAS_PAGAMENTO ";
            }
            // Atualizacao - Preencher dados
            else
            {
                sql = " SELECT * FROM DBO.TBL_FINANCEIRO_FORMAS_PAGAMENTO WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }

            Arquivo = GerarJSONEstruraTabela(sql, "TBL_FINANCEIRO_FORMAS_PAGAMENTO");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                GeraArquivo(CaminhoArquivos + "\\FormasdePagamento.JSON", Arquivo);
            }
        }
        /// <summary>
        /// Exports the per-day rows of payment methods to their own file,
        /// FormasdePagamentoIntervalos.JSON. Update mode uses the DT_ATUALIZACAO cutoff.
        /// </summary>
        private void ExportarFormaPagamentoIntervalo()
        {
            string sql = string.Empty;

            // Full - Preencher dados
            if (Configuracoes.TipoExportacao == 0)
            {
                sql = " SELECT * FROM  DBO.TBL_FINANCEIRO_FORMAS_PAGAMENTO_DIAS ";
            }
            // Atualizacao - Preencher dados
            else
            {
                sql = " SELECT * FROM DBO.TBL_FINANCEIRO_FORMAS_PAGAMENTO_DIAS WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }

            Arquivo = GerarJSONEstruraTabela(sql, "TBL_FINANCEIRO_FORMAS_PAGAMENTO_DIAS");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                GeraArquivo(CaminhoArquivos + "\\FormasdePagamentoIntervalos.JSON", Arquivo);
            }
        }
        /// <summary>
        /// Exports the system default configuration table. Update mode uses the DT_ATUALIZACAO
        /// cutoff.
        /// </summary>
        private void ExportarConfiguracoesPadraoSistema()
        {
            string sql = string.Empty;

            // Full - Preencher dados
            if (Configuracoes.TipoExportacao == 0)
            {
                sql = " SELECT * FROM  DBO.TBL_CONFIGURACOES_PADRAO_SISTEMA ";
            }
            // Atualizacao - Preencher dados
            else
            {
                sql = " SELECT * FROM DBO.TBL_CONFIGURACOES_PADRAO_SISTEMA WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }

            Arquivo = GerarJSONEstruraTabela(sql, "TBL_CONFIGURACOES_PADRAO_SISTEMA");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                GeraArquivo(CaminhoArquivos + "\\ConfiguracaoPadraoSistema.JSON", Arquivo);
            }
        }
        /// <summary>
        /// Full mode only. It exports TBL_CONFIGURACOES_PAF_ECF in full to ConfiguracaoPAFECF.JSON.
        /// </summary>
        private void ExportarConfiguracoesPAFECF()
        {
            if (Configuracoes.TipoExportacao == 0)
            {
                Arquivo = GerarJSONEstruraTabela(" SELECT  * FROM DBO.TBL_CONFIGURACOES_PAF_ECF  ", "TBL_CONFIGURACOES_PAF_ECF");

                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;
                    GeraArquivo(CaminhoArquivos + "\\ConfiguracaoPAFECF.JSON", Arquivo);
                }
            }
        }
        /// <summary>
        /// Exports accounting history entries to ContabilHistorico_1.JSON. Update mode uses the
        /// DT_ATUALIZACAO cutoff.
        /// </summary>
        private void ExportarHistoricoContabil()
        {
            string sql = string.Empty;

            // Full - Preencher dados
            if (Configuracoes.TipoExportacao == 0)
            {
                sql = " SELECT * FROM  DBO.TBL_CONTABIL_HISTORICO ";
            }
            // Atualizacao - Preencher dados
            else
            {
                sql = " SELECT * FROM DBO.TBL_CONTABIL_HISTORICO WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }

            Arquivo = GerarJSONEstruraTabela(sql, "TBL_CONTABIL_HISTORICO");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                GeraArquivo(CaminhoArquivos + "\\ContabilHistorico_1.JSON", Arquivo);
            }
        }
        /// <summary>
        /// Writes one file per account, using the same two-step key loop as ExportarNatureza. Keys
        /// and the update filter come from TBL_CONTABIL_PLANO_CONTAS, but row content comes from
        /// SEL_STANDALONE_PLANOCONTAS.
        /// </summary>
        private void ExportarPlanodeContas()
        {
            string sql = string.Empty;

            if (Configuracoes.TipoExportacao == 0)
            {
                sql = " SELECT CD_CONTA FROM DBO.TBL_CONTABIL_PLANO_CONTAS ORDER BY CD_CONTA  ";
            }
            else
            {
                sql = " SELECT CD_CONTA FROM DBO.TBL_CONTABIL_PLANO_CONTAS WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102)  ORDER BY CD_CONTA  ";
            }

            SqlCommand cmd = new SqlCommand(sql, CnBanco);
            SqlDataReader dr = cmd.ExecuteReader();

            while (dr.Read())
            {
                // The query reads SEL_STANDALONE_PLANOCONTAS, but the name passed as the second
                // argument is TBL_CONTABIL_PLANO_CONTAS. The key is inserted unquoted.
                Arquivo = GerarJSONEstruraTabela(

                 "  SELECT *  FROM DBO.SEL_STANDALONE_PLANOCONTAS WHERE CD_CONTA = " + dr[0] + "  ", "TBL_CONTABIL_PLANO_CONTAS");

                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;
                    GeraArquivo(CaminhoArquivos + "\\PlanoContas_" + dr[0] + ".JSON", Arquivo);
                }
            }

            dr.Close();
        }
        /// <summary>
        /// Full mode only. It exports every current-account type to ContaCorrenteTipos.JSON.
        /// </summary>
        private void ExportarTiposContaCorrentes()
        {
            if (Configuracoes.TipoExportacao == 0)
            {
                Arquivo = GerarJSONEstruraTabela(" SELECT  * FROM DBO.TBL_FINANCEIRO_CONTA_CORRENTE_TIPOS ", "TBL_FINANCEIRO_CONTA_CORRENTE_TIPOS");

                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;
                    GeraArquivo(CaminhoArquivos + "\\ContaCorrenteTipos.JSON", Arquivo);
                }
            }
        }
        /// <summary>
        /// Writes one file per current account, using the same key loop as ExportarNatureza. Here
        /// the key is first converted to a string so that both the query and the file name use the
        /// same text.
        /// </summary>
        private void ExportarContaCorrente()
        {
            string sql = string.Empty;

            if (Configuracoes.TipoExportacao == 0)
            {
                sql = " SELECT CD_CONTA_CORRENTE FROM DBO.TBL_FINANCEIRO_CONTA_CORRENTE ORDER BY CD_CONTA_CORRENTE  ";
            }
            else
            {
                sql = " SELECT CD_CONTA_CORRENTE FROM DBO.TBL_FINANCEIRO_CONTA_CORRENTE WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102)  ORDER BY CD_CONTA_CORRENTE  ";
            }

            SqlCommand cmd = new SqlCommand(sql, CnBanco);
            SqlDataReader dr = cmd.ExecuteReader();

            while (dr.Read())
            {
                // The string form of the key is used in both the query and the file name. For
                // example, key 7 produces ContaCorrente_7.JSON.
                string ContaCorrente = dr[0].ToString();

                // This per-row query has no DBO. prefix, unlike the key query above. The key is
                // inserted unquoted.
                Arquivo = GerarJSONEstruraTabela(

                " SELECT * FROM TBL_FINANCEIRO_CONTA_CORRENTE WHERE CD_CONTA_CORRENTE = " + ContaCorrente + "  ", "TBL_FINANCEIRO_CONTA_CORRENTE");

                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;
                    GeraArquivo(CaminhoArquivos + "\\ContaCorrente_" + ContaCorrente + ".JSON", Arquivo);
                }
            }

            dr.Close();
        }
        /// <summary>
        /// Full mode only. It uses an explicit column list, so columns of
        /// TBL_CONFIGURACOES_SERVER_APP that are not listed are never exported.
        /// </summary>
        private void ExportarConfiguracoesServerAPP()
        {
            if (Configuracoes.TipoExportacao == 0)
            {
                Arquivo = GerarJSONEstruraTabela(" SELECT  NR_SEGUNDOS, CD_METODO_CAL_CUSTO_MEDIO, X_SERVER_ATIVO, NR_SEGUNDOS_CTA_CORRENTE, DS_VERSAO, DS_VERSAO_PACH, NR_SEGUNDOS_PDV_STANDALONE, X_ESTOQUE_IMPORTACAO_DADOS, X_CONTADOR_NULOS, X_MATERIAL_ESTOQUE_AUDITADO, DT_MATERIAL_ESTOQUE_AUDITADO, X_FINALIZOU_AUDITORIA, NR_LINHAS_PROCESSAMENTO_NULO, DT_ATUALIZACAO_SISTEMA, CD_ID FROM DBO.TBL_CONFIGURACOES_SERVER_APP ", "TBL_CONFIGURACOES_SERVER_APP");

                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;
                    GeraArquivo(CaminhoArquivos + "\\ConfiguracoesServerAPP.JSON", Arquivo);
                }
            }
        }
        /// <summary>
        /// Full mode only. It exports the personalization configuration table to
        /// ConfiguracoesPersonalizacao.JSON.
        /// </summary>
        private void ExportarConfiguracoesPersonalizacao()
        {
            if (Configuracoes.TipoExportacao == 0)
            {
                Arquivo = GerarJSONEstruraTabela(" SELECT  * FROM DBO.TBL_CONFIGURACOES_PERSONALIZACAO ", "TBL_CONFIGURACOES_PERSONALIZACAO");

                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;
                    GeraArquivo(CaminhoArquivos + "\\ConfiguracoesPersonalizacao.JSON", Arquivo);
                }
            }
        }
        /// <summary>
        /// Exports the tax table to ConfiguracoesImpostos.JSON. Update mode uses the DT_ATUALIZACAO
        /// cutoff.
        /// </summary>
        private void ExportarImpostos()
        {
            string sql = string.Empty;

            // Full - Preencher dados
            if (Configuracoes.TipoExportacao == 0)
            {
                sql = " SELECT * FROM  DBO.TBL_IMPOSTOS ";
            }
            // Atualizacao - Preencher dados
            else
            {
                sql = " SELECT * FROM DBO.TBL_IMPOSTOS WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }

            Arquivo = GerarJSONEstruraTabela(sql, "TBL_IMPOSTOS");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                GeraArquivo(CaminhoArquivos + "\\ConfiguracoesImpostos.JSON", Arquivo);
            }
        }
        /// <summary>
        /// Full mode only. The query, the export and the write all sit inside the full-mode branch,
        /// so in update mode this method writes nothing.
        /// </summary>
        private void ExportarConfiguracoesFinanceiro()
        {
            string sql = string.Empty;

            // Full - Preencher dados
            if (Configuracoes.TipoExportacao == 0)
            {
                sql = " SELECT * FROM  DBO.TBL_FINANCEIRO_CONFIGURACOES ";

                Arquivo = GerarJSONEstruraTabela(sql, "TBL_FINANCEIRO_CONFIGURACOES");

                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;
                    GeraArquivo(CaminhoArquivos + "\\ConfiguracoesFinanceiro.JSON", Arquivo);
                }
            }
        }
        /// <summary>
        /// Exports the quote configuration table with an explicit column list repeated in both
        /// modes. Only the listed columns are ever exported.
        /// </summary>
        private void ExportarConfiguracoesOrcamentos()
        {
            string sql = string.Empty;

            // Full - Preencher dados
            if (Configuracoes.TipoExportacao == 0)
            {
                sql = " SELECT CD_CONFIGURACAO, CD_EMPRESA, CD_FILIAL, CD_STATUS_PADRAO, CD_USUARIO, CD_USUARIOAT, DT_CADASTRO, DT_ATUALIZACAO, CD_SERIE_PADRAO_NF, CD_SERIE_PADRAO_NFS, CD_STATUS_SITUACAO, X_SUGERIR_OBS_NF_PRODUTO, NR_TELA_ORCAMENTO_ABRIR, X_EXIBIR_ITENS_PESQUISA, X_OBRIGAR_INFORMAR_SITUACAO, X_OBS_CARTEIRA_NF, X_OBS_FORMA_PAGAMENTO_NF, X_OBS_VENDEDOR_NF, DS_VALIDADE_PADRAO, X_GRAVAR_ITENS_PESQUISA, NR_RELATORIO_PADRAO, X_VALIDA_ESTOQUE, CD_CARTEIRA, CD_FORMA_PAGAMENTO, CD_FRETE, DS_IMPOSTOS_PADRAO, X_EMITIR_SOM_ALERTA_ORCAMENTO_PENDENTE, X_VALIDAR_SALDO_IMPORTACAO_PARCIAL, X_PERMITIR_GERAR_SOLICITACAO_TRANSFERENCIA_DIFERENCA_ESTOQUE, X_VALIDAR_CARTEIRA_FORMA_PAGAMENTO, X_FINALIZAR_AUTORIZAR, X_ATUALIZAR_VALORES_TABELA_PRECO_ALTERAR_FR_PAGTO, VL_SERVICOS_AVISTA, X_FINALIZAR_ORCAMENTO_GERAR_PEDIDO, X_VALIDAR_VENCIMENTO, NR_DIAS_PADRAO_VENCIMENTO, X_VALIDAR_PROMOCAO_GRAVAR_ITENS_PESQUISA, X_ATUALIZAR_VALORES_FATURAR_ORCAMENTO_VENCIDO, X_VALIDAR_VENDAS_APRAZO, X_VALIDAR_COMISSAO_TABELA_PRECO, X_VALIDAR_DESCONTO_VL_MINIMO_VENDA, X_HABILITAR_DESCONTO_JANELA_GRAVAR_ITENS, NR_REGISTROS_HISTORICO_ULTIMAS_VENDAS_ORCAMENTOS, X_EXIBIR_CONSULTA_ESTOQUE_LOTES, X_EXPORTAR_OBS_ITEM, X_GERAR_CODIGO_NOME_CLIENTE_OBS_NF, X_STATUS_SITUACAO_FATURAMENTO_LIMITE_CREDITO_DISPONIVEL, X_ZERAR_DESCONTO_ALTERAR_FORMA_PAGAMENTO, X_ATUALIZA_VALOR_ORCAMENTO_VENCIMENTO, X_FATURAMENTO_RAPIDO, X_ATUALIZA_REGRA_OBS_GERAR_NF, X_UTILIZAR_VL_CUSTO_DIGITADO, X_HABILITAR_COMISSAO, X_VALIDAR_ESTOQUE_GERAR_PEDIDO, VL_FRETE, X_OBRIGATORIO_INFORMAR_TIPO_ORCAMENTO, CD_TIPO_ORCAMENTO_PADRAO, X_VALIDAR_MELHOR_DIA_FORMA_PAGAMENTO, X_METODO_CALCULO_MARGEM, X_CANCELAR_NOTA_FISCAL_VINCULADA, X_OBRIGAR_INDICADOR_VENDA, X_EXIBIR_ADIANTAMENTO_CLIENTE, CD_FILIAL_ORIGEM_TRANSFERENCIA FROM  DBO.TBL_CONFIGURACOES_ORCAMENTOS ";
            }
            // Atualizacao - Preencher dados
            else
            {
                sql = " SELECT CD_CONFIGURACAO, CD_EMPRESA, CD_FILIAL, CD_STATUS_PADRAO, CD_USUARIO, CD_USUARIOAT, DT_CADASTRO, DT_ATUALIZACAO, CD_SERIE_PADRAO_NF, CD_SERIE_PADRAO_NFS, CD_STATUS_SITUACAO, X_SUGERIR_OBS_NF_PRODUTO, NR_TELA_ORCAMENTO_ABRIR, X_EXIBIR_ITENS_PESQUISA, X_OBRIGAR_INFORMAR_SITUACAO, X_OBS_CARTEIRA_NF, X_OBS_FORMA_PAGAMENTO_NF, X_OBS_VENDEDOR_NF, DS_VALIDADE_PADRAO, X_GRAVAR_ITENS_PESQUISA, NR_RELATORIO_PADRAO, X_VALIDA_ESTOQUE, CD_CARTEIRA, CD_FORMA_PAGAMENTO, CD_FRETE, DS_IMPOSTOS_PADRAO, X_EMITIR_SOM_ALERTA_ORCAMENTO_PENDENTE, X_VALIDAR_SALDO_IMPORTACAO_PARCIAL, X_PERMITIR_GERAR_SOLICITACAO_TRANSFERENCIA_DIFERENCA_ESTOQUE, X_VALIDAR_CARTEIRA_FORMA_PAGAMENTO, X_FINALIZAR_AUTORIZAR, X_ATUALIZAR_VALORES_TABELA_PRECO_ALTERAR_FR_PAGTO, VL_SERVICOS_AVISTA, X_FINALIZAR_ORCAMENTO_GERAR_PEDIDO, X_VALIDAR_VENCIMENTO, NR_DIAS_PADRAO_VENCIMENTO, X_VALIDAR_PROMOCAO_GRAVAR_ITENS_PESQUISA, X_ATUALIZAR_VALORES_FATURAR_ORCAMENTO_VENCIDO, X_VALIDAR_VENDAS_APRAZO, X_VALIDAR_COMISSAO_TABELA_PRECO, X_VALIDAR_DESCONTO_VL_MINIMO_VENDA, X_HABILITAR_DESCONTO_JANELA_GRAVAR_ITENS, NR_REGISTROS_HISTORICO_ULTIMAS_VENDAS_ORCAMENTOS, X_EXIBIR_CONSULTA_ESTOQUE_LOTES, X_EXPORTAR_OBS_ITEM, X_GERAR_CODIGO_NOME_CLIENTE_OBS_NF, X_STATUS_SITUACAO_FATURAMENTO_LIMITE_CREDITO_DISPONIVEL, X_ZERAR_DESCONTO_ALTERAR_FORMA_PAGAMENTO, X_ATUALIZA_VALOR_ORCAMENTO_VENCIMENTO, X_FATURAMENTO_RAPIDO, X_ATUALIZA_REGRA_OBS_GERAR_NF, X_UTILIZAR_VL_CUSTO_DIGITADO, X_HABILITAR_COMISSAO, X_VALIDAR_ESTOQUE_GERAR_PEDIDO, VL_FRETE, X_OBRIGATORIO_INFORMAR_TIPO_ORCAMENTO, CD_TIPO_ORCAMENTO_PADRAO, X_VALIDAR_MELHOR_DIA_FORMA_PAGAMENTO, X_METODO_CALCULO_MARGEM, X_CANCELAR_NOTA_FISCAL_VINCULADA, X_OBRIGAR_INDICADOR_VENDA, X_EXIBIR_ADIANTAMENTO_CLIENTE, CD_FILIAL_ORIGEM_TRANSFERENCIA FROM DBO.TBL_CONFIGURACOES_ORCAMENTOS WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }

            Arquivo = GerarJSONEstruraTabela(sql, "TBL_CONFIGURACOES_ORCAMENTOS");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                GeraArquivo(CaminhoArquivos + "\\ConfiguracoesOrcamento.JSON", Arquivo);
            }
        }
        /// <summary>
        /// Exports billing configuration to ConfiguracoesFaturamento.JSON. Update mode uses the
        /// DT_ATUALIZACAO cutoff.
        /// </summary>
        private void ExportarConfiguracoesFaturamento()
        {
            string sql = string.Empty;

            // Full - Preencher dados
            if (Configuracoes.TipoExportacao == 0)
            {
                sql = " SELECT * FROM  DBO.TBL_NOTAS_FATURAMENTO_CONFIGURACOES ";
            }
            // Atualizacao - Preencher dados
            else
            {
                sql = " SELECT * FROM DBO.TBL_NOTAS_FATURAMENTO_CONFIGURACOES WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }

            Arquivo = GerarJSONEstruraTabela(sql, "TBL_NOTAS_FATURAMENTO_CONFIGURACOES");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                GeraArquivo(CaminhoArquivos + "\\ConfiguracoesFaturamento.JSON", Arquivo);
            }
        }
        /// <summary>
        /// Exports the material-nature-per-company table to NaturezaPorEmpresa.JSON. Update mode
        /// uses the DT_ATUALIZACAO cutoff.
        /// </summary>
        private void ExportarNaturezaPorEmpresa()
        {
            string sql = string.Empty;

            // Full - Preencher dados
            if (Configuracoes.TipoExportacao == 0)
            {
                sql = " SELECT * FROM  DBO.TBL_MATERIAIS_CME_EMPRESA ";
            }
            // Atualizacao - Preencher dados
            else
            {
                sql = " SELECT * FROM DBO.TBL_MATERIAIS_CME_EMPRESA WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }

            Arquivo = GerarJSONEstruraTabela(sql, "TBL_MATERIAIS_CME_EMPRESA");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                GeraArquivo(CaminhoArquivos + "\\NaturezaPorEmpresa.JSON", Arquivo);
            }
        }
        /// <summary>
        /// Exports the standalone deleted-records table. It differs from the other exporters in two
        /// ways: its update filter uses DT_EXCLUSAO, and its file name carries a timestamp instead
        /// of a fixed name.
        /// </summary>
        private void ExportarRegistrosExcluidos()
        {
            string sql = string.Empty;

            if (Configuracoes.TipoExportacao == 0)
            {
                sql = " SELECT * FROM DBO.TBL_PDV_STANDALONE_REGISTROS_EXCLUIDOS ";
            }
            // Atualizacao - Preencher dados
            else
            {
                // Filters on DT_EXCLUSAO rather than DT_ATUALIZACAO. The cutoff is still truncated
                // to the minute, as in the other update queries.
                sql = " SELECT * FROM DBO.TBL_PDV_STANDALONE_REGISTROS_EXCLUIDOS WHERE DT_EXCLUSAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }

            Arquivo = GerarJSONEstruraTabela(sql, "TBL_PDV_STANDALONE_REGISTROS_EXCLUIDOS");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                DateTime data = DateTime.Now;
                // Uses the same unpadded year_month_day_hour_minute_second format as the update
                // zip name. It reads DateTime.Now separately, so its stamp can differ from the
                // zip's by a few seconds.
                string nomeArquivo = data.Year.ToString() + "_" + data.Month.ToString() + "_" + data.Day.ToString() + "_" + data.Hour.ToString() + "_" + data.Minute.ToString() + "_" + data.Second.ToString();
                GeraArquivo(CaminhoArquivos + "\\RegistrosExcluidos_" + nomeArquivo + ".JSON", Arquivo);
            }
        }
    }
}
