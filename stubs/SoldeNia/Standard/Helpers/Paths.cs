// Stand-in for the outside library's path cleaning: drops the characters a file system does not allow.
using System.Linq;

namespace SoldeNia.Standard.Helpers
{
    public static class Paths
    {
        public enum FileSystem
        {
            Windows,
        }

        /// <summary>A file or folder name: no separators, no reserved characters, no control characters.</summary>
        public static string RemoveIllegalFileOrFolderCharacters(string name, FileSystem fileSystem, bool trim)
            => Clean(name, "<>:\"/\\|?*", trim);

        /// <summary>A path: separators stay; ':' stays only after a drive letter.</summary>
        public static string RemoveIllegalPathCharacters(string path, FileSystem fileSystem, bool trim)
        {
            if (path == null) return null;
            var drive = path.Length >= 2 && char.IsLetter(path[0]) && path[1] == ':' ? path.Substring(0, 2) : string.Empty;
            return drive + Clean(path.Substring(drive.Length), "<>:\"|?*", trim);
        }

        private static string Clean(string text, string illegal, bool trim)
        {
            if (text == null) return null;
            var kept = new string(text.Where(c => c >= ' ' && illegal.IndexOf(c) < 0).ToArray());
            return trim ? kept.Trim() : kept;
        }
    }
}
