// Stand-in for the outside library's help service: help texts looked up by key in XML documents, first added first.
using System.Collections.Generic;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Interfaces;
using SoldeNiaTools.Settings;

namespace SoldeNiaTools.Extras.Messaging.Services
{
    public class XMLHelpService : IHelpService, ILoader<string, string>
    {
        private readonly List<SubCXDoc> repository = new List<SubCXDoc>();

        public XMLHelpService(SubCXDoc document) => AddToRepository(document);

        public void AddToRepository(SubCXDoc document)
        {
            lock (repository) repository.Add(document);
        }

        /// <summary>The help text of the key from the first document that has it, else null.</summary>
        public string Load(string key)
        {
            lock (repository) {
                foreach (var document in repository) {
                    if (document.TryLoad(key, out var text)) return text;
                }
            }
            return null;
        }
    }
}
