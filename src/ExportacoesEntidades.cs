/*
 * Exports entity-related tables from SQL Server as JSON files into an Entidades folder under the
 * export path, then compresses that folder into a zip. ExportarDados clears the folder, runs the
 * five per-table exporters in order, then picks the zip name: a fixed Entidades.zip when
 * TipoExportacao is 0, or a timestamped name only when some exporter wrote a file. The private
 * methods share the inherited Arquivo member, which holds the JSON returned by
 * GerarJSONEstruraTabela, and set ArquivoIntegrar whenever they write a file. TipoExportacao 0
 * selects all rows; any other value selects only rows whose DT_ATUALIZACAO is at or after
 * DataExportacao.
 */
using calviFen.StandAlone.Resources.Class.Abstract;
using calviFenZip;
using System;
using System.Data.SqlClient;
using System.IO;

namespace lantaFen
{
    public class ExportacoesEntidades : ExportacaoDeDados
    {
        /// <summary>
        /// Folder that receives every JSON file; set at the start of each ExportarDados call and
        /// read by all the private exporters.
        /// </summary>
        string CaminhoArquivos;
        /// <summary>
        /// Stays null on a first incremental run that writes no file, which sends the final check
        /// into its else branch.
        /// </summary>
        string NomeZip;
        /// <summary>
        /// Set true by any exporter that writes a file and never set back to false in this class,
        /// so on one instance it stays true for later calls.
        /// </summary>
        private bool ArquivoIntegrar = false;

        public override void ExportarDados()
        {
            //Caminho de Gerenciamento de Arquivos serem salvos

            CaminhoArquivos = Path.Combine(Configuracoes.CaminhoExportacao, "Entidades");

            //Executar se estiver marcado a exportação para os desktops
            if (Configuracoes.ArquivoEntidades == 1)
            {
                // Runs before the exporters, so whatever LimparDiretorio removes cannot end up in
                // the zip built below.
                DiversosExtrair.LimparDiretorio(CaminhoArquivos);

                // Each method overwrites Arquivo before using it, and each writes under its own
                // file names, so no method overwrites another's output.
                ExportarCidades();
                ExportarEstados();
                ExportarPais();
                ExportarClassificacao();
                ExportarEntidades();
                // A full export always builds Entidades.zip, even when no file was written; an
                // incremental export builds a zip only when ArquivoIntegrar is true.
                if (Configuracoes.TipoExportacao == 0)
                {
                    NomeZip = Path.Combine(Configuracoes.CaminhoExportacao, "Entidades.zip");
                    calviFenZip.Compress.CompressDirectory(NomeZip, "", CaminhoArquivos);
                }
                else
                {
                    if (ArquivoIntegrar)
                    {
                        DateTime data = DateTime.Now;
                        // Parts are joined with underscores and not zero-padded, so a single-digit
                        // month, day, hour, minute or second takes one character, and two runs in
                        // the same second produce the same name.
                        NomeZip = data.Year.ToString() + "_" + data.Month.ToString() + "_" + data.Day.ToString() + "_" + data.Hour.ToString() + "_" + data.Minute.ToString() + "_" + data.Second.ToString();
                        // The zip is written beside the Entidades folder, named Entidades_
                        // followed by the timestamp.
                        NomeZip = Configuracoes.CaminhoExportacao + @"\Entidades_" + NomeZip + ".zip";

                        calviFenZip.Compress.CompressDirectory(NomeZip, "", CaminhoArquivos);
                    }
                }

                // When NomeZip is set and ArquivoOK rejects it, the file is moved to
                // ArquivosInvalidos under the export path and the folder is compressed again under
                // the same name.
                if (!Validacoes.ArquivoOK(NomeZip))
                {
                    if (NomeZip != null)
                    {
                        DiversosExtrair.MoverArquivoUnico(NomeZip, Configuracoes.CaminhoExportacao + "\\ArquivosInvalidos\\");
                        calviFenZip.Compress.CompressDirectory(NomeZip, "", CaminhoArquivos);
                    }
                    else
                    {
                        // Reached only when NomeZip is null, an incremental run with no file
                        // written; Directory.Delete without the recursive flag throws IOException
                        // if the folder still holds anything.
                        Directory.Delete(CaminhoArquivos);
                        // CaminhoArquivos plus .zip is Entidades.zip beside the folder, and it is
                        // deleted only when ArquivoOK rejects it.
                        if (!Validacoes.ArquivoOK(CaminhoArquivos + ".zip"))
                        {
                            calviFenZip.DiversosExtrair.DeletarArquivo(CaminhoArquivos + ".zip");
                        }
                    }

                }
            }
        }



