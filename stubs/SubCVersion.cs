// Stand-in for the outside library's version number: the first "n.n[.n[.n]]" in a text, compared part by part.
using System;
using System.Text.RegularExpressions;

namespace SoldeNiaTools
{
    public sealed class SubCVersion
    {
        private readonly Version version;

        private SubCVersion(Version version) => this.version = version;

        /// <summary>Finds a version in the text (e.g. "App 2.4.1" gives 2.4.1); false and null when there is none.</summary>
        public static bool TryParse(string text, out SubCVersion version)
        {
            var match = text == null ? Match.Empty : Regex.Match(text, @"\d+(\.\d+){1,3}");
            version = match.Success && Version.TryParse(match.Value, out var parsed) ? new SubCVersion(parsed) : null;
            return version != null;
        }

        /// <summary>A missing version (null) counts as lower than any.</summary>
        public static bool operator >(SubCVersion a, SubCVersion b) => Compare(a, b) > 0;

        public static bool operator <(SubCVersion a, SubCVersion b) => Compare(a, b) < 0;

        private static int Compare(SubCVersion a, SubCVersion b)
            => a is null ? (b is null ? 0 : -1) : b is null ? 1 : a.version.CompareTo(b.version);
    }
}
