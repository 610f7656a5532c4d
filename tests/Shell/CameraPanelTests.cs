using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using SoldeNia.Core.Models;
using SoldeNiaRayfinControl.Models;
using SoldeNiaTools;
using SoldeNiaTools.Communicators;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Extras.Communicators;
using SoldeNiaTools.Models;
using SoldeNiaTools.Services;
using SoldeNiaTools.Settings;
using Xunit;

/// <summary>
/// The camera panel as MainViewModel joins it: the property setter and then the panel on the
/// selectable communicator, whose TCP link goes to a loopback camera. Hidden request texts go out
/// as their digits.
/// </summary>
public sealed class CameraPanelTests : IDisposable
{
    private static readonly string[] ConnectRequests = { "222081124", "222081139", "222081090", "222081106", "222081083", "222078683" };
    private readonly FakeCamera _cam = new FakeCamera();
    private readonly SoldeNiaObservableTCPClient _tcp = new SoldeNiaObservableTCPClient();
    private readonly CameraInfoViewModel _info;
    private readonly CameraViewModel _vm;

    public CameraPanelTests()
    {
        var link = new SelectableCommunicator(new ICommunicator[] { _tcp, new SubCUDP() });
        var dispatcher = new InlineDispatcher();
        _info = new CameraInfoViewModel(link);
        var setter = new PropertySetter(link, dispatcher) { UseBoundary = true, MatchBeginning = true };
        _vm = new CameraViewModel(link, null, string.Empty, null, null, dispatcher, _info, new FeatureToggler(null, default));
        setter.ReactiveObjects.Add(_vm);
        setter.ReactiveObjects.Add(_info);
    }

    public void Dispose()
    {
        _tcp.DisconnectAsync().Wait(2000);
        _cam.Dispose();
    }

    private async Task ConnectAsync(bool skipRequests = true)
    {
        await _tcp.ConnectAsync(new EthernetAddress(IPAddress.Loopback, _cam.Port));
        if (skipRequests) Expect(ConnectRequests);
    }

    private async Task ReplyAsync(Func<bool> until, params string[] lines)
    {
        foreach (var line in lines) await _cam.SendAsync(line);
        await Until(until);
    }

    private static async Task Until(Func<bool> until)
    {
        for (var i = 0; i < 150 && !until(); i++) await Task.Delay(20);
        Assert.True(until());
    }

    private void Expect(params string[] lines)
    {
        foreach (var line in lines) Assert.Equal(line, _cam.Next());
    }

    [Fact]
    public async Task Job1_ConnectRequestsRepliesAndCommands()
    {
        var recording = new List<bool?>();
        _vm.ats(new EventHandler<bool?>((s, e) => recording.Add(e)));
        await ConnectAsync();
        await ReplyAsync(() => _vm.IsAutoExposure == true && _vm.StillsRemaining == "376",
            "MinExposureValue=-2", "MaxExposureValue=2", "IsAutoExposure=True",
            "DiskSpaceRemainingGB=1", "JPEGQuality=50", "JPEGResolution=10MP", "BitRate=8000000");
        // Exposure compensation steps stop at the reported maximum.
        for (var i = 0; i < 3; i++) _vm.ExposureUpCmd.Execute(null);
        Expect("ExposureValue=1", "ExposureValue=2", "ExposureValue=2");
        _vm.SendCmd.Execute("Status?");
        _vm.RecordToggleCmd.Execute(null);
        Expect("Status?", "IsRecording=True");
        Assert.Null(_vm.IsRecording);
        Assert.False(_vm.CanRecord);
        await ReplyAsync(() => _vm.IsRecording == true && recording.Count == 1, "IsRecording=True");
        Assert.True(recording[0]);
        _vm.ToggleBurstStillCmd.Execute(null);
        _vm.ZoomLevel = 12;
        _vm.ZoomCmd.Execute(null);
        Expect("IsBursting=True", "ZoomLevel=10");
    }

    [Fact]
    public async Task ManualExposureStepsShutterThroughListedSpeedsOnly()
    {
        foreach (var d in new long[] { 60, 100, 250 }) _vm.ShutterSpeeds.Add(new Fraction(1, d));
        await ConnectAsync();
        Assert.False(_vm.ShutterUpCmd.CanExecute(null));
        await ReplyAsync(() => _vm.IsAutoExposure == false, "IsAutoExposure=False");
        Assert.False(_vm.ExposureUpCmd.CanExecute(null));
        _vm.ShutterDownCmd.Execute(null);
        for (var i = 0; i < 4; i++) _vm.ShutterUpCmd.Execute(null);
        _vm.ShutterDownCmd.Execute(null);
        Expect("ShutterSpeed=16666666", "ShutterSpeed=10000000", "ShutterSpeed=4000000", "ShutterSpeed=10000000");
        Assert.Equal(100, _vm.ShutterSpeed.Denominator);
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
        await ReplyAsync(() => saved.Count == 2 && shutdowns == 1, "LastPictureSaved=a.jpg", "LastVideoSaved=b.mp4", "IsPoweringDown=True");
        _vm.atu(review);
        await ReplyAsync(() => _vm.State["LastPictureSaved"] == "c.jpg", "LastPictureSaved=c.jpg");
        Assert.Equal(new[] { "a.jpg", "b.mp4" }, saved);
    }

    [Fact]
    public async Task Job8_GenerationFollowsVersionsAndClearsOnDrop()
    {
        var generations = new List<string>();
        _info.CameraGenerationChanged += (s, g) => generations.Add(g);
        await ConnectAsync();
        await ReplyAsync(() => _info.CameraGeneration == "2", "Version=2.5.1");
        await ReplyAsync(() => _info.CameraGeneration == "7", "RomVersion=7.1.0");
        await _tcp.DisconnectAsync();
        await Until(() => generations.Count == 3);
        Assert.Equal(new[] { "2", "7", string.Empty }, generations);
        Assert.Equal(string.Empty, _vm.RomVersion);
    }
}
