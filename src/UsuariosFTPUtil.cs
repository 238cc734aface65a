/*
 * Keeps the FTP user list in users.xml, resolved against the current working directory, as a Users
 * root holding User elements with username, password and homedir attributes. Reads go through
 * XmlSerializer into User objects, while additions and removals edit the file directly through
 * LINQ to XML.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace lantaFen
{
    public class UsuariosFTPUtil
    {
        public static List<User> ListarUsuariosFTP()
        {
            List<User> lstUsuario = new List<User>();
            XmlSerializer serializer = new XmlSerializer(lstUsuario.GetType(), new XmlRootAttribute("Users"));

            // A missing file yields an empty list rather than an error.
            if (File.Exists("users.xml"))
            {
                using (var leitor = new StreamReader(@"users.xml"))
                {
                    lstUsuario = serializer.Deserialize(leitor) as List<User>;
                }
            }

            return lstUsuario;
        }

        public static void AdicionarUsuario(User u)
        {
            // Creates the file with an empty Users root on first use, so the Load below has
            // something to read.
            if (!File.Exists("users.xml"))
            {
                XElement Novoelement = new XElement("Users");
                Novoelement.Save("users.xml");
            }

            // No duplicate check is made, so adding the same username twice leaves two entries.
            var novoElemento = new XElement("User");
            novoElemento.Add(new XAttribute("username", u.Username));
            novoElemento.Add(new XAttribute("password", u.Password));
            novoElemento.Add(new XAttribute("homedir", u.HomeDir));
            var element = XElement.Load("users.xml");
            element.Add(novoElemento);
            element.Save("users.xml");
        }

        /// <summary>
        /// Expects users.xml to exist, and removes only the first entry whose username matches
        /// exactly, case-sensitively.
        /// </summary>
        public static void ExcluirPessoa(string NomeUser)
        {
            var element = XElement.Load("users.xml");

            XElement usuario = element.Elements().Where(p => p.Attribute("username").Value.Equals(NomeUser)).FirstOrDefault();

            if (usuario != null)
                usuario.Remove();

            element.Save("users.xml");
        }
    }

    [System.Serializable]
    public class User
    {
        /// <summary>
        /// The attribute names here must match the names AdicionarUsuario writes, or the listed
        /// users come back with empty properties.
        /// </summary>
        [XmlAttribute("username")]
        public string Username { get; set; }

        [XmlAttribute("password")]
        public string Password { get; set; }

        [XmlAttribute("homedir")]
        public string HomeDir { get; set; }
    }
}
