// Stand-in for the outside library's receive buffer: appends received pieces of text and hands out the complete lines.
using System.Collections.Generic;
using System.Text;

namespace SoldeNiaTools.Extras.Communicators
{
    public class SerialAppender
    {
        private readonly StringBuilder pending = new StringBuilder();

        /// <summary>Adds a piece; returns the lines it completed ('\n' ends a line, a '\r' before it is dropped).</summary>
        public IList<string> Add(string piece)
        {
            var lines = new List<string>();
            lock (pending) {
                foreach (var c in piece ?? string.Empty) {
                    if (c != '\n') {
                        pending.Append(c);
                        continue;
                    }
                    if (pending.Length > 0 && pending[pending.Length - 1] == '\r') pending.Length--;
                    lines.Add(pending.ToString());
                    pending.Clear();
                }
            }
            return lines;
        }
    }
}
