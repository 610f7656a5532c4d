// Stand-in for the outside library's adb wrapper: reaches the camera stand-in folders (CameraFolder) instead of running adb.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using SoldeNiaTools.Extras.Helpers;

namespace SoldeNiaTools.Extras.Communicators
{
    /// <summary>A device adb is connected to; network devices go by their IP.</summary>
    public class Device
    {
        public Device(string serial) => Serial = serial;

        public string Serial { get; }
    }

    public static class ADB
    {
        /// <summary>The shell answer of a camera that is ready.</summary>
        public const string OUTPUT_RDY = "1";

        private static readonly HashSet<IPAddress> Connected = new HashSet<IPAddress>();

        /// <summary>Picks the first candidate path that exists.</summary>
        public static string FindBinary(List<string> candidatePaths) => candidatePaths.FirstOrDefault(File.Exists);

        public static IEnumerable<Device> Devices()
        {
            lock (Connected)
            {
                return Connected.Select(ip => new Device(ip.ToString())).ToList();
            }
        }

        public static bool EstablishConnection(IPAddress ip, int attempts = 1, int delayMs = 0)
        {
            for (var i = 0; i < attempts; i++)
            {
                if (i > 0)
                {
                    Thread.Sleep(delayMs);
                }

                if (CameraFolder.Exists(ip))
                {
                    lock (Connected)
                    {
                        Connected.Add(ip);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>Runs a shell command on the camera, connecting first, and returns its output lines (none when it is out of reach); the camera knows <c>getprop KEY</c>.</summary>
        public static string[] Shell(string cmd, IPAddress ip, int timeoutMs = 0)
        {
            if (!EstablishConnection(ip))
            {
                return new string[0];
            }

            var words = cmd.Split(new[] { ' ' }, 2);
            return new[] { words[0] == "getprop" && words.Length == 2 ? CameraFolder.GetProp(ip, words[1].Trim()) : words[0] + ": not found" };
        }

        /// <summary>Copies a file into a connected camera under the given relative name.</summary>
        public static bool Push(IPAddress ip, FileInfo file, string name)
        {
            if (IsConnected(ip))
            {
                CameraFolder.Receive(ip, file, name);
            }

            return IsConnected(ip);
        }

        /// <summary>Installs a full image on a connected camera.</summary>
        public static bool Sideload(IPAddress ip, FileInfo image)
        {
            if (IsConnected(ip))
            {
                CameraFolder.Install(ip, image);
            }

            return IsConnected(ip);
        }

        public static void Disconnect() => KillServer();

        public static void KillServer()
        {
            lock (Connected)
            {
                Connected.Clear();
            }
        }

        private static bool IsConnected(IPAddress ip)
        {
            lock (Connected)
            {
                return Connected.Contains(ip);
            }
        }
    }
}
