// Stand-in for the maker's calviFenZip library, which cannot be had here: the zip helpers that the
// project calls, with only the members it calls, doing the real work on System.IO.Compression.
// The project joins its paths with backslashes; every path is taken with them as separators.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace calviFenZip
{
    public static class DiversosExtrair
    {
        internal static string Caminho(string caminho)
        {
            return caminho.Replace('\\', Path.DirectorySeparatorChar);
        }

        public static void CriarDiretorio(string diretorio)
        {
            Directory.CreateDirectory(Caminho(diretorio));
        }

        /// <summary>
        /// The zip files directly inside the folder.
        /// </summary>
        public static List<string> RetornarArquivosDiretorio(string diretorio)
        {
            return Directory.GetFiles(Caminho(diretorio), "*.zip").OrderBy(a => a).ToList();
        }

        /// <summary>
        /// Moves the file into the folder, created when missing; a file of the same name there is
        /// replaced.
        /// </summary>
        public static void MoverArquivoUnico(string arquivo, string diretorio)
        {
            arquivo = Caminho(arquivo);
            diretorio = Caminho(diretorio);
            Directory.CreateDirectory(diretorio);
            string destino = Path.Combine(diretorio, Path.GetFileName(arquivo));
            DeletarArquivo(destino);
            File.Move(arquivo, destino);
        }

        /// <summary>
        /// Extracts every entry of the zip into the folder, replacing files of the same name, then
        /// deletes the zip so that it is not extracted again.
        /// </summary>
        public static void DescompactarArquivosparaDiretorio(string arquivoZip, string diretorio)
        {
            arquivoZip = Caminho(arquivoZip);
            using (ZipArchive zip = ZipFile.OpenRead(arquivoZip))
            {
                foreach (ZipArchiveEntry entrada in zip.Entries.Where(e => e.Name.Length > 0))
                {
                    string destino = Path.Combine(Caminho(diretorio), entrada.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(destino));
                    entrada.ExtractToFile(destino, true);
                }
            }
            File.Delete(arquivoZip);
        }

        /// <summary>
        /// Creates the folder, or empties it when it exists.
        /// </summary>
        public static void LimparDiretorio(string diretorio)
        {
            diretorio = Caminho(diretorio);
            if (Directory.Exists(diretorio))
                Directory.Delete(diretorio, true);
            Directory.CreateDirectory(diretorio);
        }

        public static void DeletarArquivo(string arquivo)
        {
            arquivo = Caminho(arquivo);
            if (File.Exists(arquivo))
                File.Delete(arquivo);
        }
    }

    public static class Compress
    {
        /// <summary>
        /// Zips every file of the folder, under pastaNoZip inside the zip ("" for its root); an
        /// existing zip of that name is replaced.
        /// </summary>
        public static void CompressDirectory(string arquivoZip, string pastaNoZip, string diretorio)
        {
            arquivoZip = DiversosExtrair.Caminho(arquivoZip);
            DiversosExtrair.DeletarArquivo(arquivoZip);
            string raiz = Path.GetFullPath(DiversosExtrair.Caminho(diretorio)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (ZipArchive zip = ZipFile.Open(arquivoZip, ZipArchiveMode.Create))
            {
                foreach (string arquivo in Directory.GetFiles(raiz, "*", SearchOption.AllDirectories).OrderBy(a => a))
                {
                    string nome = Path.Combine(pastaNoZip, Path.GetFullPath(arquivo).Substring(raiz.Length));
                    zip.CreateEntryFromFile(arquivo, nome.Replace(Path.DirectorySeparatorChar, '/'));
                }
            }
        }
    }

    public static class Validacoes
    {
        /// <summary>
        /// True only for an existing zip whose entries all read back to their end.
        /// </summary>
        public static bool ArquivoOK(string arquivoZip)
        {
            if (arquivoZip == null || !File.Exists(arquivoZip = DiversosExtrair.Caminho(arquivoZip)))
                return false;
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(arquivoZip))
                {
                    foreach (ZipArchiveEntry entrada in zip.Entries)
                        using (Stream conteudo = entrada.Open())
                            conteudo.CopyTo(Stream.Null);
                }
                return true;
            }
            catch (Exception e) when (e is InvalidDataException || e is IOException)
            {
                // Mono's deflate reports corrupt data as an IOException.
                return false;
            }
        }
    }
}
