/*
 * Runs the updater as its own Mono process and checks what it prints and what it leaves in a
 * camera folder, one folder per camera IP. The environment variable CAMERA_STANDIN_DIR points the
 * updater at those folders. Each test writes the build.prop files it needs, makes the input files,
 * calls Run with the piped input and the arguments, and then checks the output and the files. A
 * new root folder is made for each test instance and deleted again in Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

/// <summary>
/// Runs CameraUpdater.exe as a user does (own process, stdin piped, stdout read) against a
/// camera stand-in folder made here: one sub-folder per camera IP with its build.prop.
/// </summary>
public sealed class UpdaterTests : IDisposable
{
    /// <summary>
    /// The build.prop texts of a C10 and a C15 camera, which differ in their display id and serial
    /// number.
    /// </summary>
    private const string C10 = "ro.build.display.id=12.7.0\nro.serialno=S1\nro.boot.bootloader=B1\n";
    private const string C15 = "ro.build.display.id=12.16.0\nro.serialno=S2\nro.boot.bootloader=B1\n";

    /// <summary>
    /// The build.prop texts packed into images; the C15 image gives its version under a different
    /// key from the C10 one.
    /// </summary>
    private const string Image = "ro.bootloader=M01\nro.build.display.id=12.7.1\nro.serialno=S9\n";
    private const string C15Image = "ro.build.version.oculus.os.version_string=12.16.0\nro.bootloader=M01\nro.serialno=S9\n";

    /// <summary>
    /// A GUID in the folder name keeps parallel or repeated runs from sharing camera folders.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "updater-" + Guid.NewGuid().ToString("N"));

    public UpdaterTests() => Directory.CreateDirectory(Cameras);

    private string Cameras => Path.Combine(_root, "cameras");

    public void Dispose() => Directory.Delete(_root, true);

    [Theory]
    [InlineData(C10, Image, "12.7.0: installing image.rayfin on C10 camera 127.0.0.2")]
    [InlineData(C15, C15Image, "12.16.0: installing image.rayfin on C15 camera 127.0.0.2")]
    public void FullImageIsCheckedThenInstalled(string buildProp, string image, string message)
    {
        var camera = Camera("127.0.0.2", buildProp);

        // An empty input means that nothing is answered on stdin, since the IP is given as an
        // argument.
        var output = Run(string.Empty, "127.0.0.2", ImageFile(image));

        Assert.Contains(message, output);
        // Installing an image replaces the camera's build.prop with the one inside the image.
        Assert.Equal(image, File.ReadAllText(Path.Combine(camera, "build.prop")));
    }

    [Theory]
    [InlineData("update.rayfin_firmware")]
    [InlineData("update.rayfin_app")]
    public void FirmwareAndAppAreSent(string name)
    {
        var camera = Camera("127.0.0.3", C10);

        Run(string.Empty, "127.0.0.3", NewFile(name));

        // NewFile writes each file's own name as its text, so equal text shows that the file was
        // copied whole.
        Assert.Equal(name, File.ReadAllText(Path.Combine(camera, name)));
    }

    [Fact]
    public void FolderIsSentWithItsLayout()
    {
        var camera = Camera("127.0.0.4", C10);
        // The folder argument is the parent folder of a.bin, which also holds the sub folder made
        // on the next line.
        var folder = Path.GetDirectoryName(NewFile(Path.Combine("folder", "a.bin")));
        NewFile(Path.Combine("folder", "sub", "b.bin"));

        // Here the folder comes before the IP, unlike the other calls, so the updater must accept
        // both orders.
        Run(string.Empty, folder, "127.0.0.4");

        Assert.True(File.Exists(Path.Combine(camera, "a.bin")));
        Assert.True(File.Exists(Path.Combine(camera, "sub", "b.bin")));
    }

    [Theory]
    [InlineData("1\n", "127.0.0.11", "Select a device above or enter 3:")]
    [InlineData("3\n127.0.0.12\n", "127.0.0.12", "Enter your device's IP address:")]
    [InlineData("4\n", null, "You must enter a number between 1 and 3")]
    [InlineData("x\n", null, "You must enter a valid number.")]
    public void ScanListsCamerasAndTakesTheChoice(string input, string updated, string text)
    {
        // The browser's camera answers the probe on 8888; the scanner's camera does not.
        Camera("127.0.0.11", C15);
        Camera("127.0.0.12", C10);
        var probe = new TcpListener(IPAddress.Parse("127.0.0.11"), 8888);
        probe.Start();
        string output;
        try
        {
            output = Run(input, NewFile("fw.rayfin_firmware"));
        }
        finally
        {
            probe.Stop();
        }

        // Row 1 is the camera that answers the probe, listed with its IP on both sides of its C15
        // type.
        Assert.Matches(@"\|\s+1\s+\|\s+127\.0\.0\.11\s+\|\s+C15\s+\|\s+127\.0\.0\.11\s+\|", output);
        Assert.Matches(@"\|\s+2\s+\|[^|]+\|\s+C10\s+\|\s+127\.0\.0\.12\s+\|", output);
        // The last row offers manual entry and leaves its IP and type columns empty.
        Assert.Matches(@"\|\s+3\s+\|\s+\|\s+\|\s+Input Manually\s+\|", output);
        Assert.Contains(text, output);
        foreach (var ip in new[] { "127.0.0.11", "127.0.0.12" })
        {
            // Only the camera that was chosen receives the firmware, and on an invalid choice none
            // does.
            Assert.Equal(ip == updated, File.Exists(Path.Combine(Cameras, ip, "fw.rayfin_firmware")));
        }
    }

    [Fact]
    public void NoCameraFoundLeadsToManualEntry()
    {
        // No camera folders exist here, so the scan finds nothing and the IP is read from stdin.
        var output = Run("127.0.0.13\n", NewFile("fw.rayfin_firmware"));

        Assert.Contains("No devices found.\nEnter a device IP manually:", output);
        Assert.Contains("Failed to update using given file. Last seen error: Could not reach 127.0.0.13", output);
    }

    [Theory]
    [InlineData(C15, "Mismatched camera type. Device is C15 but full_rayfin was built for NONE")]
    [InlineData("ro.build.display.id=12.7.0\nro.serialno=S1\n", "prop value is EMMC; target type is: 12.7.0; prop value is M01; do not try")]
    [InlineData("ro.build.display.id=12.7.0\nro.boot.bootloader=B1\n", "Device has no serial number and cannot be safely updated.")]
    [InlineData(null, "Could not connect to 127.0.0.5 via ADB")]
    public void ImageChecksStopBeforeInstalling(string camera, string message)
    {
        if (camera != null)
        {
            Camera("127.0.0.5", camera);
        }

        // The C10 image is used in every case, so the only thing that changes is what the camera
        // reports.
        var output = Run(string.Empty, "127.0.0.5", ImageFile(Image));

        Assert.Contains(message, output);
        Assert.DoesNotContain("installing", output);
        // No image file may reach the camera when a check fails.
        Assert.False(File.Exists(Path.Combine(Cameras, "127.0.0.5", "image.rayfin")));
    }

    [Theory]
    [InlineData(null, "No file or directory specified.")]
    [InlineData("missing.rayfin", "Input path is invalid: Given path does not exist!")]
    [InlineData("notes.txt", "Failed to update using given file. Last seen error: Unsupported extension: .txt")]
    public void BadArgumentsAreRefused(string name, string message)
    {
        Camera("127.0.0.6", C10);
        NewFile("notes.txt");

        // A null name runs the updater with no arguments at all.
        var output = name == null ? Run(string.Empty) : Run(string.Empty, "127.0.0.6", Path.Combine(_root, name));

        Assert.Contains(message, output);
        // The camera folder must still hold only its build.prop.
        Assert.Single(Directory.GetFiles(Path.Combine(Cameras, "127.0.0.6")));
    }

    private string Camera(string ip, string buildProp)
    {
        var folder = Path.Combine(Cameras, ip);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "build.prop"), buildProp);
        return folder;
    }

    /// <summary>A file under the test folder whose text is its own relative name.</summary>
    private string NewFile(string name)
    {
        var path = Path.Combine(_root, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, name);
        return path;
    }

    private string ImageFile(string buildProp)
    {
        var path = Path.Combine(_root, "image.rayfin");
        // The image is a zip archive whose only entry is system/build.prop, which contains the
        // given text.
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry("system/build.prop").Open()))
        {
            writer.Write(buildProp);
        }

        return path;
    }

    private string Run(string input, params string[] args)
    {
        // The build copies the exe, its version file and libuser32.dll.so here (xunit runs a shadow copy of the tests).
        var exe = Path.Combine(Path.GetDirectoryName(typeof(UpdaterTests).Assembly.Location), "CameraUpdater.exe");
        // Every argument is wrapped in double quotes so that paths with spaces stay whole.
        var start = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\"")))
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        // MONO_IOMAP asks Mono to map path case and separators.
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        start.EnvironmentVariables["CAMERA_STANDIN_DIR"] = Cameras;
        using (var process = Process.Start(start))
        {
            // Reading stdout starts before stdin is written, so a full output pipe cannot block
            // the process.
            var output = process.StandardOutput.ReadToEndAsync();
            process.StandardInput.Write(input);
            // Closing stdin means that any prompt left without an answer reads end of input
            // instead of waiting forever.
            process.StandardInput.Close();
            // A process still running after 30 s is killed, and the assert then reports the output
            // it printed.
            var ended = process.WaitForExit(30000);
            if (!ended)
            {
                process.Kill();
            }

            Assert.True(ended, "the updater did not end: " + output.Result);
            return output.Result;
        }
    }
}
