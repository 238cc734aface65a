/*
 * Posts a point-of-sale sale into the daily current-account ledger while the object is being
 * constructed. The constructor loads the company and branch, the sale row, and the printer
 * recorded on that sale. It then walks the sale's payment lines and keeps only those whose payment
 * method has X_CAIXA_DIARIO set. For each of those it builds and saves one ledger entry from the
 * sale, printer and payment values, so creating an instance writes to the database.
 */
using lantaFen.Resources.Class.Utilitarios;

using System;

namespace lantaFen.Resources.Class
{
    public class Financeiro
    {
        public Int32 Cd_PDV { get; set; }
        public EmpresasEFiliais EmpresaFilial { get; private set; }
        public FormasDePagamentos FormaDePagamento { get; private set; }
        public LancamentosDiariosContaCorrente LancamentosDiarios { get; private set; }
        public PDV Cupom { get; private set; }

        public Financeiro (Int32 cd_Empresa,Int32 cd_Filial,Int32 cd_PDV)
        {
            EmpresaFilial = EmpresasEFiliais.ObterEmpresaEFilial(cd_Empresa, cd_Filial);
            Cd_PDV = cd_PDV;
            // A sale row must exist for cd_PDV; if not, ObterVendaPDV returns null and the next
            // read of Cupom.CD_IMPRESSORA throws.
            Cupom = PDV.ObterVendaPDV(Cd_PDV);

            ImpressoraPDV impressora = new ImpressoraPDV();
            impressora = impressora.ObterImpressoras(Cupom.CD_IMPRESSORA);

            FormasPagamentoMultiplas formasPagamentoMultiplas = new FormasPagamentoMultiplas();
            foreach (FormasPagamentoMultiplas formaPGMulti in formasPagamentoMultiplas.ObterFormasPagamentoCupom(Cd_PDV))
            {
                // This is overwritten on every pass, so after construction it holds the method of
                // the last payment line.
                FormaDePagamento = FormasDePagamentos.ObterFormaDePagamento(formaPGMulti.CD_FORMA_PAGAMENTO);

                if (FormaDePagamento.X_CAIXA_DIARIO == true)
                {
                    // A new entry is made for each qualifying payment; the property ends up
                    // holding only the last one saved.
                    LancamentosDiarios = new LancamentosDiariosContaCorrente();
                    LancamentosDiarios.CD_EMPRESA = cd_Empresa;
                    LancamentosDiarios.CD_FILIAL = cd_Filial;
                    LancamentosDiarios.CD_ENTIDADE = Cupom.CD_CLIENTE;
                    LancamentosDiarios.CD_PDV = Cd_PDV;
                    LancamentosDiarios.CD_CONTA_ENTRADA = impressora.CD_CONTA_CONTABIL;
                    LancamentosDiarios.CD_CONTA_CORRENTE = impressora.CD_CONTA_CORRENTE;
                    LancamentosDiarios.CD_USUARIO = Cupom.CD_USUARIO;
                    LancamentosDiarios.CD_USUARIOAT = Cupom.CD_USUARIOAT;
                    LancamentosDiarios.CD_HISTORICO = impressora.CD_HISTORICO;
                    // The fiscal date of the sale sets both ledger dates, while the sale's own
                    // entry date fills the creation and update stamps.
                    LancamentosDiarios.DT_LANCAMENTO = Cupom.DT_CUPOM_FISCAL;
                    LancamentosDiarios.DT_CONTABIL = Cupom.DT_CUPOM_FISCAL;
                    LancamentosDiarios.DT_CADASTRO = Cupom.DT_LANCAMENTO;
                    LancamentosDiarios.DT_ATUALIZACAO = Cupom.DT_LANCAMENTO;
                    LancamentosDiarios.DS_REFERENTE = "VENDA PDV";
                    // NR_CUPOM_FISCAL is nullable, and ToString on a null Int32? gives an empty
                    // string.
                    LancamentosDiarios.NR_DOCUMENTO = Cupom.NR_CUPOM_FISCAL.ToString();
                    // Each entry carries only its own payment's amount. For example, a sale paid
                    // 30 in cash and 70 by card, with only cash flagged, posts a single entry of
                    // 30.
                    LancamentosDiarios.VL_ENTRADA = formaPGMulti.VL_PAGAMENTO;
                    LancamentosDiarios.CD_ORIGEM_DADOS = 17;
                    LancamentosDiarios.Save(LancamentosDiarios);

                }
            }
        }
    }
}
