/*
 * Imports the items of one fiscal receipt into TBL_PDV_ITENS. An instance is built with the parent
 * receipt's context, so every inserted row takes its CD_PDV from that context rather than from the
 * file. Items are only ever inserted: Atualizar does nothing for an existing item.
 * InserirNovoRegistro turns one record's column dictionary into a parameterised INSERT.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using lantaFen.Resources.Class.Abstract;

namespace lantaFen
{
    public class ImportacaoItensCupomFiscal : ImportacaoVendasPDV
    {
        /// <summary>
        /// Parameterless constructor, which leaves the receipt context at the base class defaults.
        /// </summary>
        public ImportacaoItensCupomFiscal()
        { }

        public ImportacaoItensCupomFiscal(int cd_PDV, string nr_Cupom, string nr_Serie, string dt_Cupom, int cd_Empresa, int cd_Filial, int cd_Lancamento_FinanceiroCR)
            : base(cd_PDV, nr_Cupom, nr_Serie, dt_Cupom, cd_Empresa, cd_Filial, cd_Lancamento_FinanceiroCR)
        { }

        public override Dictionary<string, string> Importacao => new Dictionary<string, string>
        {
            { "TBL_PDV_ITENS", "ItensCupomFiscal_"}
        };
        protected override IEnumerable<string> ChavesDeConsulta => new List<string>
        {
            "CD_PDV",
            "CD_ITEM",
            "CD_ID"
        };


        protected override void Atualizar(string tabela, Dictionary<string, object> dados)
        {
            // Items that already exist are left untouched.
            return;
        }

        /// <summary>
        /// Builds but does not execute the INSERT. For example, dados with CD_PDV, CD_ITEM "3" and
        /// CD_MATERIAL "17" (neither an identity key) gives column list
        /// "CD_PDV,\nCD_ITEM,\nCD_MATERIAL" with matching @ parameters, and sets Cd_Material to 17.
        /// </summary>
        protected override SqlCommand InserirNovoRegistro(string tabela, Dictionary<string, object> dados)
        {
            var comando = new SqlCommand();
            var CamposParaInsercao = new System.Text.StringBuilder();
            var valorParaInserir = new System.Text.StringBuilder();
            try
            {
                comando = CnBanco.CreateCommand();

                foreach (KeyValuePair<string, object> item in dados)
                {
                    try
                    {

                        // Columns with a null value are left out of the INSERT entirely.
                        if (item.Value != null)
                        {
                            if ("CD_PDV".Equals(item.Key))
                            {
                                // CD_PDV is the only column that is checked for being first. Every
                                // other column is appended with a leading comma, so the list is
                                // well formed only when CD_PDV comes first among the non-null
                                // entries of dados.
                                if (string.IsNullOrWhiteSpace(CamposParaInsercao.ToString()))
                                {
                                    CamposParaInsercao.Append(item.Key);
                                    valorParaInserir.Append($"@{item.Key}");
                                }
                                else
                                {
                                    CamposParaInsercao.Append($",\n{item.Key}");
                                    valorParaInserir.Append($",\n@{item.Key}");
                                }
                                // The value comes from the context's Cd_PDV, and the file's value
                                // is ignored.
                                comando.Parameters.Add(new SqlParameter
                                {
                                    ParameterName = $"@{item.Key}",
                                    Value = Cd_PDV
                                });
                            }
                            else if (Chaves.Where(c => c.Coluna.Contains(item.Key) && c.Identity).ToList().Count == 0)
                            {
                                CamposParaInsercao.Append($",\n{item.Key}");
                                valorParaInserir.Append($",\n@{item.Key}");

                                if ("CD_MATERIAL".Equals(item.Key))
                                {
                                    // Records the material code on the instance as a side effect
                                    // of building the command.
                                    Cd_Material = Convert.ToInt32(item.Value);
                                }

                                // TiposDeDadosDaTabela must contain every inserted column name, or
                                // the lookup throws and is reported with the field name.
                                if (TiposDeDadosDaTabela[item.Key] == System.Data.SqlDbType.Bit)
                                {
                                    comando.Parameters.Add(new SqlParameter
                                    {
                                        ParameterName = $"@{item.Key}",
                                        SqlDbType = TiposDeDadosDaTabela[item.Key],
                                        Value = "1".Equals(item.Value) ? true : false
                                    });
                                }
                                else if (TiposDeDadosDaTabela[item.Key] == System.Data.SqlDbType.Decimal || TiposDeDadosDaTabela[item.Key] == System.Data.SqlDbType.Real)
                                {
                                    // No SqlDbType is set for Decimal and Real columns, so ADO.NET
                                    // infers the type from the value.
                                    comando.Parameters.Add(new SqlParameter
                                    {
                                        ParameterName = $"@{item.Key}",
                                        Value = item.Value
                                    });
                                }
                                else
                                {
                                    comando.Parameters.Add(new SqlParameter
                                    {
                                        ParameterName = $"@{item.Key}",
                                        SqlDbType = TiposDeDadosDaTabela[item.Key],
                                        Value = item.Value
                                    });
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Wraps any per-column failure with the column name so the log shows which
                        // field failed.
                        throw new Exception($"Erro no Campo: {item.Key} - {e.Message}");
                    }

                }

                comando.CommandText = $"INSERT INTO {tabela} ({CamposParaInsercao.ToString()}) \n\tVALUES ({valorParaInserir.ToString()})";
            }
            catch (Exception e)
            {
                // Errors are logged rather than thrown, and the command is returned either way.
                DiversosDBServer.GravarLog(e.Message, e.ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                // Closes the shared connection on every path, after the command has been built.
                CnBanco.Close();
            }
            return comando;
        }
    }
}
