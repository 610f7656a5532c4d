// Stand-in for the cameras themselves: CAMERA_STANDIN_DIR holds one folder per camera, named by its IP, with a build.prop of key=value lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;

namespace SoldeNiaTools.Extras.Helpers
{
    internal static class CameraFolder
    {
        private static string Root => Environment.GetEnvironmentVariable("CAMERA_STANDIN_DIR") ?? string.Empty;

        private static string PathOf(IPAddress ip) => Path.Combine(Root, ip.ToString());

        internal static bool Exists(IPAddress ip) => Root.Length > 0 && Directory.Exists(PathOf(ip));

        /// <summary>Every camera on the network: the sub-folders named by an IP address.</summary>
        internal static List<IPAddress> All() => Directory.Exists(Root)
            ? Directory.GetDirectories(Root).Select(d => IPAddress.TryParse(Path.GetFileName(d), out var ip) ? ip : null).Where(ip => ip != null).ToList()
            : new List<IPAddress>();

        /// <summary>The value of a build.prop key, empty when the key is missing.</summary>
        internal static string GetProp(IPAddress ip, string key)
        {
            var file = Path.Combine(PathOf(ip), "build.prop");
            var line = File.Exists(file) ? File.ReadLines(file).FirstOrDefault(l => l.Split('=')[0].Trim() == key) : null;
            return line?.Substring(line.IndexOf('=') + 1).Trim() ?? string.Empty;
        }

        /// <summary>Stores a received file in the camera under the given relative name.</summary>
        internal static void Receive(IPAddress ip, FileInfo file, string name)
        {
            var target = Path.Combine(PathOf(ip), name);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            file.CopyTo(target, true);
        }

        /// <summary>Installs a full image: the camera keeps it and from then on reports the image's build.prop.</summary>
        internal static void Install(IPAddress ip, FileInfo image)
        {
            Receive(ip, image, image.Name);
            using (var zip = ZipFile.OpenRead(image.FullName))
            {
                zip.Entries.FirstOrDefault(e => e.Name == "build.prop")?.ExtractToFile(Path.Combine(PathOf(ip), "build.prop"), true);
            }
        }
    }
}
