// Stand-in for the outside library's XML settings document: <Settings><Setting Name="key">value</Setting>…</Settings> in a file.
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SoldeNiaTools.Settings.Interfaces;

namespace SoldeNiaTools.Settings
{
    public class SubCXDoc : ISettingsService
    {
        private const string Root = "Settings";
        private const string Entry = "Setting";
        private const string NameAttribute = "Name";
        private readonly object gate = new object();
        private XDocument document;
        private string path;

        public SubCXDoc(string file, bool append) => Open(file, append);

        /// <summary>Reads the file (relative to the working folder) if it exists; the callers never append, so each Update replaces the key's entry.</summary>
        public void Open(string file, bool append)
        {
            lock (gate) {
                path = Path.GetFullPath(file);
                document = null;
                if (File.Exists(path)) {
                    try {
                        document = XDocument.Load(path);
                    }
                    catch (XmlException) {
                        // An unreadable file is kept as it is until the first Update rewrites it.
                    }
                }
                if (document?.Root == null) document = new XDocument(new XElement(Root));
            }
        }

        public bool TryLoad(string key, out string value)
        {
            lock (gate) {
                value = Entries(key).LastOrDefault()?.Value;
            }
            return value != null;
        }

        /// <summary>Sets the key's value and writes the file at once.</summary>
        public void Update(string key, string value)
        {
            lock (gate) {
                var existing = Entries(key).ToList();
                if (existing.Count == 0) {
                    document.Root.Add(new XElement(Entry, new XAttribute(NameAttribute, key), value ?? string.Empty));
                }
                else {
                    existing[0].Value = value ?? string.Empty;
                    existing.Skip(1).ToList().ForEach(e => e.Remove());
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                document.Save(path);
            }
        }

        private System.Collections.Generic.IEnumerable<XElement> Entries(string key)
            => document.Root.Elements(Entry).Where(e => (string)e.Attribute(NameAttribute) == key);
    }
}
