/*
 * Imports point-of-sale fiscal receipt headers into TBL_PDV through the ImportacaoVendasPDV base
 * class, then runs a chain of child imports for each file: items, payment forms, daily ledger
 * entries and receivables. Each child import is built from the receipt context held in the
 * inherited fields (Cd_PDV, Nr_Cupom, Nr_Serie, Dt_Cupom, Cd_Empresa, Cd_Filial,
 * Cd_Lancamento_FinanceiroCR). The receivables import then hands its Cd_Lancamento_FinanceiroCR
 * back to this instance. When a receipt already exists, Atualizar compares its status with the
 * incoming one. On a change it rewrites the status, recalculates stock and deletes the receipt's
 * daily ledger and receivable entries.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using lantaFen.Resources.Class;
using lantaFen.Resources.Class.Abstract;
using LancamentosDiarios = lantaFen.Resources.Class.LancamentosDiariosContaCorrente;

namespace lantaFen
{
    public class ImportacaoCupomFiscal : ImportacaoVendasPDV
    {
        /// <summary>
        /// Maps the target table TBL_PDV to the string CupomFiscal_, which the base class consumes;
        /// a new dictionary is built on every read.
        /// </summary>
        public override Dictionary<string, string> Importacao => new Dictionary<string, string>
        {
            { "TBL_PDV", "CupomFiscal_" }
        };
        /// <summary>
        /// Key columns exposed to the base class; note that Consultar in this class builds its own
        /// filter on CD_PDV and NR_SERIE instead.
        /// </summary>
        protected override IEnumerable<string> ChavesDeConsulta => new List<string>()
        {
            "NR_CUPOM_FISCAL",
            "NR_SERIE",
            "DT_CUPOM_FISCAL",
        };

        public override void ImportarESalvar()
        {
            base.ImportarESalvar();
        }

        protected override void ProcessarImportacaoDoArquivo(string TabelaDeTrabalho, string fileLog, string arquivo)
        {
            try
            {
                // The base import runs first, so the child imports below receive the context
                // fields as they stand after it.
                base.ProcessarImportacaoDoArquivo(TabelaDeTrabalho, fileLog, arquivo);

                ImportarItensDoCupom();

                ImportarFormasDePagamentoDoCupom();

                // Runs before the receivables import, so it receives the
                // Cd_Lancamento_FinanceiroCR value held before that import replaces it.
                ImportarLancamentoDiarioPDV();

                ImportarContasReceberCabecalhoPDV();
            }
            catch (Exception e)
            {
                // Rethrows as a plain Exception that carries only the original message.
                throw new Exception(e.Message);
            }
        }

        private void ImportarItensDoCupom()
        {
            var itensCupom = new ImportacaoItensCupomFiscal(Cd_PDV, Nr_Cupom, Nr_Serie, Dt_Cupom, Cd_Empresa, Cd_Filial, Cd_Lancamento_FinanceiroCR);
            itensCupom.ImportarESalvar();
        }

        private void ImportarFormasDePagamentoDoCupom()
        {
            var pagamentosCupom = new ImportacaoFormasPagamentoCupomFiscal(Cd_PDV, Nr_Cupom, Nr_Serie, Dt_Cupom, Cd_Empresa, Cd_Filial, Cd_Lancamento_FinanceiroCR);
            pagamentosCupom.ImportarESalvar();
        }

        private void ImportarLancamentoDiarioPDV()
        {
            var lancDiarioPDV = new ImportarLancamentoDiarioPDV(Cd_PDV, Nr_Cupom, Nr_Serie, Dt_Cupom, Cd_Empresa, Cd_Filial, Cd_Lancamento_FinanceiroCR);
            lancDiarioPDV.ImportarESalvar();
        }

        private void ImportarContasReceberCabecalhoPDV()
        {
            var contasReceber = new ImportarContasReceberCabecalhoPDV(Cd_PDV, Nr_Cupom, Nr_Serie, Dt_Cupom, Cd_Empresa, Cd_Filial, Cd_Lancamento_FinanceiroCR);
            contasReceber.ImportarESalvar();
            // Copies the receivable's launch code back so later work on this instance sees the
            // value the receivables import produced.
            Cd_Lancamento_FinanceiroCR = contasReceber.Cd_Lancamento_FinanceiroCR;
        }

        protected override void Atualizar(string tabela, Dictionary<string, object> dados)
        {
            var SQL = string.Empty;

            try
            {
                // The reader is disposed by the using block; Consultar leaves that duty to its
                // caller.
                using (var ReaderConsulta = Consultar(tabela))
                {
                    while (ReaderConsulta.Read())
                    {
                        // Statuses are compared as strings, so a matching row triggers nothing,
                        // and every returned row with a different status repeats the whole block
                        // below.
                        if (dados["CD_STATUS"].ToString() != ReaderConsulta["CD_STATUS"].ToString())
                        {
                            // The UPDATE always targets TBL_PDV, whatever table name was passed
                            // in.
                            SQL = "UPDATE DBO.TBL_PDV SET CD_STATUS = @CD_STATUS WHERE CD_PDV = @CD_PDV AND NR_SERIE = @NR_SERIE";

                            var comandoDeAtualizacao = CnBanco.CreateCommand();
                            comandoDeAtualizacao.CommandText = SQL;
                            comandoDeAtualizacao.Parameters.AddWithValue("@CD_STATUS", dados["CD_STATUS"].ToString());
                            comandoDeAtualizacao.Parameters.AddWithValue("@CD_PDV", Cd_PDV);
                            // The series is taken from the second field of the file record, with
                            // an empty string standing in for null, just as in Consultar.
                            comandoDeAtualizacao.Parameters.AddWithValue("@NR_SERIE", DadosDoArquivo[1] ?? string.Empty);
                            comandoDeAtualizacao.ExecuteNonQuery();
                            // After the status change, stock is recalculated, then the daily
                            // ledger and receivable entries tied to this PDV are removed.
                            AtualizarEstoque(Cd_PDV);
                            ExcluirLancamentoDiario(Cd_PDV);
                            ExcluirContasReceber(Cd_PDV);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        private void ExcluirContasReceber(int CdPDV)
        {
            var CRecebers = new ContasReceber();
            foreach (var item in CRecebers.ObterContasReceber(Cd_PDV))
            {
                var CRParcela = new ContaReceberParcela();
                // All installments of a receivable are deleted before the receivable title itself.
                foreach (var parcelaCR in CRParcela.ObterParcelasCR(item.CD_LANCAMENTO))
                {
                    var comandoDeAtualizacaoParcela = CnBanco.CreateCommand();
                    comandoDeAtualizacaoParcela.CommandText = $" DELETE FROM TBL_FINANCEIRO_TITULOS_ARECEBER_PARCELAS WHERE CD_ID = {parcelaCR.CD_ID}";
                    comandoDeAtualizacaoParcela.ExecuteNonQuery();
                }

                var comandoDeAtualizacaoCR = CnBanco.CreateCommand();
                comandoDeAtualizacaoCR.CommandText = $" DELETE FROM TBL_FINANCEIRO_TITULOS_ARECEBER WHERE CD_LANCAMENTO = {item.CD_LANCAMENTO}";
                comandoDeAtualizacaoCR.ExecuteNonQuery();
            }
        }

        private void ExcluirLancamentoDiario(int CdPDV)
        {
            var lancamentos = new LancamentosDiarios();
            // Deletes every daily current-account entry returned for this PDV, one DELETE per
            // launch code.
            foreach (var item in lancamentos.ObterLancamentosDiarios(Cd_PDV))
            {
                var comandoDeAtualizacaoLancDiario = CnBanco.CreateCommand();
                comandoDeAtualizacaoLancDiario.CommandText = $" DELETE FROM TBL_FINANCEIRO_CONTA_CORRENTE_LANCAMENTOS_DIARIOS WHERE CD_LANCAMENTO = {item.CD_LANCAMENTO}";
                comandoDeAtualizacaoLancDiario.ExecuteNonQuery();
            }
        }

        private void AtualizarEstoque(int CdPDV)
        {
            var pdv = PDV.ObterVendaPDV(Cd_PDV);

            var itens = new ItemPDV();

            foreach (var item in itens.ObterItensServicosVendas(Cd_PDV))
            {
                // Also overwrites the shared Dt_Cupom field with the sale date as eight digits
                // (year, month, day), which is the format passed to the procedure.
                var data = Convert.ToDateTime(pdv.DT_CUPOM_FISCAL);

                Dt_Cupom = data.ToString("yyyyMMdd");

                var comandoDeAtualizacaoPSEstoque = CnBanco.CreateCommand();
                // Runs the stock procedure once per sold item, with company, the constant 44, PDV,
                // item id, date, branch and material, in that order.
                comandoDeAtualizacaoPSEstoque.CommandText = $" EXEC [PROCEDURE_CALCULA_ESTOQUE] {pdv.CD_EMPRESA} , 44, {Cd_PDV} , {item.CD_ID} , '{Dt_Cupom}',{pdv.CD_FILIAL},{item.CD_MATERIAL}";
                comandoDeAtualizacaoPSEstoque.ExecuteNonQuery();
            }
        }

        protected override SqlDataReader Consultar(string tabela)
        {
            SqlDataReader ReaderConsulta = null;
            var colunasParaConsultar = string.Empty;
            try
            {
                colunasParaConsultar = "CD_PDV = @CD_PDV AND NR_SERIE = @NR_SERIE";

                var ComandoBanco = CnBanco.CreateCommand();
                ComandoBanco.CommandText = $"SELECT * FROM dbo.{tabela} WHERE {colunasParaConsultar}";
                ComandoBanco.Parameters.AddWithValue("@CD_PDV", Cd_PDV);
                // Reads the series from the second field of the current file record and falls back
                // to an empty string when it is null.
                ComandoBanco.Parameters.AddWithValue("@NR_SERIE", DadosDoArquivo[1] ?? string.Empty);
                ReaderConsulta = ComandoBanco.ExecuteReader();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }

            // Returns the reader while it is still open, and the caller must dispose it.
            return ReaderConsulta;
        }
        
    }
}
