// Stand-in for the outside library's camera updater: hands folders, images, firmware and apps to the camera through the adb stand-in.
using System;
using System.IO;
using System.Linq;
using System.Net;
using SoldeNiaTools.Enums;
using SoldeNiaTools.Extras.Communicators;

namespace SoldeNiaTools.Extras.Updaters
{
    public static class RayfinUpdater
    {
        /// <summary>Sends every file of the folder, keeping the paths below it.</summary>
        public static void UpdateRayfinDir(string version, IPAddress ip, DirectoryInfo dir, bool isLast)
        {
            Connect(ip);
            foreach (var file in dir.GetFiles("*", SearchOption.AllDirectories))
            {
                Send(version, ip, file, file.FullName.Substring(dir.FullName.Length).TrimStart(Path.DirectorySeparatorChar));
            }

            Finish(isLast);
        }

        /// <summary>Installs a full image; the camera then reports the image's build.prop.</summary>
        public static void UpdateRayfin(string version, IPAddress ip, CameraType type, FileInfo image)
        {
            Connect(ip);
            Console.WriteLine(version + ": installing " + image.Name + " on " + type + " camera " + ip);
            if (!ADB.Sideload(ip, image))
            {
                throw new IOException("Lost " + ip + " while installing");
            }

            Finish(true);
        }

        public static void UpdateRayfinFirmware(string version, IPAddress ip, FileInfo firmware)
        {
            Connect(ip);
            Send(version, ip, firmware, firmware.Name);
        }

        public static void UpdateRayfinApp(string version, IPAddress ip, FileInfo app, bool isLast)
        {
            Connect(ip);
            Send(version, ip, app, app.Name);
            Finish(isLast);
        }

        private static void Connect(IPAddress ip)
        {
            if (!ADB.EstablishConnection(ip, 2, 250))
            {
                throw new IOException("Could not reach " + ip);
            }
        }

        private static void Send(string version, IPAddress ip, FileInfo file, string name)
        {
            Console.WriteLine(version + ": sending " + name + " to " + ip);
            if (!ADB.Push(ip, file, name))
            {
                throw new IOException("Lost " + ip + " while sending " + name);
            }
        }

        /// <summary>After the last target the camera is let go.</summary>
        private static void Finish(bool isLast)
        {
            if (isLast)
            {
                ADB.Disconnect();
            }
        }
    }
}
