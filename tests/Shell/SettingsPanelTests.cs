/*
 * xUnit tests that build each settings panel's view model, join it to the shared camera link with
 * Joined, and connect. Each test then drives the panel's commands and checks with Expect the lines
 * the loopback camera received. ReplyAsync supplies camera answer lines and awaits a condition on
 * the view model, which shows that the answers reached the panel. Job03 registers its channels
 * with the setter directly instead of through Joined. Job12 answers over a local HTTP listener
 * instead of the camera link. Job14 needs no connection and reads dive log tags from a temporary
 * XML file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using SoldeNiaRayfinControl.Models;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Extras.Communicators;
using SoldeNiaTools.Interfaces;
using SoldeNiaTools.Models;
using SoldeNiaTools.Services;
using SoldeNiaTools.Settings;
using Xunit;
using DF = SoldeNiaRayfinControl.Properties.DF;

/// <summary>
/// The settings panels as MainViewModel joins them: the panels share a selectable communicator
/// over a TCP client linked to a loopback camera, and a property setter routes its replies.
/// </summary>
public sealed class SettingsPanelTests : LinkedPanels
{
    [Fact]
    public async Task Job01_TriggerBoxBurstStartStop()
    {
        // The burst start and stop commands are executed back to back without waiting for any
        // camera reply, and both requests are still expected.
        var vm = Joined(new BurstCaptureViewModel(_link, null, null));
        await ConnectAsync();
        vm.StartBurstCmd.Execute(null);
        vm.StopBurstCmd.Execute(null);
        Expect(DF.BRS_REQ, DF.BRF_REQ);
    }

    [Fact]
    public async Task Job02_StillAndBurstSettings()
    {
        var vm = Joined(new BurstSettingsViewModel(_link, null, null, Inline));
        await ConnectAsync();
        // On connecting, the panel asks the camera for its resolutions before anything else is
        // expected.
        Expect("get_resolutions");
        // The reply lists are comma separated, so two JPEG entries and one raw entry are expected
        // here.
        await ReplyAsync(() => vm.JPEGResolutions.Count == 2 && vm.RawResolutions.Count == 1,
            "JPEGResolutions=4000x3000, 1920x1080", "RawResolutions=4000x3000");
        Assert.Equal(new[] { "4000x3000", "1920x1080" }, vm.JPEGResolutions);

        vm.BurstName = "dive"; vm.BurstNameChangedCmd.Execute(null);
        vm.StillName = "still"; vm.StillNameChangedCmd.Execute(null);
        // The expected command later shows these directories with the backslash removed, so a\b is
        // sent as ab.
        vm.BurstDirectory = @"a\b"; vm.SetBurstDirectoryCmd.Execute(null);
        vm.StillsDirectory = @"c\d"; vm.SetStillsDirectoryCmd.Execute(null);
        vm.JPEGResolution = vm.JPEGResolutions[1]; vm.JpegResolutionCmd.Execute(null);
        vm.RawResolutionCmd.Execute("4000x3000");
        vm.UpdateBurstRateCmd.Execute(3);
        vm.UpdateJPEGQualityCmd.Execute(90);
        vm.UpdateMaxFilesPerDirectoryCmd.Execute(500);
        // Only the first word of the chosen format is expected in the command, so Raw 12MP goes
        // out as set_resolutions Raw.
        vm.ImageFormatCmd.Execute("Raw 12MP");
        Expect("set_burst_name dive", "set_still_name still", "set_burst_directory ab", "set_stills_directory cd",
            "set_jpeg_resolution 1920x1080", "set_raw_resolution 4000x3000", "set_burst_rate 3", "set_jpeg_quality 90",
            "set_max_files 500", "set_resolutions Raw");
        // With a raw format chosen, the JPEG resolution list is hidden.
        Assert.False(vm.ShowJpgResolutions);
        vm.ImageFormat = vm.ImageFormats[0];
        Assert.Equal("Raw", vm.ImageFormat);

        // Rate 0 keeps start and stop disabled, and 1000 files the up step; the camera's rate enables them.
        vm.StartBurstCmd.Execute(null);
        vm.MaxFilesUpCmd.Execute(null);
        Assert.Null(vm.IsBursting);
        // A null from Next(300) shows that neither disabled command reached the camera.
        Assert.Null(_cam.Next(300));
        // The burst rate comes from the camera's answer, and a nonzero rate enables the start
        // command.
        await ReplyAsync(() => vm.BurstRate == 2, "BurstRate=2");
        vm.StartBurstCmd.Execute(null);
        Assert.True(vm.IsBursting);
        vm.StopBurstCmd.Execute(null);
        Assert.False(vm.IsBursting);
        Expect("start_burst", "stop_burst");
    }

    [Fact]
    public async Task Job03_ExpansionChannelsOnOffByTheirIds()
    {
        var ids = new[] { "222090109", "222091044", "222091068", "222091060" };
        var channels = ids.Select(id => new ChannelViewModel(null, _link, id, false)).ToArray();
        // The setter maps each channel to its own id, so an answer named IsOn plus an id reaches
        // only that channel.
        foreach (var c in channels) { _setter.ReactiveObjects.Add(c); _setter.AppendPropertyName.Add(c, c.Id); }
        await ConnectAsync();
        foreach (var c in channels) c.OnCmd.Execute(null);
        channels[0].OffCmd.Execute(null); // off while off: disabled
        // Every channel sends an on request carrying its own id, and the disabled off command adds
        // nothing.
        Expect(ids.Select(id => "IsOn" + id + "=True").ToArray());
        await ReplyAsync(() => channels[2].IsOn, "IsOn" + ids[2] + "=True");
        // Sending on does not set IsOn; only the channel named in the camera's answer has turned
        // on.
        Assert.False(channels[0].IsOn || channels[1].IsOn || channels[3].IsOn);
        channels[2].OnCmd.Execute(null); // on while on: disabled
        channels[2].OffCmd.Execute(null);
        Expect("IsOn" + ids[2] + "=False");
    }

    [Fact]
    public async Task Job04_CameraClock()
    {
        var vm = Joined(new ClockSyncViewModel(_link, null, null, null));
        await ConnectAsync();
        // The zone list holds one entry for each time zone the system knows.
        Assert.Equal(TimeZoneInfo.GetSystemTimeZones().Count, vm.TimeZones.Count);

        vm.NtpServer = "127.0.0.1";
        vm.EnableNTPCmd.Execute(null);
        // Enabling NTP sends the server first and then the clock mode the panel holds.
        Expect("Clock/ntpServer=127.0.0.1", "Clock/mode=" + vm.ClockModeToSet);

        vm.SetTimeCmd.Execute(null);
        // The time is sent in local time to the second, so the test parses it back and allows 5 s
        // of difference from now.
        var sent = DateTime.ParseExact(_cam.Next().Substring("Clock/time=".Length), "yyyy-MM-ddTHH:mm:ss", null);
        Assert.True(Math.Abs((DateTime.Now - sent).TotalSeconds) < 5);

        // No zone chosen: the PC's own zone; a chosen zone is sent by its id.
        vm.SetTimeZoneCmd.Execute(null);
        Expect("Clock/timezone=" + TimeZoneInfo.Local.Id);
        vm.TimeZoneToSet = new KeyValuePair<string, string>("UTC", "Coordinated Universal Time");
        vm.SetTimeZoneCmd.Execute(null);
        Expect("Clock/timezone=UTC");

        vm.NtpClockDriftThreshold = 500;
        vm.DriftThresholdChangedCmd.Execute(null);
        Expect("Clock/driftThreshold=500");

        // Drift and time zone are read from the camera's answers, with the drift as a float.
        await ReplyAsync(() => vm.NtpClockDrift == 1.5f && vm.TimeZone == "UTC", "NtpClockDrift=1.5", "TimeZone=UTC");
    }

    // Its constructor reads Assembly.GetEntryAssembly(), which is null in xunit's app domain under
    // Mono; this passes with "appDomain": "denied" in xunit.runner.json.
    [Fact]
    public async Task Job05_DeviceStatusValuesOnlineAndStorageKey()
    {
        var folder = "222069594";
        _cam.Reply = line => line == "GET:REGISTRY:ROM:0:DIRECTORY" ? "KEY42" : line.StartsWith("RegistryGet") ? "ROM-7" : null;
        var vm = Joined(new DeviceStatusViewModel(_link, null, null, null));
        await ConnectAsync();

        // Scaling: CPU tenths, current hundredths, wattage from voltage and the scaled current.
        await ReplyAsync(() => vm.Voltage == 12f && vm.MAC == "AB:CD",
            "CPUTemp=453.4", "CurrentDraw=250", "BatteryLevel=80", "MAC=ab:cd", "Voltage=12");
        // A raw 453.4 is expected as 45.3, and 250 as 2.5.
        Assert.Equal(45.3f, vm.CPUTemp);
        Assert.Equal(2.5f, vm.CurrentDraw);
        // The comparison allows for float rounding by checking only four decimal places.
        Assert.Equal(0.03f, vm.Wattage, 4);
        Assert.Equal("80" + "222069519", vm.BatteryLevel);
        // The address shown is taken from the TCP client the link uses.
        Assert.Equal(_tcp.Address.ToString(), vm.Address);

        // 5 s after connecting: the storage key is asked for and logged.
        Assert.Equal("GET:REGISTRY:ROM:0:DIRECTORY", _cam.WaitFor(l => l.StartsWith("GET:"), 8000));
        Assert.Equal("RegistryGet.aspx?registry=ROM.0.DIRECTORY", _cam.Next());
        // The log file is named after the key KEY42 and lies in a folder under the current
        // directory.
        var log = Path.GetFullPath(Path.Combine(folder, "KEY42.txt"));
        // The file is written asynchronously, so the test polls up to 100 times at 20 ms each,
        // which is about 2 s.
        for (var i = 0; i < 100 && !File.Exists(log); i++) await Task.Delay(20);
        Assert.Contains("Storage Key: ROM-7", File.ReadAllText(log));
        // Deleting the log means a later run cannot pass because of a leftover file.
        File.Delete(log);
    }

    [Fact]
    public async Task Job06_EventLog()
    {
        var vm = Joined(new EventLogViewModel(_link, null, null, null));
        await ConnectAsync();
        // On connecting, the panel asks for the project name and then the project directory.
        Expect("PTname?", "PTdir?");
        vm.EventTitle = "Start";
        vm.LogEvent.Execute(null);
        // With no description entered, the sent event is the title followed directly by the
        // What_Happened prefix.
        Expect("Event=StartWhat_Happened%3A%20");
        vm.ProjectName = "Reef 4";
        vm.SetProjectNameCmd.Execute(null);
        // The expected command shows the leading slashes and space stripped, so only survey is
        // sent.
        vm.ProjectDirectory = @"/\ survey";
        vm.SetProjectDirCmd.Execute(null);
        vm.EventTitle = "Wreck";
        // A description that already starts with the prefix is sent after the title unchanged, and
        // the prefix is not added a second time.
        vm.EventDescription = "What_Happened%3A%20hull";
        vm.LogEvent.Execute(null);
        Expect("PTname=Reef 4", "PTdir=survey", "Event=WreckWhat_Happened%3A%20hull");
        await ReplyAsync(() => vm.IsRecording, "IsRecording=True");
    }

    [Fact]
    public async Task Job07_ExpansionPortRefresh()
    {
        var vm = Joined(new ExpansionPortViewModel(null, _link));
        await ConnectAsync();
        vm.RefreshCmd.Execute(null);
        Expect("ExpansionPortType?");
        // The port type is only updated from the camera's answer, never from the refresh command
        // itself.
        await ReplyAsync(() => vm.ExpansionPortType == "LaserCross", "ExpansionPortType=LaserCross");
    }

    [Fact]
    public async Task Job08_Focus()
    {
        var vm = Joined(new FocusViewModel(_link));
        await ConnectAsync();
        vm.AutoFocusCmd.Execute(null);
        Expect("/Device/{RayProductName}/Media/Operation.auto_focus");
        // IsFocused turns true once the camera reports the auto focus state as Completed.
        await ReplyAsync(() => vm.IsFocused, "AutoFocusState=Completed");

        // A new auto focus clears the state, so the same answer counts again; manual focus counts too.
        vm.AutoFocusCmd.Execute("center");
        Assert.False(vm.IsFocused);
        Expect("/Device/{RayProductName}/Media/Operation.auto_focus=center");
        // Turning manual focus on sets IsFocused at once and sends focus_mode=manual, which is the
        // first line of the Expect below.
        vm.ToggleFocusCmd.Execute(true);
        Assert.True(vm.IsFocused);
        await ReplyAsync(() => vm.AutoFocusState == "Completed", "AutoFocusState=Completed");

        // Near and far step the distance from its maximum, 15.
        vm.FocusNearCmd.Execute(null);
        // Near steps 15 down to 14.9, and far then steps it back up to the maximum of 15.
        vm.FocusFarCmd.Execute(null);
        vm.ToggleFocusCmd.Execute(false);
        Expect("/Device/{RayProductName}/Media/Operation.focus_mode=manual", "/Device/{RayProductName}/Media/Operation.trans_zoom=14.9",
            "/Device/{RayProductName}/Media/Operation.trans_zoom=15", "/Device/{RayProductName}/Media/Operation.focus_mode=auto");
        Assert.False(vm.IsManualFocus);
        // Returning to auto focus leaves IsFocused true and clears IsManualFocus.
        Assert.True(vm.IsFocused);
    }

    [Fact]
    public async Task Job09_MotionSensorOrientation()
    {
        var vm = Joined(new ImuOrientationViewModel(_link));
        await ConnectAsync();
        vm.HorizontalCmd.Execute(null);
        vm.VerticalCmd.Execute(null);
        vm.ResetIMUCmd.Execute(null);
        vm.IMUZero = "12";
        vm.IMUZeroCmd.Execute(null);
        // The zero command builds a lower-case rc expression that contains the entered value 12;
        // the other three use RC.
        Expect("RC=SoldeNiaHorizontal", "RC=SubCVXR", "RC=SubCIMUReset", "rc=ShallowMountingAngle(12 + ShallowMountingAngle(-1))");
    }

    [Fact]
    public async Task Job10_Laser()
    {
        var vm = Joined(new LaserControlViewModel(_link, null, null, null));
        await ConnectAsync();
        vm.LaserOnCmd.Execute(null);
        // IsLaserOn changes as soon as the command runs, without waiting for a camera reply.
        Assert.True(vm.IsLaserOn);
        vm.InvertTtlCmd.Execute(null);
        vm.LaserBrightness = 70;
        vm.LaserBrightnessCmd.Execute(null);
        // The send command passes its argument to the camera as it is.
        vm.SendCmd.Execute("raw text");
        vm.LaserOffCmd.Execute(null);
        Expect("IsLaserOn=True", "InvertTtl=True", "LaserBrightness=70", "raw text", "IsLaserOn=False");
        Assert.False(vm.IsLaserOn);
        await ReplyAsync(() => vm.AttachedAuxDevice == "Cross", "AttachedAuxDevice=Cross");
    }

    [Fact]
    public async Task Job11_NasSettingsAndMount()
    {
        var vm = Joined(new NasSettingsViewModel(_link, null));
        await ConnectAsync();
        vm.NasIP = "10.0.0.9"; vm.NasIPCmd.Execute(null);
        vm.NasPath = "/share"; vm.NasPathCmd.Execute(null);
        vm.NasProtocol = "smb"; vm.NasProtocolCmd.Execute(null);
        vm.NasSecurity = true; vm.NasSecurityCmd.Execute(null);
        vm.NasUsername = "diver"; vm.UsernameCmd.Execute(null);
        vm.NasPassword = "pw"; vm.PasswordCmd.Execute(null);
        // Each NAS field goes out only when its own command runs, in the order the commands were
        // executed.
        Expect("NasIP=10.0.0.9", "NasPath=/share", "NasProtocol=smb", "NasSecurity=True", "NasUsername=diver", "NasPassword=pw");

        vm.ToggleConnectionCmd.Execute(null);
        Expect("NasMount=True");
        // While the mount is pending, the toggle button stays disabled until the camera reports
        // Mounted.
        Assert.Equal("Mounting", vm.NasStatus);
        Assert.False(vm.ButtonEnabled);
        await ReplyAsync(() => vm.NasStatus == "Mounted" && vm.ButtonEnabled, "NasStatus=Mounted");
        vm.ToggleConnectionCmd.Execute(null);
        Expect("NasMount=False");
        Assert.Equal("Unmounting", vm.NasStatus);
        // A camera answer of None for the NAS address empties the field.
        await ReplyAsync(() => vm.NasIP == string.Empty, "NasIP=None");
    }

    [Fact]
    public async Task Job12_NetworkSettingsReadOnConnect()
    {
        // The port is taken from the configured port text once its colons and slashes are trimmed.
        var port = int.Parse(DF.NET_TARGET_PORT.Trim(':', '/'));
        using var http = new HttpListener();
        http.Prefixes.Add($"{DF.NET_TARGET_PROTOCOL}127.0.0.1:{port}/");
        http.Start();
        // The listener answers the first request with fixed network settings and returns its
        // method and path for the later checks.
        var asked = http.GetContextAsync().ContinueWith(t =>
        {
            var ctx = t.Result;
            var body = Encoding.UTF8.GetBytes("{\"IPAddress\":\"10.1.1.5\",\"Gateway\":\"10.1.1.1\",\"DNS1\":\"10.1.1.2\",\"DNS2\":\"\",\"IsStatic\":\"true\",\"SubnetMask\":\"255.255.255.0\"}");
            ctx.Response.ContentType = "application/json";
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
            return ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath;
        });
        // This panel is built on the TCP client itself and is not joined to the setter, since its
        // data comes over HTTP.
        var vm = new NetworkSettingsViewModel(_tcp, null);
        await ConnectAsync();
        // The wait for the HTTP request is limited to 5 s, so the test fails instead of hanging.
        Assert.Same(asked, await Task.WhenAny(asked, Task.Delay(5000)));
        Assert.Equal("GET /" + DF.API_PATH + DF.CONFIG_PATH, await asked);
        // The JSON is applied asynchronously, so the test polls up to about 2 s for the last field
        // to arrive.
        for (var i = 0; i < 100 && vm.SubnetMask == null; i++) await Task.Delay(20);
        Assert.Equal(new[] { "10.1.1.5", "10.1.1.1", "10.1.1.2", "", "255.255.255.0" }, new[] { vm.IPAddress, vm.Gateway, vm.DNS1, vm.DNS2, vm.SubnetMask });
        // The string "true" in the JSON becomes a true IsStatic.
        Assert.True(vm.IsStatic);
    }

    [Fact]
    public async Task Job13_CameraLogging()
    {
        var vm = Joined(new LoggingViewModel(_link));
        await ConnectAsync();
        vm.StopLoggingCmd.Execute(null); // not logging: stop is disabled
        vm.StartLoggingCmd.Execute(null);
        Expect("222092451");
        await ReplyAsync(() => vm.IsLogging && vm.LoggingFrequency == 10, "IsLogging=True", "LoggingFrequency=10");
        vm.StartLoggingCmd.Execute(null); // logging: start is disabled
        vm.StopLoggingCmd.Execute(null);
        // Stop is enabled once the camera reports logging, and it sends the registry print control
        // request.
        Expect("GET:REGISTRY:DEBUG:PRINT_CONTROL");
    }

    [Fact]
    public void Job14_DiveLogTagsFromTheLoader()
    {
        // A fresh temporary XML file keeps this test apart from other runs and from any stored
        // settings.
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        // The tags are written under the dive log tags name as a single text, one tag per line
        // with the name before the equals sign.
        new SubCXDoc(file, append: false).Update(DF.DIVE_LOG_TAGS_FILE_NAME,
            "Fish=<Reference=R1 Description Id = T1; Reference=x\nRock=plain");
        var settings = new DiveLogSettings(new SubCXDoc(file, append: false), "DiveLog", null, null, null,
            tagsLoader: new TagLoader(new SubCXDoc(file, append: false)));
        // The expected tags show that Fish's description is built from the R1 reference and the T1
        // id, while the plain Rock line gives a blank description.
        Assert.Equal(new[] { "Fish:R1 T1>", "Rock: >" }, settings.Tags.Select(t => t.Name + ":" + t.Description));
        File.Delete(file);
    }
}
