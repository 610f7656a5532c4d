// Stand-in for the outside library's dive-log tag: a name and description; GetTag gives back the id.
namespace SoldeNia.Core.Desktop.Models
{
    public class Tags
    {
        public Tags(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }

        public string Description { get; }

        /// <summary>The id itself.</summary>
        public static string GetTag(string id) => id;
    }
}