        /// <summary>
        /// Exportar o cadastro de entidades
        /// </summary>
        private void ExportarEntidades()
        {
            // Reads the code and CPF/CNPJ of each active entity, then runs a second query per
            // entity for its full row and writes one JSON file per entity.
            string Sql = string.Empty;
            //Verificar o tipo de exportação
            if (Configuracoes.TipoExportacao == 0)
            {
                Sql = @" SELECT CD_ENTIDADE, NR_CPFCNPJ FROM DBO.TBL_ENTIDADES WHERE X_ATIVO = 1 ORDER BY CD_ENTIDADE  ";    //Todos
            }
            else
            {
                //Somente os que foram alterados depois da quantidade de Dias
                Sql = @" SELECT CD_ENTIDADE, NR_CPFCNPJ FROM DBO.TBL_ENTIDADES WHERE X_ATIVO = 1 AND DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + @"', 102)  ORDER BY CD_ENTIDADE  ";
            }

            // DataExportacao is formatted to the minute, so seconds are dropped and rows updated
            // earlier in that same minute are included as well.
            SqlCommand myCommand = new SqlCommand(Sql, CnBanco);

            SqlDataReader dr = myCommand.ExecuteReader();
            while (dr.Read())
            {
                //PEGANDO  DADOS 
                Arquivo = base.GerarJSONEstruraTabela(
                    @"  SELECT CD_ENTIDADE, CD_CIDADE, CD_FILIAL, CD_REGIAO, CD_ORIGEM, CD_IMPORTACAO, CD_VENDEDOR, CD_TRANSPORTADOR, CD_ATIVIDADE_FEDERAL, CD_CARTEIRA, CD_FORMA_PAGAMENTO, CD_TABELA_PRECO, CD_FRETE, CD_USUARIO, CD_USUARIOAT, DS_ENTIDADE,  DS_FANTASIA, DS_ENDERECO, DS_BAIRRO, DS_LETRA, NR_CEP, NR_CAIXAPOSTAL, NR_NUMERO, DS_COMPLEMENTO, DS_EMAIL, DS_SEXO, DT_ANIVERSARIO, DT_CADASTRO, DT_ATUALIZACAO, NR_DDD, NR_TELEFONE,  NR_CELULAR, NR_CPFCNPJ, NR_IE, NR_IE_SUBSTITUTO, NR_IE_SUFRAMA, NR_RG, NR_INSCMUNICIPAL, NR_PIS, PR_COMISSAO, PR_COMISSAO_SERV, X_LEMBRAOBS, X_EXIGE_OC, X_CLIENTE, X_FORNECEDOR, X_TRANSPORTADOR, X_VENDEDOR, X_FUNCIONARIO, X_ATIVO, X_PRODUTOR_RURAL, 
				NR_MELHOR_DIA,  X_FATURAMENTO_BLOQUEADO, CD_TIPO, CD_CLASSIFICACAO, CD_GRUPO, CD_VENDEDOR_SUPERVISOR, PR_COMISSAO_SUPERVISOR, CD_MOEDA, X_ENVIAR_BOLETO_PDF, X_ENVIAR_DANFE_PDF, X_EXIGE_ORDEM_COMPRA, X_ISENTO_PIS_COFINS, X_ISENTO_ICMS, X_DESCONTA_RETENCAO_TOTAL_NF, NR_IE_PRODUTOR_RURAL, DT_ULTIMA_COMPRA, VL_ULTIMA_COMPRA, DT_ULTIMA_VENDA, VL_ULTIMA_VENDA, DS_ORGAO_EXPEDIDOR_RG, DS_UF_RG, NR_DDD_FAX, NR_DDD_CELULAR, CD_TRIBUTACAO, PR_MULTA_BOLETO, PR_JUROS_BOLETO, PR_DESC_BOLETO, VL_ACREC_BOLETO, X_ALTEROU_DADO_BANCO,  NR_DIAS_PROTESTO, X_PRECO_VENDA_CUSTO_MEDIO, X_FATURAMENTO_AGRUPADO, X_RETEM_ISS, NR_DIAS_DESCONTO_BOLETO, X_EXIBIR_HISTORICO_MOVIMENTACAO, X_FORNECEDOR_DESPESA, CD_CONTA_CONTABIL_FORNECEDOR_DESPESA, NR_SEQUENCIAL, CD_CLASSIFICACAO_FORNECEDOR, PR_DESCONTO_FINANCEIRO, X_RETEM_INSS, X_RETEM_IRRF, X_ENTIDADE_PUBLICA, NR_DIAS_LIBERAR_VENDAS, X_RETEM_PIS, X_RETEM_COFINS, X_RETEM_CSLL, PR_COTA_CAPITAL_FUNRURAL, X_VENDEDOR_PRINCIPAL_WEB, X_CONTRIBUINTE_REGIME_ESPECIAL, VL_PIS, VL_INSS, NR_INSS, PR_MAXIMO_DESCONTO_AVISTA, PR_MAXIMO_DESCONTO_APRAZO, X_PERMITE_GERAR_REMESSA, X_UTILIZA_GRADE_TRIBUTARIA, CD_VENDEDOR_INDICADOR, PR_COMISSAO_VENDEDOR_INDICADOR, NR_PERIODICIDADE_VENDA, DS_EMAIL_BOLETO, DS_EMAIL_PEDIDO, NR_REGISTRO_INTERNACIONAL, CD_CONVENIO, DT_LIMITE_CREDITO_CONVENIO, VL_LIMITE_CREDITO_CONVENIO, CD_EMPRESA_CONVENIO, CD_CENTRO_CUSTO, PR_COMISSAO_VENDEDOR, NR_MELHOR_DIA_DA_VIRADA, CD_TIPO_ORCAMENTO, CD_ALMOXARIFADO,  AL_FUNRURAL, CD_OPERADORA, CD_TRANSPORTADOR_REDESPACHO, NR_INDICADOR_INSC_ESTADUAL  FROM DBO.TBL_ENTIDADES WHERE CD_ENTIDADE = " + dr[0] + @"  ", "TBL_ENTIDADES");

                // When GerarJSONEstruraTabela returns null for an entity, no file is written and
                // ArquivoIntegrar is left as it was.
                if (Arquivo != null)
                {
                    // A NULL NR_CPFCNPJ gives an empty text.
                    string CPFCNPJ = dr[1].ToString();

                    // Separators are removed so the number can go into the file name; for
                    // CD_ENTIDADE 15 with 123.456.789-00 the file is Entidade_15_12345678900.JSON.
                    CPFCNPJ = CPFCNPJ.Replace("/", "");
                    CPFCNPJ = CPFCNPJ.Replace("-", "");
                    CPFCNPJ = CPFCNPJ.Replace(".", "");
                    
                    ArquivoIntegrar = true;
                    //GERANDO TBL_ENTIDADES
                    base.GeraArquivo(CaminhoArquivos + "\\Entidade_" + dr[0] + "_" + CPFCNPJ + ".JSON", Arquivo);
                }
            }

            dr.Close();
        }

        /// <summary>
        /// Exportar Cidades
        /// </summary>
        private void ExportarCidades()
        {
            string Sql = string.Empty;

            //Pegar os estados para geração de arquivos especificos
            SqlCommand myCommand = new SqlCommand(@" SELECT CD_ESTADO, DS_UF FROM DBO.TBL_ENDERECO_ESTADOS ORDER BY CD_ESTADO  ", base.CnBanco);
            //Pegar dados
            SqlDataReader dr = myCommand.ExecuteReader();
            // One query per state: each row of TBL_ENDERECO_ESTADOS yields its own city file,
            // named from DS_UF, so SP gives Municipios_SP.JSON.
            while (dr.Read())
            {
                string Codigo = dr[0].ToString();
                string Uf = dr[1].ToString();
                if (Configuracoes.TipoExportacao == 0)
                {
                    //Todos
                    Sql = "  SELECT * FROM  DBO.TBL_ENDERECO_CIDADES WHERE CD_ESTADO = " + Codigo + "  ";
                }
                else
                {
                    //Pegando somente os dados novos ou alterados
                    Sql = "  SELECT* FROM  DBO.TBL_ENDERECO_CIDADES WHERE CD_ESTADO = " + Codigo + " AND  DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
                }

                //PEGANDO  DADOS 
                Arquivo = base.GerarJSONEstruraTabela(Sql, "TBL_ENDERECO_CIDADES");

                // A state whose query yields a null Arquivo gets no file, so the folder can hold
                // fewer city files than there are states.
                if (Arquivo != null)
                {
                    ArquivoIntegrar = true;
                    //GERANDO 
                    base.GeraArquivo(CaminhoArquivos + "\\Municipios_" + Uf + ".JSON", Arquivo);
                }
            }

            dr.Close();
        }

        /// <summary>
        /// Exportar Estados
        /// </summary>
        private void ExportarEstados()
        {
            string Sql = string.Empty;
            // Unlike the per-state city files, all matching state rows go into a single
            // Estados.JSON.
            if (Configuracoes.TipoExportacao == 0)
            {
                //Todos
                Sql = @" SELECT * FROM DBO.TBL_ENDERECO_ESTADOS ";
            }
            else
            {
                //Pegando somente os dados novos ou alterados
                Sql = "  SELECT* FROM  DBO.TBL_ENDERECO_ESTADOS  WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }

            //PEGANDO  DADOS 
            Arquivo = base.GerarJSONEstruraTabela(Sql, "TBL_ENDERECO_ESTADOS");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                //GERANDO TBL_ENDERECO_ESTADOS
                base.GeraArquivo(CaminhoArquivos + "\\Estados.JSON", Arquivo);
            }
        }

        /// <summary>
        /// Exportar Pais
        /// </summary>
        private void ExportarPais()
        {
            string Sql = string.Empty;
            // All matching country rows go into a single Pais.JSON.
            if (Configuracoes.TipoExportacao == 0)
            {
                //Todos
                Sql = @" SELECT * FROM DBO.TBL_ENDERECO_PAIS ";
            }
            else
            {
                //Pegando somente os dados novos ou alterados
                Sql = "  SELECT* FROM  DBO.TBL_ENDERECO_PAIS  WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }

            //PEGANDO  DADOS 
            Arquivo = base.GerarJSONEstruraTabela(Sql, "TBL_ENDERECO_PAIS");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                //GERANDO  TBL_ENDERECO_PAIS
                base.GeraArquivo(CaminhoArquivos + "\\Pais.JSON", Arquivo);
            }
        }

        /// <summary>
        /// Exportar Classificação das Entidades
        /// </summary>
        private void ExportarClassificacao()
        {
            string Sql = string.Empty;
            // All matching classification rows go into a single EntidadeClassificacao.JSON.
            if (Configuracoes.TipoExportacao == 0)
            {
                //Todos
                Sql = @"  SELECT  *  FROM DBO.TBL_ENTIDADES_CLASSIFICACAO ";
            }
            else
            {
                //Pegando somente os dados novos ou alterados
                Sql = "  SELECT* FROM  DBO.TBL_ENTIDADES_CLASSIFICACAO  WHERE DT_ATUALIZACAO >= CONVERT(DATETIME, '" + Configuracoes.DataExportacao.ToString("yyyy-MM-dd HH:mm") + "', 102) ";
            }

            //PEGANDO  DADOS 
            Arquivo = base.GerarJSONEstruraTabela(Sql, "TBL_ENTIDADES_CLASSIFICACAO");

            if (Arquivo != null)
            {
                ArquivoIntegrar = true;
                //GERANDO TBL_ENTIDADES_CLASSIFICACAO
                base.GeraArquivo(CaminhoArquivos + "\\EntidadeClassificacao.JSON", Arquivo);
            }
        }
    }
}
