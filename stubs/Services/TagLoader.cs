// Stand-in for the outside library's tag loader: a document entry of "name=description" lines read as tags.
using System;
using System.Collections.Generic;
using SoldeNiaTools.Interfaces;
using SoldeNiaTools.Settings;

namespace SoldeNiaTools.Services
{
    public class TagLoader : ILoader<Dictionary<string, string>, string>
    {
        private readonly SubCXDoc document;

        public TagLoader(SubCXDoc document) => this.document = document;

        /// <summary>The tags under the key, one per line, split at the first '='; empty when the key is absent.</summary>
        public Dictionary<string, string> Load(string key)
        {
            var tags = new Dictionary<string, string>();
            if (!document.TryLoad(key, out var text)) return tags;
            foreach (var line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)) {
                var at = line.IndexOf('=');
                if (at > 0) tags[line.Substring(0, at).Trim()] = line.Substring(at + 1).Trim();
            }
            return tags;
        }
    }
}
