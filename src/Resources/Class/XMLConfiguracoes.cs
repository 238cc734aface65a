/*
 * Loads Configuracoes.xml from the current working folder in the constructor and copies the root's
 * child elements into properties: text settings, integer switches and a DateTime cut-off.
 * BancoDeDados creates one in a field initializer, so each object derived from it reads the file
 * again when it is built.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace calviFen.StandAlone.Resources.Class
{
    /// <summary>
    /// The settings of Configuracoes.xml in the working folder, read when the object is created.
    /// </summary>
    public class XMLConfiguracoes
    {
        public string Servidor { get; set; }
        public string NomeBanco { get; set; }
        public string Usuario { get; set; }
        public string Senha { get; set; }
        public string CaminhoImportacao { get; set; }
        public string CaminhoExportacao { get; set; }
        public int ArquivoImpressoras { get; set; }
        public int ArquivoProdutos { get; set; }
        public int ArquivoEntidades { get; set; }
        public int ArquivoTabelasPreco { get; set; }
        public int ArquivoUsuarios { get; set; }
        public int ArquivoTabelasAuxiliares { get; set; }
        public int ArquivoEstoque { get; set; }
        /// <summary>
        /// 0 exports everything; any other value only what changed on or after DataExportacao.
        /// </summary>
        public int TipoExportacao { get; set; }
        public DateTime DataExportacao { get; set; }

        public XMLConfiguracoes()
        {
            // A relative name resolves against the process's current directory; a missing or
            // malformed file throws here, and no object is made.
            XElement xml = XElement.Load("Configuracoes.xml");
            // Through the explicit string cast a missing element gives null, so an absent text
            // setting stays null instead of failing.
            Func<string, string> valor = nome => (string)xml.Element(nome);

            Servidor = valor("Servidor");
            NomeBanco = valor("NomeBanco");
            Usuario = valor("Usuario");
            Senha = valor("Senha");
            CaminhoImportacao = valor("CaminhoImportacao");
            CaminhoExportacao = valor("CaminhoExportacao");
            // The int cast throws when the element is missing or its text is not an integer, so
            // every numeric setting is required.
            ArquivoImpressoras = (int)xml.Element("ArquivoImpressoras");
            ArquivoProdutos = (int)xml.Element("ArquivoProdutos");
            ArquivoEntidades = (int)xml.Element("ArquivoEntidades");
            ArquivoTabelasPreco = (int)xml.Element("ArquivoTabelasPreco");
            ArquivoUsuarios = (int)xml.Element("ArquivoUsuarios");
            ArquivoTabelasAuxiliares = (int)xml.Element("ArquivoTabelasAuxiliares");
            ArquivoEstoque = (int)xml.Element("ArquivoEstoque");
            TipoExportacao = (int)xml.Element("TipoExportacao");
            // The text must match the pattern exactly, with a 24-hour time and seconds; a missing
            // element or any other layout throws.
            DataExportacao = DateTime.ParseExact(valor("DataExportacao"), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
