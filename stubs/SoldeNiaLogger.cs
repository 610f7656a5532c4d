// Stand-in for the outside library's file logger: appends time-stamped lines to folder/file.
using System;
using System.Globalization;
using System.IO;

namespace SoldeNiaTools
{
    public class SoldeNiaLogger
    {
        private readonly object gate = new object();

        public static SoldeNiaLogger Instance { get; } = new SoldeNiaLogger();

        /// <summary>Appends the message to the file in the folder (relative to the working folder, made when missing); returns the file's path.</summary>
        public string Write(string message, string fileName, string folder)
        {
            var path = Path.GetFullPath(Path.Combine(folder ?? string.Empty, fileName));
            lock (gate) {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + message + Environment.NewLine);
            }
            return path;
        }
    }
}
