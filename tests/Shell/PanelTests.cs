/*
 * Runs the pan-tilt, recording, stream, serial-device, strobe and video-output panels against a
 * loopback camera over the shared TCP link. The tests check the exact lines each command sends and
 * how replies change panel state. The pan-tilt head tests script the camera's answers through
 * Reply, so each framed character can be echoed right or wrong to trace the retry and give-up
 * paths. Settings-backed panels share one XML file per test, and a second panel built on it shows
 * what the first one saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using SoldeNiaRayfinControl.Models;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Extras.Communicators;
using SoldeNiaTools.Interfaces;
using SoldeNiaTools.Messaging.Models;
using SoldeNiaTools.Models;
using SoldeNiaTools.Services;
using SoldeNiaTools.Settings;
using Xunit;

/// <summary>
/// The pan-tilt, recording, stream, serial, strobe and video panels as MainViewModel joins them:
/// a selectable communicator over a TCP client linked to a loopback camera, a property setter
/// routing the camera's "Name=value" replies, settings in an XML file.
/// </summary>
public sealed class PanelTests : LinkedPanels
{
    /// <summary>
    /// The prefix each move character is framed with. The head's answer swaps it for #P followed by
    /// the same character.
    /// </summary>
    private const string Head = "#P2301616A";
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own file, which Dispose
    /// deletes.
    /// </summary>
    private readonly string _settingsFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

    public override void Dispose()
    {
        base.Dispose();
        File.Delete(_settingsFile);
    }

    /// <summary>
    /// Each call opens the same file anew, so a panel built later reads what an earlier one saved.
    /// </summary>
    private SubCXDoc Settings() => new SubCXDoc(_settingsFile, append: false);

    /// <summary>
    /// One line per character: ExpectHead("SP") expects Head plus S, then Head plus P.
    /// </summary>
    private void ExpectHead(string command) => Expect(command.Select(c => Head + c).ToArray());

    [Fact]
    public async Task Job01_PanTiltPanelMoves()
    {
        var vm = Joined(new PanTiltControlViewModel(_link));
        await ConnectAsync();
        vm.PanLeftCmd.Execute(null);
        Expect("PanLeft");
        vm.StopPanCmd.Execute(null);
        Expect("StopPan");
        vm.TiltDownCmd.Execute(null);
        Expect("TiltDown");
        vm.StopCmd.Execute(null);
        Expect("Stop");
        vm.PanGotoCmd.Execute(90);
        Expect("Pan=90");
        vm.TiltGotoCmd.Execute(45);
        Expect("Tilt=45");
        // The panel is joined, so the camera's replies set Pan and Tilt through the setter.
        await ReplyAsync(() => vm.Pan == 90 && vm.Tilt == 45, "Pan=90", "Tilt=45");
    }

    /// <summary>The head answers its config and echoes each framed character ("#PL" for 'L').</summary>
    private static Func<string, string> Answering(Func<bool> wrongNow = null) => line =>
        line.StartsWith("Config") ? "Config=1"
        : !line.StartsWith(Head) ? null
        : wrongNow?.Invoke() == true ? "#P?" : "#P" + line.Substring(Head.Length);

    [Fact]
    public async Task Job02_PanTiltHeadWithSettings()
    {
        // True for the next echo only, because reading it also clears it.
        var wrongOnce = false;
        _cam.Reply = Answering(() =>
        {
            var wrong = wrongOnce;
            wrongOnce = false;
            return wrong;
        });
        var pt = new PanTiltSettings(_link, Settings(), Inline, "pt");
        var vm = new PanTiltViewModel(pt, Settings(), "pt");
        await ConnectAsync();
        // Moves stay disabled until the head has answered its config query.
        Assert.False(vm.PanLeftCmd.CanExecute(null));
        vm.ConnectCmd.Execute(null);
        Expect("Config?");
        Until(() => vm.PTConnected);

        // Limits in degrees become sub-units (1..359 onto 8..954), sent as 3-digit configs.
        vm.PanMaxAngle = 180;
        // Worked through: 8 + (180 − 1) × 946 / 358 = 481. For 0 degrees, 8 − 946 / 358 ≈ 5.4, and
        // the tilt minimum becomes 5.
        Expect("Config:481");
        vm.TiltMinAngle = 0;
        Expect("Config:005");
        Assert.Equal(481, pt.PanMaxSubAngle);
        Assert.Equal(5, pt.TiltMinSubAngle);

        // Speeds must stay below their maxima (32); the tilt pair now mirrors the pan pair.
        vm.PanROT = 40;
        // The out-of-range 40 leaves the pan speed at 30, the same value Reset restores below.
        Assert.Equal(30, vm.PanROT);
        vm.PanROT = 31;
        vm.TiltROT = 31;
        Assert.Equal(31, pt.PanROT);
        Assert.Equal(31, pt.TiltROT);
        // Setting both speeds to 31 leaves the tilt maximum at 32.
        Assert.Equal(32, vm.TiltMaxROT);

        // A move goes character by character; a wrong echo makes the character go again.
        wrongOnce = true;
        vm.PanLeftCmd.Execute(null);
        Assert.Equal(MotionState.PanLeft, pt.State);
        Assert.False(vm.PanRightCmd.CanExecute(null));
        Assert.True(vm.StopCmd.CanExecute(null));
        // L goes twice because its first echo was wrong, then the speed 31 goes as two characters.
        ExpectHead("LL31");
        // Pan right is enabled again once the whole sequence has been echoed.
        Until(() => vm.PanRightCmd.CanExecute(null));

        vm.IsTilt = true;
        vm.GotoCmd.Execute(90);
        Assert.Equal(90, vm.TiltPosition);
        // T, then 243: on the same scale, 90 degrees is 8 + 89 × 946 / 358 ≈ 243.
        ExpectHead("T243");
        vm.StopPanCmd.Execute(null);
        // Stopping only the pan leaves the tilt goto running, so the state reads GoingTo.
        Assert.Equal(MotionState.GoingTo, pt.State);
        ExpectHead("SP");
        vm.StopCmd.Execute(null);
        Assert.Equal(MotionState.Stopped, pt.State);
        ExpectHead("S");

        vm.ResetCmd.Execute(null);
        // Reset sends the pan maximum and tilt minimum back to 954 and 008, the two ends of the
        // range.
        Expect("Config:954", "Config:008");
        Assert.Equal(30, vm.PanROT);
        Assert.Equal(954, pt.PanMaxSubAngle);

        await _tcp.DisconnectAsync();
        // Dropping the TCP link disconnects the head.
        Until(() => !vm.PTConnected);
    }

    [Fact]
    public async Task PanTiltHeadSilentOrGarbled()
    {
        var answer = false;
        // Framed characters are always echoed wrong here. Config queries go unanswered until
        // answer is set, after which Answering replies Config=1.
        _cam.Reply = line => line.StartsWith(Head) ? "#P?" : answer ? Answering()(line) : null;
        var pt = new PanTiltSettings(_link, Settings(), Inline, "pt");
        var vm = new PanTiltViewModel(pt, Settings(), "pt");
        NotifyEventArgs notice = null;
        vm.Notify += (_, e) => notice = e;
        await ConnectAsync();

        // A silent head is asked three times and stays disconnected.
        pt.ShouldConnect = true;
        // Three tries and then the head gives up; the pause shows that no later try connects it.
        Expect("Config?", "Config?", "Config?");
        Thread.Sleep(600);
        Assert.False(vm.PTConnected);

        answer = true;
        // Clearing ShouldConnect and setting it again starts a fresh attempt.
        pt.ShouldConnect = false;
        pt.ShouldConnect = true;
        Expect("Config?");
        Until(() => vm.PTConnected);

        // A character echoed wrong six times gives up the move with an error notice.
        vm.TiltUpCmd.Execute(null);
        // The first character is tried six times, every echo wrong, and nothing after it is sent.
        ExpectHead("UUUUUU");
        Until(() => notice != null);
        Assert.Equal(MessageTypes.Error, notice.MessageType);
        Assert.Null(_cam.Next(400));

        // Echoed right on the last try, the character counts and the next one goes.
        var wrong = 5;
        notice = null;
        // wrong-- > 0 holds while wrong runs from 5 down to 1, so the first five echoes are wrong
        // and the sixth is right.
        _cam.Reply = Answering(() => wrong-- > 0);
        vm.StopPanCmd.Execute(null);
        // Six S lines go out, the last one echoed right, then P follows and no error notice is
        // raised.
        ExpectHead("SSSSSSP");
        Assert.Null(_cam.Next(400));
        Assert.Null(notice);
    }

    [Fact]
    public async Task Job03_RecordingSettings()
    {
        var vm = Joined(new RecordingSettingsViewModel(_link, null, null, Inline));
        await ConnectAsync();
        // Eight queries go out on connect, in this order.
        Expect("Encoders?", "Encoder?", "Preset?", "DiskSpaceRemainingGB?", "MaxFileDuration?", "MaxFileSize?", "VideosDirectory?", "VideoName?");
        // The encoder list is split at commas and trimmed. 90 GB lasting 40 hours is 2.25 GB an
        // hour before any preset is chosen.
        await ReplyAsync(() => vm.Encoders.Count == 2 && vm.RecordingTimeRemaining == "40:00:00", "Encoders=h264, h265", "DiskSpaceRemainingGB=90");
        Assert.Equal("h265", vm.Encoders[1]);

        vm.QualityHDCmd.Execute(null);
        Expect("Preset=_1080p30");
        // The HD preset gives 10 hours for the same 90 GB, which is 9 GB an hour.
        Assert.Equal("10:00:00", vm.RecordingTimeRemaining);
        vm.Quality4KCmd.Execute(null);
        Expect("Preset=_2160p30");
        // The 4K preset gives 3 h 20 min, which is 27 GB an hour, three times the HD rate.
        Assert.Equal("3:20:00", vm.RecordingTimeRemaining);

        vm.VideoEncoderCmd.Execute("h265");
        Expect("Encoder=h265");
        Assert.Equal("h265", vm.Encoder);
        vm.MaxFileDuration = TimeSpan.FromMinutes(10);
        // Duration and size are stored first and go out only through their commands, the duration
        // as hh:mm:ss.
        vm.FileDurationCmd.Execute(null);
        vm.MaxFileSize = 4000;
        vm.FileSizeCmd.Execute(null);
        Expect("MaxFileDuration=00:10:00", "MaxFileSize=4000");
    }

    [Fact]
    public async Task Job04_StreamQualityPresets()
    {
        var vm = Joined(new RtspStreamViewModel(_link, null));
        await ConnectAsync();
        vm.HighCmd.Execute(null);
        vm.LowCmd.Execute(null);
        // Each preset goes out as one line with its resolution and bitrate.
        Expect("videorecordquality set resolution:3840x2160 bitrate:16000", "videorecordquality set resolution:640x480 bitrate:1000");

        // The camera's reported preset is applied the same way; other names send nothing.
        await _cam.SendAsync("RtspResolution=Medium");
        // Medium reported by the camera is applied like a preset, at 1280x720 and 4000, between
        // the low and high presets.
        Expect("videorecordquality set resolution:1280x720 bitrate:4000");
        vm.RtspResolution = "Ultra";
        // An unknown name sends nothing and keeps the bitrate set by Medium.
        Assert.Null(_cam.Next(300));
        Assert.Equal(4000, vm.RtspBitrate);
    }

    [Fact]
    public void Job06_SerialAddressList()
    {
        // MainViewModel's "as" cast hands over no serial link: the list still works.
        var vm = new SerialAddressViewModel(Settings(), null, Inline);
        // The repeated cam1.local and the blank entry are not stored.
        foreach (var address in new[] { "cam1.local", "10.0.0.5", "cam1.local", " ", "10.0.0.6" }) vm.AddAddressCmd.Execute(address);
        vm.RemoveAddressCmd.Execute("10.0.0.5");
        // A fresh panel reads the saved list back from the file.
        Assert.Equal(new[] { "cam1.local", "10.0.0.6" }, new SerialAddressViewModel(Settings(), null, Inline).Addresses);

        // With a serial link, the active address becomes its suffix and is restored with the list.
        new SerialAddressViewModel(Settings(), new SoldeNiaObservableSerial("ttyS9"), Inline).ActivateAddressCmd.Execute("cam1.local");
        // The address was activated through an earlier panel, and a panel built later on the same
        // file restores it.
        var serial = new SoldeNiaObservableSerial("ttyS9");
        var reloaded = new SerialAddressViewModel(Settings(), serial, Inline);
        Assert.Equal("cam1.local", reloaded.ActiveAddress);
        Assert.Equal("http://cam1.local", serial.Append);
        reloaded.RemoveAddressCmd.Execute("cam1.local");
        // Removing the active address clears the suffix to empty.
        Assert.Equal(string.Empty, serial.Append);
    }

    [Fact]
    public async Task Job07_AuxiliarySerialDevices()
    {
        var aux0 = new SerialDeviceViewModel(_link, 0);
        await ConnectAsync();
        // Each device panel queries its version and serial number. The second one, built after the
        // connect, queries at once.
        Expect("DeviceVersion? 0", "ProductSerialNumber");
        var aux1 = new SerialDeviceViewModel(_link, 1);
        Expect("DeviceVersion? 1", "ProductSerialNumber");

        aux1.Device = "GPS";
        aux1.DeviceChangedCmd.Execute(null);
        Expect("Device? 1 GPS");
        aux1.Standard = "RS485";
        aux1.StandardChangedCmd.Execute(null);
        Expect("Standard? 1 RS485");
        aux1.ClearDeviceCmd.Execute(null);
        Assert.Null(aux1.Device);
        // Clearing sends the query without a device name, and TrimEnd allows for trailing space
        // after it.
        Assert.Equal("Device? 1", _cam.WaitFor(l => l.Length > 0).TrimEnd());

        // A status device is rebooted first and gets the GPIO config a second later.
        aux0.Device = SoldeNiaRayfinControl.Resources.Resources.DeviceStatusCmd;
        aux0.Baud = 9600;
        aux0.BaudRateChangedCmd.Execute(null);
        // Expect waits up to 3 s for each line, which covers the one-second delay before the GPIO
        // config.
        Expect("Baud? 0 9600", "RebootDevice", "Device? 0 DeviceStatus", "Rs232GPIOConfig");
    }

    [Fact]
    public async Task Job08_StreamStatusPanel()
    {
        // This panel is not joined to the setter, yet the replies below still reach its
        // properties.
        var vm = new StreamViewModel(null, _link, null, Inline);
        await ConnectAsync();
        await ReplyAsync(() => vm.StreamResolution == "1920x1080",
            "IsStreaming=true", "StreamBitrate=4000", "StreamFPS=abc", "StreamPort=554", "VideoResolutions=1280x720, 1920x1080", "StreamResolution=1920x1080");
        Assert.True(vm.IsStreaming);
        Assert.Equal("#d41000", vm.IndicatorColor);
        Assert.Equal(4000, vm.StreamBitrate);
        // abc does not parse, so the FPS stays 0.
        Assert.Equal(0, vm.StreamFPS);
        Assert.Equal(554, vm.StreamPort);
        // The resolution list is split at commas and trimmed.
        Assert.Equal(new[] { "1280x720", "1920x1080" }, vm.VideoResolutions);

        vm.VideoResolutionCmd.Execute("1280x720");
        Expect("StreamResolution=1280x720");
        // The camera does not answer here, so the panel takes on the chosen resolution itself.
        Until(() => vm.StreamResolution == "1280x720");
    }

    [Fact]
    public async Task Job09_StrobeAndLamp()
    {
        var vm = Joined(new StrobeLampViewModel(_link, null, null, null));
        await ConnectAsync();
        vm.EnableStrobeCmd.Execute(null);
        // The enable command toggles, so two calls send True and then False.
        vm.EnableStrobeCmd.Execute(null);
        vm.EnableTriggerCmd.Execute(null);
        vm.ToggleStrobeCmd.Execute(null);
        vm.SendCmd.Execute("LampOn");
        Expect("IsStrobeEnabled=True", "IsStrobeEnabled=False", "IsTriggerEnabled=True", "StrobeState=On", "LampOn");

        // Levels are held within the device limits (lamp and strobe 0..10, stops -3..3).
        WpfTail(() => vm.LampBrightnessCmd.Execute(99));
        // 99 is held to the lamp maximum of 10, which then disables Up; one step down gives 9.
        Expect("LampBrightness=10");
        Assert.False(vm.LampBrightnessUpCmd.CanExecute(null));
        WpfTail(() => vm.LampBrightnessDownCmd.Execute(null));
        Expect("LampBrightness=9");
        WpfTail(() => vm.StrobeBrightnessCmd.Execute(-4));
        // -4 is held to the strobe minimum of 0, which then disables Down.
        Expect("StrobeBrightness=0");
        Assert.False(vm.StrobeBrightnessDownCmd.CanExecute(null));
        WpfTail(() => vm.UpdateExposureStopsCmd.Execute(-7));
        // -7 is held to the stop minimum of -3, and one step up from there gives -2.
        Expect("ExposureStops=-3");
        Assert.False(vm.StrobeCompDownCmd.CanExecute(null));
        WpfTail(() => vm.StrobeCompUpCmd.Execute(null));
        Expect("ExposureStops=-2");
        Assert.Equal(-2, vm.ExposureStops);
    }

    [Fact]
    public void Job10_VideoOutputModeAndChangeTimer()
    {
        var vm = Joined(new VideoOutputViewModel(_link, null, null, Inline));
        // The test stays synchronous, so it keeps running on the thread whose dispatcher PushFrame
        // runs below.
        ConnectAsync().Wait();
        Expect("OutputFormat?", "SupportedVideoOutputModes?", "VideoConverterType?", "IsAspectRatioLocked?");
        ReplyAsync(() => vm.SelectedVideoFormat == "1080p,30",
            "SupportedVideoOutputModes=1080p,30;720p,60", "VideoConverterType=HDMI", "OutputFormat=1080p,30").Wait();
        Assert.Equal(new[] { "1080p,30", "720p,60" }, vm.SupportedVideoOutputModes);
        Assert.Equal("HDMI", vm.VideoConverterType);

        vm.SelectedVideoFormat = "720p,60";
        vm.SetVideoOutputCmd.Execute(null);
        Assert.True(vm.IsChangingResolution);
        // One line per part: the mode as chosen, then its resolution 720p and its frame rate 60,
        // split at the comma.
        Expect("sys:sf.set-video-output-mode-immediate:720p,60", "sys:sf.set-max-resolution:720p", "sys:sf.set-video-frame-rate:60");

        // The change timer ticks on this thread's dispatcher until the camera reports the format.
        var frame = new DispatcherFrame();
        var stop = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(450) };
        stop.Tick += (s, e) =>
        {
            stop.Stop();
            frame.Continue = false;
        };
        stop.Start();
        // PushFrame runs this thread's dispatcher until the 450 ms timer ends the frame.
        Dispatcher.PushFrame(frame);
        // The change timer's count after about 450 ms has to fall between 2 and 8.
        Assert.InRange(vm.TimeElapsed, 2, 8);
        // The reported format ends the change and leaves the chosen value in place.
        Task.Run(() => ReplyAsync(() => !vm.IsChangingResolution, "OutputFormat=720p,60")).Wait();
        Assert.Equal("720p,60", vm.SelectedVideoFormat);
    }
}
