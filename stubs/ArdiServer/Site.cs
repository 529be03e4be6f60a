// The replacement ARDI server's site: the data in its site folder.
using System.IO;
using System.Xml;

namespace ArdiServer
{
    public class Site
    {
        public readonly string Folder;
        public readonly XmlDocument Doc = new XmlDocument();

        public Site(string folder)
        {
            Folder = folder;
            Doc.Load(Path.Combine(folder, "site.xml"));
        }

        public XmlElement Root { get { return Doc.DocumentElement; } }
        public string Text(string path) { return Root.SelectSingleNode(path)?.InnerText ?? ""; }
        public XmlNodeList All(string path) { return Root.SelectNodes(path); }
        public XmlElement User(string name) { return (XmlElement)Root.SelectSingleNode("users/user[@name=" + Quote(name) + "]"); }

        // An XPath string literal for any value.
        static string Quote(string s)
        {
            if (!s.Contains("'")) return "'" + s + "'";
            return "concat('" + s.Replace("'", "',\"'\",'") + "')";
        }
    }
}
