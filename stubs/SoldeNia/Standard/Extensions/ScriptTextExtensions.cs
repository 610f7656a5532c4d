// Stand-in for the outside library's script-text extensions: TryParseFilename and MatchLabel.
using System.Text.RegularExpressions;

namespace SoldeNia.Standard.Extensions
{
    public static class ScriptTextExtensions
    {
        private static readonly Regex FileName = new Regex(@"[^\\/:*?""<>|\r\n]+\.[A-Za-z0-9]+");

        /// <summary>Finds the first file name (name.ext, no folder) in the text, e.g. "run.txt" in "ExecuteScript:run.txt:start".</summary>
        public static bool TryParseFilename(this string text, out string filename)
        {
            var match = text == null ? Match.Empty : FileName.Match(text);
            filename = match.Success ? match.Value.Trim() : null;
            return !string.IsNullOrEmpty(filename);
        }

        /// <summary>The first label line ("name:" alone on a line) whose name starts with the given text; null when there is none.</summary>
        public static string MatchLabel(this string text, string label)
        {
            if (text == null) return null;
            var match = Regex.Match(text, @"^[ \t]*(" + Regex.Escape(label ?? string.Empty) + @"\w*)[ \t]*:[ \t]*\r?$", RegexOptions.Multiline);
            return match.Success ? match.Groups[1].Value : null;
        }
    }
}
