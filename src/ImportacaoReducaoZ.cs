/*
 * Imports reduction records into TBL_PDV_REDUCAO_Z and then ties them to sales and tax-rate lines.
 * After the inherited file import, each row of TabelaDeImportacao matching the file's NR_SERIE and
 * DT_MOVIMENTO stamps its CD_LANCAMENTO on the matching TBL_PDV rows. Then the ICMS and ISSQN
 * child imports run, receiving the same file fields and Cd_Lancamento_ReducaoZ. Consultar is
 * overridden so this lookup uses DadosDoArquivo[1] and [2] as series and movement date.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using lantaFen.Resources.Class.Abstract;

namespace lantaFen
{
    public class ImportacaoReducaoZ : ImportacaoVendasPDV
    {
        public override Dictionary<string, string> Importacao
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "TBL_PDV_REDUCAO_Z", "ReducaoZ_" }
                };
            }
        }

        protected override IEnumerable<string> ChavesDeConsulta
        {
            get
            {
                return new List<string> {
                    "NR_SERIE",
                    "DT_MOVIMENTO"
                };
            }
        }

        protected override void Atualizar(string tabela, Dictionary<string, object> dados)
        {
            // não implementado
        }

        protected override void ProcessarImportacaoDoArquivo(string TabelaDeTrabalho, string fileLog, string arquivo)
        {
            // The three steps below run only after the base import returns, one after another; an
            // exception in any of them stops the rest.
            base.ProcessarImportacaoDoArquivo(TabelaDeTrabalho, fileLog, arquivo);

            Atualiza_Reducao_Z_Cupons();

            ImportarICMSReducaoZ();

            ImportarISSQNReducaoZ();
        }


        private void ImportarICMSReducaoZ()
        {
            // The child takes the parent's whole field array; its file filter reads fields 1 to 3,
            // so the array needs at least four entries.
            var icms = new ImportacaoReducaoZICMS
            {
                Cd_Lancamento_ReducaoZ = Cd_Lancamento_ReducaoZ,
                DadosDoArquivoDaReducao = DadosDoArquivo
            };
            icms.ImportarESalvar();
        }

        private void ImportarISSQNReducaoZ()
        {
            var issqn = new ImportacaoReducaoZISSQN
            {
                Cd_Lancamento_ReducaoZ = Cd_Lancamento_ReducaoZ,
                DadosDoArquivoDaReducao = DadosDoArquivo
            };
            issqn.ImportarESalvar();
        }

        private void Atualiza_Reducao_Z_Cupons()
        {
            try
            {
                // The update trigger is off during this bulk update; finally switches it back on,
                // also after an error.
                HabilitarOuDesabilitarTriggerRegAtualizarPDV(false);
                Int64 nr_DocumentoInicial = 0;
                Int64 nr_DocumentoFinal = 0;

                string query = string.Empty;

                using (var rdr = Consultar(TabelaDeImportacao))
                {
                    if (rdr.HasRows)
                    {
                        while (rdr.Read())
                        {
                            nr_DocumentoInicial = Convert.ToInt64(rdr["NR_DOCUMENTO_INICIAL"]);
                            nr_DocumentoFinal = Convert.ToInt64(rdr["NR_DOCUMENTO_FINAL"]);

                            // Range branch applies when both numbers are positive and final is
                            // above initial. Example: initial 100, final 150 and movement day D
                            // update this printer's cupons 100 to 150 launched between D-1 and
                            // D+1. Equal numbers such as 100 and 100 fall to the date-only branch.
                            if (nr_DocumentoInicial > 0 && nr_DocumentoFinal > 0)
                            {
                                if (nr_DocumentoFinal > nr_DocumentoInicial)
                                {
                                    query = @"UPDATE DBO.TBL_PDV SET CD_REDUCAO_Z = @CD_REDUCAO_Z WHERE CD_IMPRESSORA = @CD_IMPRESSORA AND DT_LANCAMENTO BETWEEN CONVERT(DATETIME, '" +
                                        Convert.ToDateTime(rdr["DT_MOVIMENTO"]).AddDays(-1).ToString("yyyy-MM-dd") + @"', 102) AND CONVERT(DATETIME, '" + Convert.ToDateTime(rdr["DT_MOVIMENTO"]).AddDays(1).ToString("yyyy-MM-dd") +
                                        @"', 102) AND NR_CUPOM_FISCAL BETWEEN " + nr_DocumentoInicial + @" AND " + nr_DocumentoFinal;
                                }
                                else
                                {
                                    // Used when final is not above initial; it matches only rows
                                    // whose DT_LANCAMENTO equals the movement date at 00:00, since
                                    // the literal has no time part.
                                    query = @"UPDATE DBO.TBL_PDV SET CD_REDUCAO_Z = @CD_REDUCAO_Z WHERE CD_IMPRESSORA = @CD_IMPRESSORA" +
                                        @" AND DT_LANCAMENTO = CONVERT(DATETIME, '" + Convert.ToDateTime(rdr["DT_MOVIMENTO"]).ToString("yyyy-MM-dd") + @"', 102)";
                                }
                            }
                            else
                            {
                                // Same date-only match, used when either number is zero or
                                // negative.
                                query = @"UPDATE DBO.TBL_PDV SET CD_REDUCAO_Z = @CD_REDUCAO_Z WHERE CD_IMPRESSORA = @CD_IMPRESSORA" +
                                         @" AND DT_LANCAMENTO = CONVERT(DATETIME, '" + Convert.ToDateTime(rdr["DT_MOVIMENTO"]).ToString("yyyy-MM-dd") + @"', 102)";
                            }

                            SqlCommand cmdAtualizacao = CnBanco.CreateCommand();
                            cmdAtualizacao.CommandText = query;
                            // Each TBL_PDV row found gets this reduction row's CD_LANCAMENTO as
                            // CD_REDUCAO_Z; printer and value go in as parameters, while dates and
                            // numbers are inlined.
                            cmdAtualizacao.Parameters.AddWithValue("@CD_REDUCAO_Z", rdr["CD_LANCAMENTO"]);
                            cmdAtualizacao.Parameters.AddWithValue("@CD_IMPRESSORA", rdr["CD_IMPRESSORA"]);
                            cmdAtualizacao.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                // Runs on success and failure alike: it re-enables the trigger and then closes
                // CnBanco, so later callers find the connection closed.
                HabilitarOuDesabilitarTriggerRegAtualizarPDV(true);
                CnBanco.Close();
            }
        }

        private void HabilitarOuDesabilitarTriggerRegAtualizarPDV(bool habilitar)
        {
            var cmd = CnBanco.CreateCommand();
            try
            {
                // habilitar true gives ENABLE, false gives DISABLE.
                cmd.CommandText = string.Format("ALTER TABLE DBO.TBL_PDV {0} TRIGGER TRG_TBL_PDV_REGATUALIZAR", habilitar ? "ENABLE" : "DISABLE");
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        protected override SqlDataReader Consultar(string tabela)
        {
            SqlDataReader rdr = null;
            string consulta = string.Empty;
            try
            {
                consulta = "NR_SERIE = @NR_SERIE AND DT_MOVIMENTO = @DT_MOVIMENTO";


                SqlCommand cmd = CnBanco.CreateCommand();
                cmd.CommandText = string.Format(@"SELECT * FROM dbo.{0} WHERE {1}", tabela, consulta);
                // A null field is sent as an empty string rather than as DBNull.
                cmd.Parameters.AddWithValue("@NR_SERIE", DadosDoArquivo[1] ?? string.Empty);
                cmd.Parameters.AddWithValue("@DT_MOVIMENTO", DadosDoArquivo[2] ?? string.Empty);
                // The open reader is handed to the caller, which must dispose it;
                // Atualiza_Reducao_Z_Cupons does so with using.
                rdr = cmd.ExecuteReader();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }

            return rdr;
        }
    }
}
