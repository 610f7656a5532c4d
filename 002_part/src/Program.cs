/*
 * Console tool that picks a camera on the network and pushes update packages to it over ADB. Main
 * reads the version file, sorts the arguments into an IP address and package targets, and uses the
 * given IP if there is one. Otherwise ScanForDevices fills _devices from a zeroconf browse and a
 * scanner pass, and the user picks a row from the table drawn by Top. Each target is then sent to
 * the matching RayfinUpdater method, with extra camera-type and bootloader checks before a full
 * .rayfin image is installed. The static fields are shared state between the scan loop, the timer
 * callback and Main. Quit ends the process, so no code after a Quit call runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SoldeNiaTools;
using SoldeNiaTools.Communicators;
using SoldeNiaTools.Droid;
using SoldeNiaTools.Enums;
using SoldeNiaTools.Extras.Communicators;
using SoldeNiaTools.Extras.Updaters;
using SoldeNiaTools.Models;
using SoldeNiaTools.Networking;
using SoldeNiaTools.Zeroconf;
using Console = System.Console;
using Device = SoldeNiaTools.Extras.Communicators.Device;
using Timer = System.Timers.Timer;

internal sealed partial class CameraUpdater
{
    /// <summary>
    /// Win32 call used in Main to maximize the console window.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    /// <summary>
    /// Address given on the command line; when set, it is used directly and scanning is skipped.
    /// </summary>
    static IPAddress _ip = null;
    /// <summary>
    /// Address of the device that every update is sent to, whether it came from the command line,
    /// the scan table or manual entry.
    /// </summary>
    static IPAddress _superIp = null;
    /// <summary>
    /// Found devices, each paired with whether an ADB connection succeeded while its type was
    /// probed. Top shows a type only for rows where that flag is true, and Main refuses to select a
    /// row where it is false.
    /// </summary>
    static List<Tuple<CameraInfo, bool>> _devices = new List<Tuple<CameraInfo, bool>>();
    /// <summary>
    /// Set by GetIPsZero after its browse and by the timer; it ends both the spinner task and the
    /// scan loop in ScanForDevices.
    /// </summary>
    static bool _scanComplete = false;
    static bool _hasResults = false;
    const int WindowWidth = 80;
    /// <summary>
    /// Scan timeout of 30 seconds. Main sets it to fire once.
    /// </summary>
    static Timer _timer = new Timer(30 * 1000);
    /// <summary>
    /// Default value only; Main overwrites it with the contents of the version file at startup.
    /// </summary>
    static string _version = "Rayfin>";

    /// <summary>
    /// Centers s in a field of exactly size characters, cutting long text to size-3 characters plus
    /// "...". Example: Pad("abc", 10) gives offset (10-3)/2=3, PadRight(7) gives "abc    ", and
    /// PadLeft(10) gives "   abc    ". A 25-character name in a 19-wide field becomes its first 16
    /// characters plus "...".
    /// </summary>
    static string Pad(string s, int size)
    {
        s = s.Length > size ? s.Substring(0, size - 3) + "..." : s;
        if (string.IsNullOrEmpty(s)) {
            return new string(' ', size);
        }

        var offset = (size - s.Length) / 2;
        var pad = s.PadRight(size - offset);
        var pad2 = pad.PadLeft(size);
        return pad2;
    }

    /// <summary>
    /// Draws the selection table. Rows are numbered from 1, and the extra row Count+1 stands for
    /// manual IP entry, which matches the numbers Main accepts.
    /// </summary>
    private static void Top()
    {
        Console.ForegroundColor = ConsoleColor.Green;
        LineBreak();
        WriteCommand("Nº", "Name", "Type", "IP_ADDRESS");
        LineBreak();
        for (int i = 0; i < _devices.Count; i++) {
            WriteCommand((i + 1).ToString(), _devices[i].Item1.PreferredName, 
                _devices[i].Item2 ? _devices[i].Item1.CameraType.ToString() : "N/A",
                _devices[i].Item1.TCPAddress["IP_ADDRESS"]);
        }

        LineBreak();
        WriteCommand((_devices.Count + 1).ToString(), string.Empty, string.Empty, "Input Manually");
        LineBreak();
        Console.ForegroundColor = ConsoleColor.White;
    }

    private static void Quit()
    {
        Console.WriteLine("Press any key to exit...");
        Console.ReadKey();
        Environment.Exit(0);
    }

    /// <summary>
    /// Browses zeroconf services and keeps each distinct address that accepts a TCP connection on
    /// port 8888 and is not already an attached ADB device. It then probes each kept address's
    /// camera type over ADB.
    /// </summary>
    private static async Task<IEnumerable<Tuple<CameraInfo, bool>>> GetIPsZero()
    {
        var results = new List<Tuple<CameraInfo, bool>>();
        OnoBrowser onoBrowser = new OnoBrowser();
        var resolved = await Task.Run(() => onoBrowser.GetResolvedServices());
        // Marks the scan complete as soon as the browse returns, which stops the spinner and ends
        // the loop in ScanForDevices after this pass.
        _scanComplete = true;
        if (ADB.Devices().HasAny()) {
            ADB.KillServer();
        }
        await Task.Delay(1500).ConfigureAwait(false);
        Console.Write("s");
        foreach (var c in resolved) {
            Console.Write(".");
            // Skips services with no address and addresses already in the results, so each device
            // appears once.
            if (c.TCPAddress == null || results.Any(x => Equals(x.Item1.TCPAddress.Address, c.TCPAddress.Address))) {
                continue;
            }

            var ping = await new SubCTCPClient().ConnectAsync(new EthernetAddress(c.TCPAddress.Address, 8888, string.Empty));
            // ADB serials are compared with the IP string, so a device already attached by that
            // address is left out.
            if (ping && !ADB.Devices().Any(x => x.Serial == c.TCPAddress.Address.ToString())) {
                var getType = GetRayfinType(c.TCPAddress.Address);
                // A type already reported by the service is kept; the probed type only fills in
                // NONE.
                if (c.CameraType == CameraType.NONE) {
                    c.CameraType = getType.Item1;
                }

                results.Add(new Tuple<CameraInfo, bool>(c, getType.Item2));
            }
        }
        ADB.KillServer();
        return results;
    }

    internal static void Main(string[] args) {
        var currentExecutable = new FileInfo(Assembly.GetEntryAssembly().Location);
        // The version file must sit next to the executable; its text becomes _version and is
        // printed in the banner.
        _version = File.ReadAllText(currentExecutable.Directory.FullName + "\\RayfinUpdater.version");
        Console.WriteLine(_version + " " + FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion.ToLower());
        var targets = new List<FileSystemInfo>();

        ADB.FindBinary(new List<string>{
            @"Rayfin>.hex", 
            @"C:\Program Files\Oculus\Support\rayfin-updater\adb.exe"});
        if (args.Length < 1) {
            Console.WriteLine("No file or directory specified.");
            Quit();
        }

        // Sorts each argument: a parseable IP sets _ip (the last one wins), an existing directory
        // or file becomes a target, and any other path quits.
        foreach (var arg in args) {
            if (IPAddress.TryParse(arg, out var result)) {
                _ip = result;
            }
            else if (Directory.Exists(arg)) {
                var dir = new DirectoryInfo(arg);
                targets.Add(dir);
            }
            else {
                try {
                    Console.WriteLine("Is this a file? " + arg);
                    var info = new FileInfo(arg);
                    if (!info.Exists) {
                        throw new InvalidDataException("Given path does not exist!");
                    }

                    targets.Add(info);
                }
                catch (InvalidDataException e) {
                    Console.WriteLine("Input path is invalid: " + e.Message);
                    Quit();
                }
            }
        }

        ShowWindow(Process.GetCurrentProcess().MainWindowHandle, 3);
        _timer.AutoReset = false;
        // Ending the scan on timeout lets ScanForDevices return even if discovery stalls.
        _timer.Elapsed += delegate
        {
            _scanComplete = true;
        };
        Console.WriteLine("Looking for Rayfins" + _version + "...");
        if (_ip == null) {
            Console.WriteLine("No IP was given...");
            _timer.Start();
            ScanForDevices();

            // _hasResults can be true from the scanner even if the zeroconf browse found nothing.
            if (_hasResults) {
                Console.WriteLine();
                Top();
                Console.WriteLine();
                Console.WriteLine(string.Format("Select a device above or enter {0}:", _devices.Count + 1));
                var stringIndex = Console.ReadLine();
                if (int.TryParse(stringIndex, out var index)) {
                    // Valid choices are 1..Count for listed devices; Count+1 means typing an
                    // address.
                    if (index > 0 && index <= _devices.Count) {
                        if (IPAddress.TryParse(_devices[index - 1].Item1.TCPAddress["IP_ADDRESS"], out var address)) {
                            // Only devices that accepted an ADB connection during the probe can be
                            // chosen.
                            if (_devices[index - 1].Item2) {
                                _superIp = address;
                            }
                            else {
                                Console.WriteLine("Close out any other adb commands, disable wifi and then try again. You can also try sideloading");
                                Quit();
                            }
                        }
                        else {
                            Console.WriteLine("Invalid address shown.");
                            Quit();
                        }
                    }
                    else if (index == _devices.Count + 1) {
                        Console.WriteLine("Enter your device's IP address:");
                        try {
                            var ip = Console.ReadLine();
                            _superIp = IPAddress.Parse(ip);
                        }
                        catch (Exception) {
                            Console.WriteLine("Unable to parse given IP.s");
                            Quit();
                        }
                    }
                    else {
                        Console.WriteLine(string.Format("You must enter a number between 1 and {0}", _devices.Count + 1));
                        Quit();
                    }
                }
                else {
                    Console.WriteLine("You must enter a valid number.");
                    Quit();
                }
            }
            else {
                Thread.Sleep(1500);
                Console.WriteLine("No devices found.");
                Console.WriteLine("Enter a device IP manually:");
                try {
                    var manualIp = Console.ReadLine();
                    _superIp = IPAddress.Parse(manualIp);
                }
                catch (Exception) {
                    Console.WriteLine("No IP entered");
                    Quit();
                }
            }
        }
        else {
            _superIp = _ip;
            Console.WriteLine(string.Format("ADB was given {0} as the IP", _superIp));
        }

        foreach (FileSystemInfo target in targets) {
            if (target is null) {
                continue;
            }
            // isLast tells the directory and app updaters which target is the final one.
            bool isLast = target.Equals(targets.Last());
            bool manuallyTerminated = false;

            try {
                // Directories go to UpdateRayfinDir; files are dispatched by extension, compared
                // case-insensitively.
                if (target.GetType() == typeof(DirectoryInfo) && target.Exists) {
                    RayfinUpdater.UpdateRayfinDir(_version, _superIp, (DirectoryInfo)target, isLast);
                }
                else if (((FileInfo)target).Extension.Equals(".rayfin", StringComparison.InvariantCultureIgnoreCase)) {
                    var getType = GetRayfinType(_superIp);
                    // Reads the OS version string from build.prop inside the package; 12.7.0 maps
                    // to C10, 12.16.0 to C15, anything else to NONE.
                    var targetVersion = GetVersion((FileInfo)target, "ro.build.version.oculus.os.version_string=([^(\r\n]+)");
                    var getVersionType = targetVersion == "12.7.0" ? CameraType.C10 : targetVersion == "12.16.0" ? CameraType.C15 : CameraType.NONE;
                    // A package with no version string is treated as 12.7.0 for the rest of the
                    // update.
                    _version = string.IsNullOrEmpty(targetVersion) ? "12.7.0" : targetVersion;
                    // An unknown device type with a C15 package asks for confirmation, and any
                    // answer starting with y continues. A C15 device with a non-C15 package, or a
                    // C10 device with a C15 package, quits. Other combinations pass without a
                    // prompt.
                    if (getType.Item1 == CameraType.NONE && getVersionType == CameraType.C15) {
                        Console.WriteLine("Failed to determine current camera type. C15s may fail to update over WiFi due to an image bug. Proceed?: ");
                        if (!Console.ReadLine().StartsWith("y", StringComparison.InvariantCultureIgnoreCase)) {
                            Quit();
                        }
                    } else if (getType.Item1 == CameraType.C15 && getVersionType != getType.Item1 || getType.Item1 == CameraType.C10 && getVersionType == CameraType.C15) {
                        Console.WriteLine(string.Format("Mismatched camera type. Device is {0}", getType.Item1) + string.Format(" but full_rayfin was built for {0}", getVersionType) + ". Re-run a downgrade or contact support at support@subpixel.space");
                        Quit();
                    }
                    if (ADB.EstablishConnection(_superIp)) {
                        // A device must report a non-empty ro.serialno before a full image is
                        // installed.
                        if (string.IsNullOrEmpty(ADB.Shell("getprop ro.serialno", _superIp, 0).First().TrimEnd())) {
                            Console.WriteLine("Device has no serial number and cannot be safely updated.");
                            Quit();
                        }

                        var dev = ADB.Shell("getprop ro.boot.bootloader", _superIp, 0)?.First()?.TrimEnd();
                        if (string.IsNullOrEmpty(dev)) {
                            dev = "Unknown";
                        }

                        // Any non-empty bootloader value is classed as M01, and an empty one as
                        // EMMC. Example: a device reporting any bootloader string gives M01, and a
                        // package without ro.bootloader defaults to EMMC, so the mismatch quits.
                        var targetDev = dev == "Unknown" ? "EMMC" : "M01";
                        var targetBoot = GetVersion((FileInfo)target, "ro.bootloader=([^(\r\n]+)");
                        if (string.IsNullOrEmpty(targetBoot)) {
                            targetBoot = "EMMC";
                        }

                        if (targetDev != targetBoot) {
                            Console.WriteLine("Device type is: " + _version + "; prop value is " + targetDev + "; target type is: " + _version + "; prop value is " + targetBoot + "; do not try to update between world models!\nIt will brick the device!\nPress any key to exit");
                            Quit();
                        }
                    }
                    else {
                        Console.WriteLine(string.Format("Could not connect to {0} via ADB, is the Developer Mode option enabled in the proximity sensor settings, and authorized [AllowAlways] on the rayfin?", _superIp));
                        Quit();
                    }

                    // Set before the update call so an exception from UpdateRayfin is not reported
                    // as a generic file failure.
                    manuallyTerminated = true;
                    // The parameterless GetRayfinType probes _superIp again at this point.
                    RayfinUpdater.UpdateRayfin(_version, _superIp, GetRayfinType(), (FileInfo)target);
                    ADB.KillServer();
                }
                else if (((FileInfo)target).Extension.Equals(".rayfin_firmware", StringComparison.InvariantCultureIgnoreCase)) {
                    RayfinUpdater.UpdateRayfinFirmware(_version, _superIp, (FileInfo)target);
                }
                else if (((FileInfo)target).Extension.Equals(".rayfin_app", StringComparison.InvariantCultureIgnoreCase)) {
                    RayfinUpdater.UpdateRayfinApp(_version, _superIp, (FileInfo)target, isLast);
                }
                else {
                    Console.WriteLine("Unsupported extension: " + ((FileInfo) target).Extension);
                    // Throws after printing so the catch below also reports the failure for this
                    // target; the loop then moves on to the next target.
                    throw new InvalidDataException("Unsupported extension: " + ((FileInfo) target).Extension);
                }
            }
            catch (Exception e) {
                if (!manuallyTerminated) {
                    Console.WriteLine("Failed to update using given file. Last seen error: " + e.Message);
                }
            }
        }

        Quit();
    }

    /// <summary>
    /// Returns capture group 1 of the first build.prop entry, at any folder depth in the zip, whose
    /// text matches regex, or an empty string if none matches. The patterns used stop the capture
    /// at a '(' or a line break.
    /// </summary>
    static string GetVersion(FileInfo file, string regex)
    {
        using (ZipArchive z = ZipFile.Open(file.FullName, ZipArchiveMode.Read)) {
            foreach (ZipArchiveEntry zf in z.Entries) {
                if (zf.Name == "build.prop") {
                    StreamReader build = new StreamReader(zf.Open());
                    Match m = Regex.Match(build.ReadToEnd(), regex);
                    if (m.Success) {
                        return m.Groups[1].Value;
                    }
                }
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns the camera type from the device's ro.build.display.id (12.16.0 is C15, 12.7.0 is
    /// C10, anything else NONE) and whether the ADB connection succeeded. The ADB server is killed
    /// after every probe.
    /// </summary>
    static Tuple<CameraType, bool> GetRayfinType(IPAddress s)
    {
        CameraType type;
        bool showDrive = false;
        Console.Write(".");
        if (!ADB.EstablishConnection(s, 2, 250)) {//question a shell for the build id to determine camera type
            type = CameraType.NONE;
        }
        else {
            Console.Write(".");
            showDrive = true;
            string build = ADB.Shell("getprop ro.build.display.id", s, 1000).GetFirst<string>();
            type = build == "12.16.0" ? CameraType.C15 :
                build == "12.7.0" ? CameraType.C10 :
                CameraType.NONE;
        }

        ADB.KillServer();
        return new Tuple<CameraType, bool>(type, showDrive);
    }

    /// <summary>
    /// The type of the selected camera (_superIp), probed again over ADB.
    /// </summary>
    static CameraType GetRayfinType()
    {
        return GetRayfinType(_superIp).Item1;
    }

    private static void LineBreak()
    {
        Console.WriteLine(new string('-', WindowWidth));
    }

    private static void WriteCommand(params string[] columns)
    {
        // Splits the 80-character width evenly, leaving one character per column for separators.
        // With 4 columns, size is (80-4)/4=19, and each line is 1+4×20=81 characters.
        int size = (WindowWidth - columns.Length) / columns.Length;
        string line = "|";
        foreach (string column in columns) {
            line = line + Pad(column, size) + "|";
        }
        Console.WriteLine(line);
    }

    /// <summary>
    /// Runs discovery and blocks until it finishes. A background task draws a dot spinner every 300
    /// ms until _scanComplete is set, while this thread runs the zeroconf pass.
    /// </summary>
    private static void ScanForDevices()
    {
        var delayMs = 300;
        Task.Run(async () =>
        {
            while (!_scanComplete) {
                Console.Write("\r" + new string(' ', 31));
                Console.Write("\r");
                await Task.Delay(delayMs);
                Console.Write(".");
                await Task.Delay(delayMs);
                Console.Write(".");
                await Task.Delay(delayMs);
                Console.Write(".");
                await Task.Delay(delayMs);
            }
        });

        // GetIPsZero sets _scanComplete itself, so this loop normally makes one pass; the timer
        // covers a pass that never returns.
        while (_devices.Count < 1 && !_scanComplete) {
            if (!_scanComplete) {
                var results = GetIPsZero().Result;

                if (results.Count() > 0) {
                    _devices.AddRange(results);
                }
                if (_devices.Count > 0) {
                    _hasResults = true;
                }
            }

            Thread.Sleep(250);
        }
        _timer.Stop();

        // Second discovery pass. Addresses already found by zeroconf are removed from its list, so
        // only new ones are probed and added.
        var rayfins = RayfinScanner.GetRayfins().Result;
        if (rayfins.Count > 0) {
            _hasResults = true;
        }

        foreach (var x in _devices) {
            if (rayfins.Contains(x.Item1.TCPAddress.Address)) {
                rayfins.Remove(x.Item1.TCPAddress.Address);
            }
        }

        foreach (var r in rayfins) {
            Console.Write(".");
            var camClass = new CameraInfo {
                Name = "Rayfin_",
                TCPAddress = new EthernetAddress(r, 8888, string.Empty),
                CameraType = CameraType.NONE
            };
            Tuple<CameraType, bool> getType = GetRayfinType(r);
            // Only devices that accepted ADB get their probed type and a name built from
            // ro.oculus.product.name; others are listed with type NONE and the flag false.
            if (getType.Item2) {
                camClass.CameraType = getType.Item1;
                if (camClass.Name == "Rayfin_") {
                    string name = ADB.Shell("getprop ro.oculus.product.name", r, 1000).GetFirst<string>();
                    camClass.Name = "Rayfin_" + name;
                }
            }
            _devices.Add(new Tuple<CameraInfo, bool>(camClass, getType.Item2));
        }

        Thread.Sleep(500);
        // Drops ADB connections left by the probes before Main connects to the chosen device.
        ADB.Disconnect();
        ADB.KillServer();
        Console.Write('\n');
    }
}
