using System.Collections.Generic;
using System.Threading.Tasks;
using calviFenZip;

namespace lantaFen
{
    public static class Diversos
    {
        /// <summary>
        /// Método que descompacta todos os arquivos do caminho temporário
        /// </summary>
        public static void DescompactarDiretorio()
        {
            //Pegando o caminho temporario
            string caminhoTemporario = new Importacoes().Configuracoes.CaminhoImportacao + "\\Temporarios\\";

            //Criando o diretorio, caso não exista
            calviFenZip.DiversosExtrair.CriarDiretorio(caminhoTemporario);

            //Passando os arquivos para a rotina de descompactar
            ArquivosDescompactar(calviFenZip.DiversosExtrair.RetornarArquivosDiretorio(caminhoTemporario));
        }

        /// <summary>
        /// Método que descompacta os arquivos passados com parâmetro
        /// </summary>
        /// <param name="arquivos">Lista de Arquivos a serem descompactados</param>
        public static void ArquivosDescompactar(List<string> arquivos)
        {
            // One Importacoes instance supplies the import path for every file in the list, both
            // for invalid files and for extraction.
            Importacoes imp = new Importacoes();

            for (int i = 0; i < arquivos.Count; i++)
            {
                // Files that fail validation are moved to ArquivosInvalidos and skipped, so they
                // are never extracted.
                if (!Validacoes.ArquivoOK(arquivos[i]))
                {
                    //Movendo arquivo corrumpido
                    calviFenZip.DiversosExtrair.MoverArquivoUnico(arquivos[i], imp.Configuracoes.CaminhoImportacao + "\\ArquivosInvalidos\\");
                    continue;
                }

                // The task is waited on immediately, so files are extracted one at a time in list
                // order, and the next one starts only after the previous one ends.
                Task.Factory.StartNew(() =>
                {
                    //Descompactar o arquivo
                    DiversosExtrair.DescompactarArquivosparaDiretorio(arquivos[i], imp.Configuracoes.CaminhoImportacao);
                }).Wait();
            }
        }
    }
}
