// Stand-in for the outside library's sequence helpers.
using System.Collections.Generic;
using System.Linq;

namespace SoldeNiaTools
{
    public static class EnumerableExtensions
    {
        public static bool HasAny<T>(this IEnumerable<T> items) => items != null && items.Any();

        /// <summary>The first item, or the default when there is none.</summary>
        public static T GetFirst<T>(this IEnumerable<T> items) => items == null ? default : items.FirstOrDefault();
    }
}
