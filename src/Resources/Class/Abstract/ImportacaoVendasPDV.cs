/*
 * Imports point-of-sale sales records, read as JSON through the ImportadorJson base, into SQL
 * Server tables for sale headers, items, payments, Z reductions and receivables.
 * VerificaSeRegistroExiste looks a row up by the ChavesDeConsulta columns, Atualizar updates it
 * and Inserir adds it using the command that InserirNovoRegistro builds. Parent keys found by a
 * lookup, or read from @@IDENTITY after an INSERT, are kept in Cd_PDV, Cd_Lancamento_ReducaoZ and
 * Cd_Lancamento_FinanceiroCR. They then replace the CD_PDV and CD_LANCAMENTO values of later child
 * records, so children get their parent's key only when the header went through this same instance
 * first. All SQL runs on the shared CnBanco connection, which VerificaSeRegistroExiste and Inserir
 * close on exit.
 */
using calviFen.StandAlone.Resources.Class.Abstract;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace lantaFen.Resources.Class.Abstract
{
    /// <summary>
    /// Holds the parent keys and receipt data shared by successive calls, so one instance carries
    /// state from a header record to its items, payments and installments; subclasses choose the
    /// lookup columns through ChavesDeConsulta.
    /// </summary>
    public abstract class ImportacaoVendasPDV : ImportadorJson
    {
        public int Cd_PDV { get; set; }
        /// <summary>
        /// Receipt number, taken from NR_CUPOM_FISCAL during a lookup or given to the constructor;
        /// ObterListaDeArquivos puts it into the file name pattern.
        /// </summary>
        public string Nr_Cupom { get; set; }
        public string Nr_Serie { get; set; }
        /// <summary>
        /// Kept as text and parsed with Convert.ToDateTime under the current culture when an item
        /// is inserted, so it must hold a date that culture can read before any TBL_PDV_ITENS
        /// insert.
        /// </summary>
        public string Dt_Cupom { get; set; }
        /// <summary>
        /// Cd_Empresa and Cd_Filial are taken from the CD_EMPRESA and CD_FILIAL fields while an
        /// INSERT is built, and both are passed to the stock procedure after each item insert.
        /// </summary>
        public int Cd_Empresa { get; set; }
        public int Cd_Filial { get; set; }
        /// <summary>
        /// Read only by the stock procedure call in Inserir; nothing here assigns it, so it stays 0
        /// unless a caller or subclass sets it.
        /// </summary>
        public int Cd_Material { get; set; }
        /// <summary>
        /// Identity of the last inserted TBL_PDV_ITENS row, read right after its INSERT and passed
        /// to the stock procedure.
        /// </summary>
        public int Cd_IdItem { get; set; }
        /// <summary>
        /// Key of the Z reduction row; while above 0 it replaces CD_LANCAMENTO in lookups of
        /// TBL_PDV_REDUCAO_Z_ALIQUOTAS_ICMS.
        /// </summary>
        public int Cd_Lancamento_ReducaoZ { get; set; }
        /// <summary>
        /// Key of the receivable title; while above 0 it replaces CD_LANCAMENTO in lookups of
        /// TBL_FINANCEIRO_TITULOS_ARECEBER_PARCELAS and in every INSERT whose record has a
        /// CD_LANCAMENTO field.
        /// </summary>
        public int Cd_Lancamento_FinanceiroCR { get; set; }

        /// <summary>
        /// Columns that identify a record. With the default empty list no field qualifies as a
        /// query key, so VerificaSeRegistroExiste runs no SELECT and returns false, and Atualizar
        /// builds an empty WHERE clause; subclasses override it to name their columns.
        /// </summary>
        protected virtual IEnumerable<string> ChavesDeConsulta
        {
            get
            {
                return new List<string>();
            }
        }

        public override bool IntegrarVendas
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// Leaves every key at 0 and every string null, so no parent key is substituted until a
        /// lookup or an insert sets one.
        /// </summary>
        public ImportacaoVendasPDV()
        {

        }

        /// <summary>
        /// Cd_Material, Cd_IdItem and Cd_Lancamento_ReducaoZ stay 0; a positive cd_PDV or
        /// cd_Lancamento_financeiroCR makes child lookups and inserts use that key at once.
        /// </summary>
        public ImportacaoVendasPDV(int cd_PDV, string nr_Cupom, string nr_Serie, string dt_Cupom, int cd_Empresa, int cd_Filial, int cd_Lancamento_financeiroCR)
        {
            this.Cd_PDV = cd_PDV;
            this.Nr_Cupom = nr_Cupom;
            this.Nr_Serie = nr_Serie;
            this.Dt_Cupom = dt_Cupom;
            this.Cd_Empresa = cd_Empresa;
            this.Cd_Filial = cd_Filial;
            this.Cd_Lancamento_FinanceiroCR = cd_Lancamento_financeiroCR;
        }

        /// <summary>
        /// This method returns true when a row matching the query keys exists. It also records the
        /// parent keys it finds, for use by the child tables. Any error is logged and passed on,
        /// so the record is neither updated nor inserted. The connection is always closed on exit.
        /// </summary>
        protected override bool VerificaSeRegistroExiste(string tabela, Dictionary<string, object> dados)
        {
            // The empty command is replaced by one from CnBanco, so the SELECT and the
            // ExecuteScalar below run on that connection.
            SqlCommand cnCmd = new SqlCommand();
            bool achouRegistro = false;
            string chaveDeConsulta = string.Empty;
            try
            {
                cnCmd = CnBanco.CreateCommand();

                // Collects the WHERE conditions, one "COLUMN = @COLUMN" per key field, each after
                // the first prefixed with AND; e.g. keys NR_CUPOM_FISCAL and NR_SERIE give
                // "NR_CUPOM_FISCAL = @NR_CUPOM_FISCAL" then "AND NR_SERIE = @NR_SERIE".
                StringBuilder valoresDasConsultas = new StringBuilder();

                foreach (var item in dados)
                {
                    // Child tables take their parent key from this instance once it is above 0;
                    // while that key is still 0 the field falls through to the generic branch at
                    // the end and the record's own value is filtered on.
                    if ("TBL_PDV_ITENS".Equals(tabela) && Cd_PDV > 0)
                    {
                        // For items a field is a query key only when it is in ChavesDeConsulta and
                        // is also a non-identity column of Chaves.
                        if (ChavesDeConsulta.Contains(item.Key) && Chaves.Where(c => c.Coluna.Equals(item.Key) && !c.Identity).ToList().Count > 0)
                        {
                            if (string.IsNullOrEmpty(valoresDasConsultas.ToString()))
                                valoresDasConsultas.Append(string.Format("{0} = {1}", item.Key, (string.Format("@{0}", item.Key)))).AppendLine();
                            else
                                valoresDasConsultas.Append(string.Format("AND {0} = {1}", item.Key, (string.Format("@{0}", item.Key)))).AppendLine();

                            // CD_PDV is matched against the header key found or inserted earlier,
                            // not the record's value; e.g. the record holds 7 and Cd_PDV is 1520,
                            // so @CD_PDV gets 1520.
                            if ("CD_PDV".Equals(item.Key))
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = Cd_PDV });
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Bit)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = ("1".Equals(dados[item.Key]) ? true : false) });
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Decimal || TiposDeDadosDaTabela[item.Key] == SqlDbType.Real)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = item.Value.ToString() });
                            else
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = dados[item.Key] });
                        }
                    }
                    else if ("TBL_PDV_FORMAS_PAGAMENTO_MULTIPLAS".Equals(tabela) && Cd_PDV > 0)
                    {
                        if (ChavesDeConsulta.Contains(item.Key) && Chaves.Where(c => c.Coluna.Equals(item.Key) && !c.Identity).ToList().Count >= 0)
                        {
                            if (string.IsNullOrEmpty(valoresDasConsultas.ToString()))
                                valoresDasConsultas.Append(string.Format("{0} = {1}", item.Key, (string.Format("@{0}", item.Key)))).AppendLine();
                            else
                                valoresDasConsultas.Append(string.Format("AND {0} = {1}", item.Key, (string.Format("@{0}", item.Key)))).AppendLine();

                            if ("CD_PDV".Equals(item.Key))
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = Cd_PDV });
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Bit)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = ("1".Equals(dados[item.Key]) ? true : false) });
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Decimal || TiposDeDadosDaTabela[item.Key] == SqlDbType.Real)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = item.Value.ToString() });
                            else
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = dados[item.Key] });
                        }
                    }
                    else if ("TBL_FINANCEIRO_CONTA_CORRENTE_LANCAMENTOS_DIARIOS".Equals(tabela) && Cd_PDV > 0)
                    {
                        if (ChavesDeConsulta.Contains(item.Key) && Chaves.Where(c => c.Coluna.Equals(item.Key) && !c.Identity).ToList().Count >= 0)
                        {
                            if (string.IsNullOrEmpty(valoresDasConsultas.ToString()))
                                valoresDasConsultas.Append(string.Format("{0} = {1}", item.Key, (string.Format("@{0}", item.Key)))).AppendLine();
                            else
                                valoresDasConsultas.Append(string.Format("AND {0} = {1}", item.Key, (string.Format("@{0}", item.Key)))).AppendLine();

                            if ("CD_PDV".Equals(item.Key))
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = Cd_PDV });
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Bit)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = ("1".Equals(dados[item.Key]) ? true : false) });
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Decimal || TiposDeDadosDaTabela[item.Key] == SqlDbType.Real)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = item.Value.ToString() });
                            else
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = dados[item.Key] });
                        }
                    }
                    else if ("TBL_FINANCEIRO_TITULOS_ARECEBER".Equals(tabela) && Cd_PDV > 0)
                    {
                        if (ChavesDeConsulta.Contains(item.Key) && Chaves.Where(c => c.Coluna.Equals(item.Key) && !c.Identity).ToList().Count >= 0)
                        {
                            if (string.IsNullOrEmpty(valoresDasConsultas.ToString()))
                                valoresDasConsultas.Append(string.Format("{0} = {1}", item.Key, (string.Format("@{0}", item.Key)))).AppendLine();
                            else
                                valoresDasConsultas.Append(string.Format("AND {0} = {1}", item.Key, (string.Format("@{0}", item.Key)))).AppendLine();

                            if ("CD_PDV".Equals(item.Key))
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = Cd_PDV });
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Bit)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = ("1".Equals(dados[item.Key]) ? true : false) });
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Decimal || TiposDeDadosDaTabela[item.Key] == SqlDbType.Real)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = item.Value.ToString() });
                            else
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = dados[item.Key] });
                        }
                    }
                    else if ("TBL_FINANCEIRO_TITULOS_ARECEBER_PARCELAS".Equals(tabela) && Cd_PDV > 0 && Cd_Lancamento_FinanceiroCR > 0)
                    {
                        // Installments need both the header key and the receivable key; without
                        // Cd_Lancamento_FinanceiroCR above 0 the record is looked up in the
                        // generic branch by its own CD_LANCAMENTO.
                        if (ChavesDeConsulta.Contains(item.Key) && Chaves.Where(c => c.Coluna.Equals(item.Key) && !c.Identity).ToList().Count >= 0)
                        {
                            if (string.IsNullOrEmpty(valoresDasConsultas.ToString()))
                                valoresDasConsultas.Append(string.Format("{0} = {1}", item.Key, (string.Format("@{0}", item.Key)))).AppendLine();
                            else
                                valoresDasConsultas.Append(string.Format("AND {0} = {1}", item.Key, (string.Format("@{0}", item.Key)))).AppendLine();

                            // Both CD_PDV and CD_LANCAMENTO are swapped for the parent keys held
                            // by this instance, so an installment is matched to the header and
                            // receivable this instance last saw.
                            if ("CD_PDV".Equals(item.Key))
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = Cd_PDV });
                            else if ("CD_LANCAMENTO".Equals(item.Key))
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = Cd_Lancamento_FinanceiroCR });
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Bit)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = ("1".Equals(dados[item.Key]) ? true : false) });
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Decimal || TiposDeDadosDaTabela[item.Key] == SqlDbType.Real)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = item.Value.ToString() });
                            else
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = dados[item.Key] });
                        }
                    }
                    else if ("TBL_PDV_REDUCAO_Z_ALIQUOTAS_ICMS".Equals(tabela) && Cd_Lancamento_ReducaoZ > 0)
                    {
                        // ICMS rate rows depend only on the Z reduction key; Cd_PDV plays no part
                        // in this branch.
                        if (ChavesDeConsulta.Contains(item.Key) && Chaves.Where(c => c.Coluna.Equals(item.Key) && !c.Identity).ToList().Count >= 0)
                        {
                            if (string.IsNullOrEmpty(valoresDasConsultas.ToString()))
                                valoresDasConsultas.Append(string.Format("{0} = {1}", item.Key, (string.Format("@{0}", item.Key)))).AppendLine();
                            else
                                valoresDasConsultas.Append(string.Format("AND {0} = {1}", item.Key, (string.Format("@{0}", item.Key)))).AppendLine();

                            // CD_LANCAMENTO here is the key of the Z reduction found or inserted
                            // earlier, not the record's value.
                            if ("CD_LANCAMENTO".Equals(item.Key))
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = Cd_Lancamento_ReducaoZ });
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Bit)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = ("1".Equals(dados[item.Key]) ? true : false) });
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Decimal || TiposDeDadosDaTabela[item.Key] == SqlDbType.Real)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = item.Value.ToString() });
                            else
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = dados[item.Key] });
                        }
                    }
                    else if (ChavesDeConsulta.ToList().Count > 0 && ChavesDeConsulta.Contains(item.Key))
                    {
                        // Tables without a branch of their own, and child tables whose parent key
                        // is still 0, end here and are matched on the record's values as they are.
                        if (string.IsNullOrEmpty(valoresDasConsultas.ToString()))
                            valoresDasConsultas.Append(string.Format("{0} = {1}", item.Key, (string.Format("@{0}", item.Key)))).AppendLine();
                        else
                            valoresDasConsultas.Append(string.Format("AND {0} = {1}", item.Key, (string.Format("@{0}", item.Key)))).AppendLine();

                        // A Bit column gets true only when the stored object equals the string
                        // "1", so a boxed integer 1 gives false; Decimal and Real values go as
                        // text with no SqlDbType, so the server converts them; a column missing
                        // from TiposDeDadosDaTabela throws KeyNotFoundException.
                        if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Bit)
                            cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = ("1".Equals(dados[item.Key]) ? true : false) });
                        else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Decimal || TiposDeDadosDaTabela[item.Key] == SqlDbType.Real)
                            cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = item.Value.ToString() });
                        else
                            cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = dados[item.Key] });

                        // The receipt number, series and date of the record are kept on the
                        // instance; Inserir later parses Dt_Cupom for the stock procedure and
                        // ObterListaDeArquivos uses Nr_Cupom.
                        switch (item.Key)
                        {
                            case "NR_CUPOM_FISCAL":
                                Nr_Cupom = item.Value.ToString();
                                break;
                            case "NR_SERIE":
                                Nr_Serie = item.Value.ToString();
                                break;
                            case "DT_CUPOM_FISCAL":
                                Dt_Cupom = item.Value.ToString();
                                break;
                        }
                    }
                }

                // With no key condition no SELECT runs and the method returns false.
                if (!string.IsNullOrWhiteSpace(valoresDasConsultas.ToString()))
                {
                    // The table name goes into the text because SQL parameters can only carry
                    // values; the key values travel as the parameters added above.
                    cnCmd.CommandText = string.Format("SELECT * FROM {0} WHERE {1}", tabela, valoresDasConsultas.ToString());
                    SqlDataReader reader = cnCmd.ExecuteReader();
                    achouRegistro = reader.HasRows;
                    // The reader is closed before the ExecuteScalar below, since a connection
                    // without MARS allows only one open reader at a time.
                    reader.Close();

                    // For the three parent tables the same SELECT runs again and ExecuteScalar
                    // returns the first column of the first row, cast to int; the cast throws when
                    // that column is not an int. Child records then use this key.
                    if ("TBL_PDV".Equals(tabela) & achouRegistro)
                    {
                        Cd_PDV = (int)cnCmd.ExecuteScalar();
                    }
                    else if ("TBL_PDV_REDUCAO_Z".Equals(tabela) & achouRegistro)
                    {
                        Cd_Lancamento_ReducaoZ = (int)cnCmd.ExecuteScalar();
                    }
                    else if ("TBL_FINANCEIRO_TITULOS_ARECEBER".Equals(tabela) & achouRegistro)
                    {
                        Cd_Lancamento_FinanceiroCR = (int)cnCmd.ExecuteScalar();
                    }
                }

            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown with a bare throw, which keeps the
                // original stack trace for the caller.
                DiversosDBServer.GravarLog(string.Format("Campo: {0};{1}", chaveDeConsulta, ex.Message), ex.ToString(), MethodInfo.GetCurrentMethod().Name);
                throw;
            }
            finally
            {
                // Every call leaves CnBanco closed, whether it succeeds or fails, so the
                // connection must be open again before the next command runs on it.
                CnBanco.Close();
            }

            return achouRegistro;
        }

        /// <summary>
        /// Builds one UPDATE for the record: fields that are neither in ChavesDeConsulta nor key
        /// columns become SET items, and fields in ChavesDeConsulta form the WHERE. Errors are
        /// logged and not rethrown, so the caller gets no sign of a failed update, and CnBanco is
        /// not closed here.
        /// </summary>
        [Description("Atualização de Dados")]
        protected override void Atualizar(string tabela, Dictionary<string, object> dados)
        {
            SqlCommand cnCmd = new SqlCommand();
            StringBuilder camposParaAtualizar = new StringBuilder();
            // WHERE conditions of the UPDATE, joined with AND on new lines.
            StringBuilder valoresDasConsultas = new StringBuilder();
            try
            {
                cnCmd = CnBanco.CreateCommand();
                foreach (var item in dados)
                {
                    // A failing field stops the whole update: its error is rewrapped with the
                    // field name and reaches the outer handler, which only logs it.
                    try
                    {
                        //  Atualização de CAMPOS que não fazem parte da PK e da PK Composta 
                        if (!ChavesDeConsulta.Contains(item.Key) && Chaves.Where(c => c.Coluna.Contains(item.Key)).ToList().Count == 0
                            && !string.IsNullOrWhiteSpace(item.Value.ToString()))
                        {
                            // A field counts as a key when its name appears inside any key column
                            // name, so CD_PDV stays out of SET if a key column named CD_PDV_ITENS
                            // exists. Blank values are skipped, so an update never clears a
                            // column.
                            if (string.IsNullOrEmpty(camposParaAtualizar.ToString()))
                                camposParaAtualizar.Append(string.Format("{0} = {1}", item.Key, (string.Format("@{0}_NEWVALUE", item.Key))));
                            else
                                camposParaAtualizar.Append(",\n")
                                .Append(string.Format("\t{0} = {1}", item.Key, (string.Format("@{0}_NEWVALUE", item.Key))));

                            // Values go as text; here the Bit test reads the value's text, so "1"
                            // and a boxed 1 both become true and anything else false.
                            if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Bit)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}_NEWVALUE", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = ("1".Equals(item.Value.ToString()) ? true : false) });
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Decimal || TiposDeDadosDaTabela[item.Key] == SqlDbType.Real)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}_NEWVALUE", item.Key), Value = item.Value.ToString() });
                            else
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}_NEWVALUE", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = item.Value.ToString() });
                        }
                        //  Atualização das Chaves do Modelo
                        else if (ChavesDeConsulta.Contains(item.Key) && !string.IsNullOrWhiteSpace(item.Value.ToString()))
                        {
                            // Key fields are matched on the record's own values; unlike the
                            // lookup, no parent key held by this instance is substituted.
                            if (string.IsNullOrEmpty(valoresDasConsultas.ToString()))
                                valoresDasConsultas.Append(string.Format("{0} = {1} ", item.Key, (string.Format("@{0}", item.Key))));
                            else
                                valoresDasConsultas.Append(string.Format("\n\tAND {0} = {1}", item.Key, (string.Format("@{0}", item.Key))));

                            if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Bit)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = ("1".Equals(dados[item.Key]) ? true : false) });
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Decimal || TiposDeDadosDaTabela[item.Key] == SqlDbType.Real)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = item.Value.ToString() });
                            else
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = dados[item.Key] });
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format("Erro durando a tentativa de {0}. O Campo: {1} gerou o erro {2}", ObterDescricaoDoMetodo(MethodInfo.GetCurrentMethod()), item.Key, ex.Message));
                    }
                }

                // If no field qualified for SET, or none for WHERE, the statement text is
                // incomplete and the server rejects it; that error is only logged.
                cnCmd.CommandText = string.Format("UPDATE {0} SET {1} \nWHERE {2}", tabela, camposParaAtualizar.ToString(), valoresDasConsultas.ToString());
                cnCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                DiversosDBServer.GravarLog(ex.Message, ex.ToString(), MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Disables the change triggers of TBL_PDV or TBL_PDV_ITENS, runs the INSERT, reads the new
        /// identity for parent tables and, for items, runs the stock procedure; the finally block
        /// enables the triggers again and closes CnBanco.
        /// </summary>
        [Description("Inserção de Dados")]
        protected override void Inserir(string tabela, string SqlQuery, Dictionary<string, object> dados)
        {
            SqlCommand cnCmd = new SqlCommand();
            try
            {
                // With these triggers disabled none of them runs for this INSERT; they are enabled
                // again in finally even when the INSERT fails.
                if ("TBL_PDV".Equals(tabela))
                {
                    cnCmd = new SqlCommand("ALTER TABLE TBL_PDV DISABLE TRIGGER TRG_TBL_PDV_REGATUALIZAR", this.CnBanco);
                    cnCmd.ExecuteNonQuery();
                    cnCmd.Parameters.Clear();
                }

                // Items have three triggers, each disabled by its own statement before the INSERT.
                if ("TBL_PDV_ITENS".Equals(tabela))
                {
                    cnCmd = new SqlCommand("ALTER TABLE TBL_PDV_ITENS DISABLE TRIGGER TRG_TBL_PDV_ITENS_REGATUALIZAR", this.CnBanco);
                    cnCmd.ExecuteNonQuery();
                    cnCmd.Parameters.Clear();
                    cnCmd = new SqlCommand("ALTER TABLE TBL_PDV_ITENS DISABLE TRIGGER TRG_TBL_PDV_ITENS_REGDELETAR", this.CnBanco);
                    cnCmd.ExecuteNonQuery();
                    cnCmd.Parameters.Clear();
                    cnCmd = new SqlCommand("ALTER TABLE TBL_PDV_ITENS DISABLE TRIGGER TRG_TBL_PDV_ITENS_REGINSERIR", this.CnBanco);
                    cnCmd.ExecuteNonQuery();
                    cnCmd.Parameters.Clear();
                }


                // The parameters filled from the record travel with the command built by
                // InserirNovoRegistro, so the INSERT runs with them.
                cnCmd = InserirNovoRegistro(tabela, dados);
                cnCmd.ExecuteNonQuery();

                // @@IDENTITY gives the last identity value made in this connection's session, read
                // on the same command right after the INSERT; the INSERT parameters are cleared
                // first because the SELECT takes none.
                if ("TBL_PDV".Equals(tabela))
                {
                    cnCmd.Parameters.Clear();
                    cnCmd.CommandText = "SELECT @@IDENTITY [CD_PDV]";
                    // If the session made no identity value, @@IDENTITY is NULL and
                    // Convert.ToInt32 throws, which the catch logs and rethrows.
                    Cd_PDV = System.Convert.ToInt32(cnCmd.ExecuteScalar());
                }
                else if ("TBL_PDV_ITENS".Equals(tabela))
                {
                    cnCmd.Parameters.Clear();
                    cnCmd.CommandText = "SELECT @@IDENTITY [CD_PDV_ITENS]";
                    Cd_IdItem = System.Convert.ToInt32(cnCmd.ExecuteScalar());

                    // Cd_Empresa and Cd_Filial were just taken from the item record by
                    // InserirNovoRegistro, Cd_PDV must already hold the header key and Dt_Cupom a
                    // readable date; the date is sent as quoted yyyyMMdd text and all values are
                    // written into the command text rather than passed as parameters.
                    cnCmd.Parameters.Clear();
                    DateTime dtCupom = Convert.ToDateTime(Dt_Cupom);
                    cnCmd.CommandText = string.Format(" EXEC [PROCEDURE_CALCULA_ESTOQUE] {0} , 44, {1} , {2} , '{3}',{4},{5}", Cd_Empresa, Cd_PDV, Cd_IdItem, dtCupom.ToString("yyyyMMdd"), Cd_Filial, Cd_Material);
                    cnCmd.ExecuteNonQuery();
                }
                else if ("TBL_FINANCEIRO_TITULOS_ARECEBER".Equals(tabela))
                {
                    // The new receivable key becomes the CD_LANCAMENTO of the installments
                    // inserted or looked up after it.
                    cnCmd.Parameters.Clear();
                    cnCmd.CommandText = "SELECT @@IDENTITY [CD_LANCAMENTO]";
                    Cd_Lancamento_FinanceiroCR = System.Convert.ToInt32(cnCmd.ExecuteScalar());
                }
                else if ("TBL_PDV_REDUCAO_Z".Equals(tabela))
                {
                    // The new reduction key is kept for the lookups of this reduction's ICMS rate
                    // rows.
                    cnCmd.Parameters.Clear();
                    cnCmd.CommandText = "SELECT @@IDENTITY [CD_LANCAMENTO]";
                    Cd_Lancamento_ReducaoZ = System.Convert.ToInt32(cnCmd.ExecuteScalar());
                }


            }
            catch (Exception ex)
            {
                // Passed on, so a receipt, reduction or receivable that was not saved leaves no
                // key of an earlier one for its child records.
                DiversosDBServer.GravarLog(ex.Message, ex.ToString(), MethodInfo.GetCurrentMethod().Name);
                throw;
            }
            finally
            {
                // Runs after the catch rethrows as well, so the triggers are enabled before
                // CnBanco closes; an error raised here replaces any exception already in flight.
                if ("TBL_PDV".Equals(tabela))
                {

                    cnCmd = new SqlCommand("ALTER TABLE TBL_PDV ENABLE TRIGGER TRG_TBL_PDV_REGATUALIZAR", this.CnBanco);
                    cnCmd.ExecuteNonQuery();
                    cnCmd.Parameters.Clear();
                }

                if ("TBL_PDV_ITENS".Equals(tabela))
                {
                    cnCmd = new SqlCommand("ALTER TABLE TBL_PDV_ITENS ENABLE TRIGGER TRG_TBL_PDV_ITENS_REGATUALIZAR", this.CnBanco);
                    cnCmd.ExecuteNonQuery();
                    cnCmd.Parameters.Clear();
                    cnCmd = new SqlCommand("ALTER TABLE TBL_PDV_ITENS ENABLE TRIGGER TRG_TBL_PDV_ITENS_REGDELETAR", this.CnBanco);
                    cnCmd.ExecuteNonQuery();
                    cnCmd.Parameters.Clear();
                    cnCmd = new SqlCommand("ALTER TABLE TBL_PDV_ITENS ENABLE TRIGGER TRG_TBL_PDV_ITENS_REGINSERIR", this.CnBanco);
                    cnCmd.ExecuteNonQuery();
                    cnCmd.Parameters.Clear();
                }
                // Every Inserir ends with CnBanco closed, so the next call needs it open again.
                CnBanco.Close();

            }
        }

        /// <summary>
        /// This method builds a parameterized INSERT from the record, leaving out key columns and
        /// empty values. A field that fails to convert is logged and left out of the INSERT. It
        /// returns the command without running it.
        /// </summary>
        protected virtual SqlCommand InserirNovoRegistro(string tabela, Dictionary<string, object> dados)
        {
            SqlCommand cnCmd = new SqlCommand();
            StringBuilder campos = new StringBuilder();
            StringBuilder valores = new StringBuilder();
            try
            {
                cnCmd = CnBanco.CreateCommand();

                foreach (var item in dados)
                {
                    try
                    {
                        // A field enters the INSERT only when no key column name contains its name
                        // and its text is not blank; a null value throws at ToString, is logged by
                        // the inner catch and the field is dropped.
                        if (Chaves.Where(c => c.Coluna.Contains(item.Key)).ToList().Count == 0 && !string.IsNullOrWhiteSpace(item.Value.ToString()))
                        {
                            // Parent keys held by this instance replace the record's CD_PDV and
                            // CD_LANCAMENTO once above 0; CD_LANCAMENTO takes
                            // Cd_Lancamento_FinanceiroCR whatever the table, and with the key at 0
                            // the record's value is used.
                            if ("CD_PDV".Equals(item.Key) && Cd_PDV > 0)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = Cd_PDV });
                            else if ("CD_LANCAMENTO".Equals(item.Key) && Cd_Lancamento_FinanceiroCR > 0)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = Cd_Lancamento_FinanceiroCR });
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Bit)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = ("1".Equals(item.Value.ToString()) ? true : false) });
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Decimal || TiposDeDadosDaTabela[item.Key] == SqlDbType.Real)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = item.Value.ToString() });
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Binary || TiposDeDadosDaTabela[item.Key] == SqlDbType.VarBinary || TiposDeDadosDaTabela[item.Key] == SqlDbType.Image)
                            {
                                // Binary columns arrive as Base64 text; text that is not valid
                                // Base64 throws FormatException, which the inner catch logs.
                                byte[] Conteudo = System.Convert.FromBase64String(item.Value.ToString());
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = Conteudo });
                            }
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.DateTime || TiposDeDadosDaTabela[item.Key] == SqlDbType.DateTime2)
                            {
                                // Dates are reparsed under the current culture and sent as
                                // yyyyMMdd HH:mm:ss text, a form SQL Server reads the same
                                // whatever its language setting.
                                DateTime dtConvertido = System.Convert.ToDateTime(item.Value.ToString());
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = dtConvertido.ToString("yyyyMMdd HH:mm:ss") });
                            }
                            else if ("TBL_PDV".Equals(tabela) && "CD_REDUCAO_Z".Equals(item.Key))
                            {
                                // For TBL_PDV the CD_REDUCAO_Z column is inserted as NULL whatever
                                // the record holds, provided its type was not matched by a branch
                                // above.
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = System.Data.SqlTypes.SqlInt32.Null });
                            }
                            else
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = item.Value.ToString() });

                            // The column joins the list only once its parameter is made, so a field
                            // that fails above is left out of the INSERT.
                            if (string.IsNullOrEmpty(valores.ToString()))
                            {
                                // The first column starts both lists and each later one is
                                // preceded by a comma and a line break, so campos and valores keep
                                // the same order.
                                campos.Append(item.Key);
                                valores.Append(string.Format("@{0}", item.Key));
                            }
                            else
                            {
                                campos.Append(",\n").Append(string.Format("\t{0}", item.Key));
                                valores.Append(",\n").Append(string.Format("\t{0}", (string.Format("@{0}", item.Key))));
                            }
                        }
                        else if (ChavesDeConsulta.Contains(item.Key) && !string.IsNullOrWhiteSpace(item.Value.ToString()))
                        {
                            if (Cd_PDV > 0 && "CD_PDV".Equals(item.Key))
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = Cd_PDV });
                            else if ("CD_LANCAMENTO".Equals(item.Key) && Cd_Lancamento_FinanceiroCR > 0)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = Cd_Lancamento_FinanceiroCR });
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Bit)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = ("1".Equals(dados[item.Key]) ? true : false) });
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Decimal || TiposDeDadosDaTabela[item.Key] == SqlDbType.Real)
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = item.Value.ToString() });
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.Binary || TiposDeDadosDaTabela[item.Key] == SqlDbType.VarBinary || TiposDeDadosDaTabela[item.Key] == SqlDbType.Image)
                            {
                                byte[] Conteudo = System.Convert.FromBase64String(item.Value.ToString());
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = Conteudo });
                            }
                            else if (TiposDeDadosDaTabela[item.Key] == SqlDbType.DateTime || TiposDeDadosDaTabela[item.Key] == SqlDbType.DateTime2)
                            {
                                DateTime dtConvertido = System.Convert.ToDateTime(item.Value.ToString());
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = dtConvertido.ToString("yyyyMMdd HH:mm:ss") });
                            }
                            else if ("TBL_PDV".Equals(tabela) && "CD_REDUCAO_Z".Equals(item.Key))
                            {
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), Value = System.Data.SqlTypes.SqlInt32.Null });
                            }
                            else
                                cnCmd.Parameters.Add(new SqlParameter { ParameterName = string.Format("@{0}", item.Key), SqlDbType = TiposDeDadosDaTabela[item.Key], Value = dados[item.Key] });
                        }

                        // Company and branch are captured from any record that has them, whether
                        // or not the field entered the INSERT; a non-numeric value throws here
                        // after the column was already listed, so the field stays in the INSERT
                        // and only the error is logged.
                        if ("CD_EMPRESA".Equals(item.Key))
                            Cd_Empresa = System.Convert.ToInt32(item.Value);

                        if ("CD_FILIAL".Equals(item.Key))
                            Cd_Filial = System.Convert.ToInt32(item.Value);

                    }
                    catch (Exception ex)
                    {
                        DiversosDBServer.GravarLog(string.Format("Erro no Campo: {0} - {1}", item.Key, ex.Message), ex.ToString(), MethodInfo.GetCurrentMethod().Name);
                    }
                }

                // If every field was dropped, both lists are empty and the INSERT fails when
                // Inserir runs it.
                cnCmd.CommandText = string.Format("INSERT INTO {0} ({1}) \n\tVALUES ({2})", tabela, campos.ToString(), valores.ToString());


            }
            catch (Exception ex)
            {
                // An error outside the field loop, such as from CreateCommand, is only logged, and
                // the command is returned as it stands.
                DiversosDBServer.GravarLog(ex.Message, ex.ToString(), MethodInfo.GetCurrentMethod().Name);
            }
            return cnCmd;
        }

        protected override List<string> ObterListaDeArquivos(string arquivo)
        {
            // If arquivo already contains the uppercase text JSON it is the search pattern;
            // otherwise the receipt number is added, e.g. VENDAS with Nr_Cupom 123 gives
            // VENDAS*123*.JSON, and a null Nr_Cupom gives VENDAS**.JSON. All subfolders of
            // Configuracoes.CaminhoImportacao are searched, and AsParallel without AsOrdered does
            // not promise that GetFiles' order is kept.
            return Directory.GetFiles(Configuracoes.CaminhoImportacao, arquivo.Contains("JSON") ? arquivo : string.Format("{0}*{1}*.JSON", arquivo, Nr_Cupom), SearchOption.AllDirectories).AsEnumerable().AsParallel().ToList();
        }
    }
}
