// Stand-in for the outside library's dive-log tag: a name and description; GetTag finds a known tag's name by id.
using System.Collections.Concurrent;

namespace SoldeNia.Core.Desktop.Models
{
    public class Tags
    {
        private static readonly ConcurrentDictionary<string, Tags> Known = new ConcurrentDictionary<string, Tags>();

        public Tags(string name, string description)
        {
            Name = name;
            Description = description;
            Known[name ?? string.Empty] = this;
        }

        public string Name { get; }

        public string Description { get; }

        /// <summary>The name of the tag made with this id, else the id itself.</summary>
        public static string GetTag(string id) => Known.TryGetValue(id ?? string.Empty, out var tag) ? tag.Name : id;
    }
}
