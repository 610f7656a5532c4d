/*
 * Drives the camera panel through a loopback camera. Each test connects the TCP client and checks
 * the requests sent on connect. It then feeds Name=value replies and checks the properties, events
 * and sent lines that follow. Sent lines are read back in order, so each Expect checks exactly
 * what went out since the previous one, blank lines aside.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SoldeNiaTools.Settings;
using Xunit;

/// <summary>
/// The camera panel as MainViewModel joins it: the property setter and then the panel on the
/// selectable communicator, whose TCP link goes to a loopback camera. Hidden request texts go out
/// as their digits.
/// </summary>
public sealed class CameraPanelTests : LinkedPanels
{
    /// <summary>
    /// Expected right after each connect, in this order; ConnectionPanelTests reuses them to check
    /// the same requests over UDP.
    /// </summary>
    public static readonly string[] ConnectRequests = { "222081124", "222081139", "222081090", "222081106", "222081083", "222078683" };
    private readonly CameraInfoViewModel _info;
    private readonly CameraViewModel _vm;

    public CameraPanelTests()
    {
        // Both panels join the setter so the camera's replies reach their properties, and the info
        // model is also handed to the camera model.
        _info = new CameraInfoViewModel(_link);
        _vm = Joined(new CameraViewModel(_link, null, string.Empty, null, null, Inline, _info, new FeatureToggler(null, default)));
        Joined(_info);
    }

    [Fact]
    public async Task Job1_ConnectRequestsRepliesAndCommands()
    {
        var recording = new List<bool?>();
        // The handler passed to ats is expected to receive the recording state once the camera
        // confirms it, checked through recording[0].
        _vm.ats(new EventHandler<bool?>((s, e) => recording.Add(e)));
        await ConnectAsync();
        Expect(ConnectRequests);
        // Waits until both checked values are applied, so the exposure limits of -2 and 2 are in
        // place before the steps below.
        await ReplyAsync(() => _vm.IsAutoExposure == true && _vm.StillsRemaining == "376",
            "MinExposureValue=-2", "MaxExposureValue=2", "IsAutoExposure=True",
            "DiskSpaceRemainingGB=1", "JPEGQuality=50", "JPEGResolution=10MP", "BitRate=8000000");
        // Exposure compensation steps stop at the reported maximum.
        for (var i = 0; i < 3; i++) _vm.ExposureUpCmd.Execute(null);
        // From the start the first step up gives 1, then 2, then 2 again, still sent at the
        // maximum. The step down gives 1.
        _vm.ExposureDownCmd.Execute(null);
        Expect("ExposureValue=1", "ExposureValue=2", "ExposureValue=2", "ExposureValue=1");
        _vm.SendCmd.Execute("Status?");
        _vm.RecordToggleCmd.Execute(null);
        Expect("Status?", "IsRecording=True");
        // The toggle only sends the request: IsRecording stays unknown and CanRecord false until
        // the camera's reply arrives.
        Assert.Null(_vm.IsRecording);
        Assert.False(_vm.CanRecord);
        await ReplyAsync(() => _vm.IsRecording == true && recording.Count == 1, "IsRecording=True");
        Assert.True(recording[0]);
        // The 4K preset, not the 360p one, makes recording wait for bursting to be off.
        await ReplyAsync(() => _vm.Preset == SoldeNiaTools.Enums.VideoFormat._360p60, "Preset=_360p60");
        Assert.True(_vm.CanRecord);
        // Is4K follows the 2160p preset and CanRecord drops with it, while the 360p preset left
        // recording possible.
        await ReplyAsync(() => _vm.Is4K && !_vm.CanRecord, "Preset=_2160p30");
        _vm.ToggleBurstStillCmd.Execute(null);
        // A zoom level of 12 goes out as 10.
        _vm.ZoomLevel = 12;
        _vm.ZoomCmd.Execute(null);
        Expect("IsBursting=True", "ZoomLevel=10");
    }

    [Fact]
    public async Task ManualExposureStepsThroughTheListsTheCameraSends()
    {
        await ConnectAsync();
        Expect(ConnectRequests);
        // Shutter steps stay disabled before the camera has sent its lists.
        Assert.False(_vm.ShutterUpCmd.CanExecute(null));
        // The lists come before the speed, which snaps to a listed one.
        await ReplyAsync(() => _vm.IsAutoExposure == false && _vm.ShutterSpeed?.Denominator == 100,
            "IsAutoExposure=False", "ISOValues=100, 200,400", "ShutterSpeeds=16666666,10000000,4000000", "ShutterSpeed=10000000");
        // The ISO list is parsed with or without a space after each comma.
        Assert.Equal(new[] { 100, 200, 400 }, _vm.ISOValues);
        Assert.False(_vm.ExposureUpCmd.CanExecute(null));
        // After one step up, ISO reads 100, the first listed value.
        WpfTail(() => _vm.ISOUpCmd.Execute(null));
        Assert.Equal(100, _vm.ISO);
        // Down from 10000000 gives 16666666, and the ups give 10000000 and then 4000000. Unlike
        // the exposure steps, the ups past the end of the list send no line, so the last down
        // gives 10000000 as the fourth line.
        _vm.ShutterDownCmd.Execute(null);
        for (var i = 0; i < 4; i++) _vm.ShutterUpCmd.Execute(null);
        _vm.ShutterDownCmd.Execute(null);
        Expect("ShutterSpeed=16666666", "ShutterSpeed=10000000", "ShutterSpeed=4000000", "ShutterSpeed=10000000");
        Assert.Equal(100, _vm.ShutterSpeed.Denominator);
        // A new list replaces the old one.
        await ReplyAsync(() => _vm.ISOValues.Count == 1 && _vm.ISOValues[0] == 800, "ISOValues=800");
    }

    [Fact]
    public async Task SavedMediaAndShutdownReachTheirHandlers()
    {
        var saved = new List<string>();
        var shutdowns = 0;
        EventHandler<string> review = (s, e) => saved.Add(e);
        _vm.ats(review);
        _vm.ats(new EventHandler((s, e) => shutdowns++));
        await ConnectAsync();
        Expect(ConnectRequests);
        // Both saved-file names reach the string handler and the power-down reaches the plain
        // handler.
        await ReplyAsync(() => saved.Count == 2 && shutdowns == 1, "LastPictureSaved=a.jpg", "LastVideoSaved=b.mp4", "IsPoweringDown=True");
        _vm.atu(review);
        // After atu, c.jpg still lands in State but no longer reaches the handler, so saved keeps
        // its two entries.
        await ReplyAsync(() => _vm.State["LastPictureSaved"] == "c.jpg", "LastPictureSaved=c.jpg");
        Assert.Equal(new[] { "a.jpg", "b.mp4" }, saved);
    }

    [Fact]
    public async Task Job8_GenerationFollowsVersionsAndClearsOnDrop()
    {
        var generations = new List<string>();
        _info.CameraGenerationChanged += (s, g) => generations.Add(g);
        await ConnectAsync();
        Expect(ConnectRequests);
        // The generation is the leading part of the version: 2.5.1 gives 2, and the later
        // RomVersion 7.1.0 replaces it with 7.
        await ReplyAsync(() => _info.CameraGeneration == "2", "Version=2.5.1");
        await ReplyAsync(() => _info.CameraGeneration == "7", "RomVersion=7.1.0");
        // Dropping the link clears the generation, which is the third event with an empty value,
        // and clears the camera model's RomVersion.
        await _tcp.DisconnectAsync();
        Until(() => generations.Count == 3);
        Assert.Equal(new[] { "2", "7", string.Empty }, generations);
        Assert.Equal(string.Empty, _vm.RomVersion);
    }
}
