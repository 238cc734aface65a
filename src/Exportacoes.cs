/*
 * Runs the per-area exporters (printers, products, entities, price tables, users, auxiliary
 * tables, stock) whose configuration flag equals 1. ExportarDados first builds a list of unstarted
 * tasks and then runs them one at a time in that order, so each exporter finishes before the next
 * begins and before this method returns.
 */
using calviFen.StandAlone.Resources.Class.Abstract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace lantaFen
{
    public class Exportacoes : ExportacaoDeDados
    {
        public override void ExportarDados()
        {
            // RunSynchronously runs each unstarted task in list order and blocks until it ends;
            // starting them with Start instead would let them overlap and return before they
            // finish.
            ListaDeExportacao().ForEach(a => a.RunSynchronously());
        }

        private List<Task> ListaDeExportacao()
        {
            List<Task> Lista = new List<Task>();

            // A flag value other than 1, including 0, leaves that area out; if no flag is 1 the
            // list is empty and nothing runs.
            if (Configuracoes.ArquivoImpressoras == 1)
            {
                Lista.Add(new Task(() =>
                {
                    new ExportacoesImpressoras().ExportarDados();
                }));
            }
            if (Configuracoes.ArquivoProdutos == 1)
            {
                Lista.Add(new Task(() =>
                {
                    new ExportacoesProdutos().ExportarDados();
                }));
            }
            if (Configuracoes.ArquivoEntidades == 1)
            {
                Lista.Add(new Task(() =>
                {
                    new ExportacoesEntidades().ExportarDados();
                }));
            }
            if (Configuracoes.ArquivoTabelasPreco == 1)
            {
                Lista.Add(new Task(() =>
                {
                    new ExportacoesTabelasPreco().ExportarDados();
                }));
            }
            if (Configuracoes.ArquivoUsuarios == 1)
            {
                Lista.Add(new Task(() =>
                {
                    new ExportacoesUsuarios().ExportarDados();
                }));
            }
            if (Configuracoes.ArquivoTabelasAuxiliares == 1)
            {
                Lista.Add(new Task(() =>
                {
                    new ExportacoesTabelasAuxiliares().ExportarDados();
                }));
            }
            if (Configuracoes.ArquivoEstoque == 1)
            {
                Lista.Add(new Task(() =>
                {
                    new ExportacoesEstoque().ExportarDados();
                }));
            }

            return Lista;
        }
    }
}
