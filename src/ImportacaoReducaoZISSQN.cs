/*
 * Imports the ISSQN rate lines of a reduction into TBL_PDV_REDUCAO_Z_ALIQUOTAS_ISSQN.
 * ImportacaoReducaoZ creates it with Cd_Lancamento_ReducaoZ and DadosDoArquivoDaReducao set, then
 * calls ImportarESalvar. Its two overrides match the ICMS class line for line, differing only in
 * target table and file prefix, so a change to one needs the same change in the other to keep them
 * alike.
 */
using System;
using System.Linq;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
using lantaFen.Resources.Class.Abstract;

namespace lantaFen
{
    public class ImportacaoReducaoZISSQN : ImportacaoVendasPDV
    {
        /// <summary>
        /// Set by the parent before import; it must hold at least four entries, since fields 1 to 3
        /// are read for the file filter.
        /// </summary>
        public string[] DadosDoArquivoDaReducao { get; set; }


        public override Dictionary<string, string> Importacao
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "TBL_PDV_REDUCAO_Z_ALIQUOTAS_ISSQN", "ISSQNReducaoZ_"}
                };
            }
        }
        protected override IEnumerable<string> ChavesDeConsulta
        {
            get
            {
                return new List<string>
                {
                    "CD_LANCAMENTO"
                };
            }
        }

        protected override void Atualizar(string tabela, Dictionary<string, object> dados)
        {
            // não implementado
        }

        /// <summary>
        /// As in the ICMS import, CD_LANCAMENTO from the file is replaced by the key of the parent
        /// reduction.
        /// </summary>
        protected override SqlCommand InserirNovoRegistro(string tabela, Dictionary<string, object> dados)
        {
            var cmd = new SqlCommand();
            StringBuilder colunas = new StringBuilder();
            StringBuilder bindTags = new StringBuilder();

            try
            {
                // The command is bound to CnBanco here and keeps that binding after the connection
                // is closed in finally.
                cmd = CnBanco.CreateCommand();

                foreach (KeyValuePair<string, object> item in dados)
                {
                    try
                    {
                        // VERIFICA SE O VALOR É NULO
                        if (item.Value != null)
                        {
                            if ("CD_LANCAMENTO".Equals(item.Key))
                            {
                                // The list is well-formed only when CD_LANCAMENTO is the first
                                // non-null entry in dados, since it is the only column added
                                // without a leading ',\n'.
                                if (string.IsNullOrWhiteSpace(colunas.ToString()))
                                {
                                    colunas.Append(item.Key);
                                    bindTags.Append(string.Format(@"@{0}", item.Key));
                                }
                                else
                                {
                                    colunas.Append(string.Format(",\n{0}", item.Key));
                                    bindTags.Append(string.Format(",\n@{0}", item.Key));
                                }

                                cmd.Parameters.Add(new SqlParameter
                                {
                                    ParameterName = string.Format("@{0}", item.Key),
                                    Value = Cd_Lancamento_ReducaoZ
                                });

                            }
                            else if (Chaves.Where(c => c.Coluna.Contains(item.Key) && c.Identity == true).ToList().Count == 0)
                            {
                                // Reached for non-null columns that Chaves does not mark as
                                // identity.
                                colunas.Append(string.Format(",\n{0}", item.Key));
                                bindTags.Append(string.Format(",\n@{0}", item.Key));
                                // SE CAMPO FOR IDENTIDADE NÃO SALVA NO BANCO POIS NESSE CASO É GERADO
                                // AUTOMATICAMENTE PELO SQL SERVER

                                if ("CD_MATERIAL".Equals(item.Key))
                                {
                                    // Cd_Material ends up holding the last CD_MATERIAL value in
                                    // dados, converted with Convert.ToInt32.
                                    Cd_Material = Convert.ToInt32(item.Value);
                                }

                                // For Bit columns only the string "1" maps to true; anything else,
                                // such as "0" or "true", maps to false.
                                if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Bit)
                                {
                                    cmd.Parameters.Add(new SqlParameter
                                    {
                                        ParameterName = string.Format("@{0}", item.Key),
                                        SqlDbType = TiposDeDadosDaTabela[item.Key],
                                        Value = ("1".Equals(item.Value) ? true : false)
                                    });
                                }
                                else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Decimal || TiposDeDadosDaTabela[item.Key] == SqlDbType.Real)
                                {
                                    // Decimal and Real get no explicit SqlDbType, leaving
                                    // SqlParameter to infer it from the value; a string value, for
                                    // example, would be sent as text.
                                    cmd.Parameters.Add(new SqlParameter
                                    {
                                        ParameterName = string.Format("@{0}", item.Key),
                                        Value = item.Value
                                    });
                                }
                                else
                                {
                                    // All other types take their SqlDbType from
                                    // TiposDeDadosDaTabela for this column.
                                    cmd.Parameters.Add(new SqlParameter
                                    {
                                        ParameterName = string.Format("@{0}", item.Key),
                                        SqlDbType = TiposDeDadosDaTabela[item.Key],
                                        Value = item.Value
                                    });
                                }

                            }

                        }
                    }
                    catch (Exception e)
                    {
                        // Wraps the failure with the column name, as in 'Erro no Campo:
                        // CD_MATERIAL - <message>', and the outer catch then rethrows that message
                        // again.
                        throw new Exception(string.Format("Erro no Campo: {0} - {1}", item.Key, e.Message));
                    }
                }

                // Columns and @-tags line up one to one, because both builders are appended in the
                // same branch for each kept entry.
                cmd.CommandText = string.Format("INSERT INTO {0} ({1}) \n\tVALUES ({2})", tabela, colunas.ToString(), bindTags.ToString());
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                // Closes the connection on every path, also when the command is returned
                // successfully; callers must reopen it to execute.
                CnBanco.Close();
            }

            return cmd;
        }

        /// <summary>
        /// Narrows the files to those of this reduction, as the ICMS import does.
        /// </summary>
        protected override List<string> ObterListaDeArquivos(string arquivo)
        {
            // Prefix ISSQNReducaoZ_ with reduction fields A, B and C gives ISSQNReducaoZ_A_B_C_;
            // ISSQNReducaoZ without the underscore is first extended to ISSQNReducaoZ_.
            string filtro = string.Format(@"{0}{1}_{2}_{3}_",
                arquivo.EndsWith("_") ? arquivo : (arquivo + "_"),
                DadosDoArquivoDaReducao[1],
                DadosDoArquivoDaReducao[2],
                DadosDoArquivoDaReducao[3]);
            return base.ObterListaDeArquivos(filtro);
        }
    }
}
