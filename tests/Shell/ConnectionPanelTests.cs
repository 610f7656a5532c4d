/*
 * Exercises the connection-side panels against the three links behind the shared selectable
 * communicator. A loopback camera answers on TCP, a UDP client bound to a free loopback port acts
 * as the peer, and the serial port is only opened to fail. Tests connect the clients directly,
 * read what each link delivered, and check the panel state, chosen link index and events that
 * follow. UdpReceivedAsync and the camera's Next both give up after a time-out, so a missing send
 * fails the test instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SoldeNia.Core.Desktop.Services;
using SoldeNiaTools.Enums;
using SoldeNiaTools.Models;
using SoldeNiaTools.Settings;
using SoldeNiaTools.Zeroconf;
using Xunit;

/// <summary>
/// The connection panels as MainViewModel joins them: the TCP client, a serial port and UDP behind
/// one selectable communicator, a loopback camera on TCP and loopback UDP listeners.
/// </summary>
public sealed class ConnectionPanelTests : LinkedPanels
{
    /// <summary>
    /// Port 0 lets the system pick a free port, which is read back through UdpPort.
    /// </summary>
    private readonly UdpClient _udpPeer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

    public override void Dispose()
    {
        // Base disposal disconnects the clients before the peer they may still be sending to is
        // closed.
        base.Dispose();
        _udpPeer.Close();
    }

    private int UdpPort => ((IPEndPoint)_udpPeer.Client.LocalEndPoint).Port;

    private async Task<string> UdpReceivedAsync()
    {
        var receive = _udpPeer.ReceiveAsync();
        // If the delay wins, the assertion fails after 3 s, and Result below is read only once the
        // receive has completed.
        Assert.Same(receive, await Task.WhenAny(receive, Task.Delay(3000)));
        // TrimEnd lets a sent line compare equal whatever trailing line ending the link added.
        return Encoding.UTF8.GetString(receive.Result.Buffer).TrimEnd();
    }

    [Fact]
    public async Task Job2_EthernetPanelFollowsTheClientAndDisconnects()
    {
        // Settings go to a fresh temporary file, so values from any other run cannot affect the
        // panel.
        var vm = new CameraConnectionViewModel(_tcp, null, new SubCXDoc(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"), false));
        var states = new List<bool?>();
        // The handler passed to afv collects the connection states in order.
        vm.afv((s, e) => states.Add(e));
        // The connect commands' own steps show dialogs (WPF); the client connects as they would.
        await ConnectAsync();
        Until(() => vm.IsConnected == true);
        // Connect is disabled while the link is up.
        Assert.False(vm.ConnectCmd.CanExecute(null));
        vm.DisconnectCmd.Execute(null);
        Until(() => vm.IsConnected == false && !_tcp.IsConnected);
        // MainViewModel starts the IP stream on true and stops it on false.
        Assert.Equal(new bool?[] { true, false }, states);
    }

    [Fact]
    public async Task Job3_DiscoveryProbesListsAndLabelsTheConnectedCamera()
    {
        // Each run gets its own folder. A subfolder named for an address, holding a build.prop, is
        // expected to show up as one camera.
        var dir = Path.Combine(Path.GetTempPath(), "cams-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "127.0.0.32"));
        File.WriteAllText(Path.Combine(dir, "127.0.0.32", "build.prop"), "ro.build.display.id=12.7.0\n");
        Environment.SetEnvironmentVariable("CAMERA_STANDIN_DIR", dir);
        // OnoBrowser gives each camera port 8888, so a listener must be open at that address and
        // port.
        var probe = new TcpListener(IPAddress.Parse("127.0.0.32"), 8888);
        probe.Start();
        try
        {
            var discovery = new CameraDiscoveryViewModel(new OnoBrowser(), Inline);
            var selection = new CameraSelectionModel(_link, discovery, Inline);
            var labels = new List<string>();
            selection.jq((s, e) => labels.Add(e));
            // The first poll runs at once; the probe on 8888 lets the camera into the list.
            Until(() => discovery.Cameras.Count == 1);
            // The label shown while no camera is connected; the test only requires that it comes
            // back after the disconnect.
            var unnamed = selection.CameraType;
            // The type set on the listed entry is what the label shows once the client connects to
            // that entry's address.
            discovery.Cameras[0].CameraType = CameraType.C10;
            await _tcp.ConnectAsync(new EthernetAddress(IPAddress.Parse("127.0.0.32"), 8888));
            Until(() => selection.CameraType == "C10");
            await _tcp.DisconnectAsync();
            Until(() => selection.CameraType == unnamed);
            // Exactly one label change for the connect and one for the disconnect.
            Assert.Equal(new[] { "C10", unnamed }, labels);
        }
        finally
        {
            probe.Stop();
            // The finally block frees the address and port and removes the folder even when an
            // assertion fails.
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public async Task Job4_SendsAndConnectionEventsFollowTheChosenLink()
    {
        var choice = new CommunicatorSelectionViewModel(_link, null, null, null);
        var events = new List<bool>();
        _link.IsConnectedChanged += (s, e) => events.Add(e);
        await ConnectAsync();
        await _link.SendAsync("a");
        Assert.Equal("a", _cam.Next());
        // A link that connects becomes the chosen one.
        await _udp.ConnectAsync(new EthernetAddress(IPAddress.Loopback, UdpPort));
        // Index 2 is the UDP client, in the order the links were handed to the communicator: TCP,
        // serial, UDP.
        Assert.Equal(2, choice.SelectedIndex);
        await _link.SendAsync("b");
        Assert.Equal("b", await UdpReceivedAsync());
        choice.SelectedIndex = 1;
        choice.SelectionChangedCmd.Execute(null);
        // Index 1 is the serial port, which was never opened.
        await _link.SendAsync("not sent: the serial port is closed");
        choice.SelectedIndex = 0;
        choice.SelectionChangedCmd.Execute(null);
        await _link.SendAsync("c");
        // Next returns the camera's lines in order, so receiving c here shows that neither b nor
        // the serial line went over TCP.
        Assert.Equal("c", _cam.Next());
        await _udp.DisconnectAsync();
        await _tcp.DisconnectAsync();
        // True for the TCP connect, true when UDP takes over, false on choosing the closed serial
        // port and true back on TCP. The two disconnects add a single false.
        Assert.Equal(new[] { true, true, false, true, false }, events);
    }

    [Fact]
    public async Task SwitchingBetweenConnectedLinksRequestsOverTheNewLink()
    {
        // Neither panel is kept. They are built only for their effect on _link, and the camera
        // panel's connect requests are checked below.
        new CommunicatorSelectionViewModel(_link, null, null, null);
        new CameraViewModel(_link, null, string.Empty, null, null, Inline, new CameraInfoViewModel(_link), new FeatureToggler(null, default));
        await _udp.ConnectAsync(new EthernetAddress(IPAddress.Loopback, UdpPort));
        // The camera panel's connect requests go out over UDP in the same order as over TCP.
        foreach (var request in CameraPanelTests.ConnectRequests) Assert.Equal(request, await UdpReceivedAsync());
        // Connecting over Ethernet moves the choice from UDP to TCP.
        await ConnectAsync();
        Expect(CameraPanelTests.ConnectRequests);
    }

    [Fact]
    public async Task Job5_UdpPanelConnectsToIpAndPort()
    {
        var vm = new ConnectionViewModel(null, _udp);
        // With no address yet, Connect is disabled.
        Assert.False(vm.ConnectCmd.CanExecute(null));
        vm.Address = "127.0.0.1";
        vm.ConnectCmd.Execute(null);
        // An address without a port does not connect.
        Assert.False(vm.IsConnected);
        vm.Address = "127.0.0.1:" + UdpPort;
        vm.ConnectCmd.Execute(null);
        Until(() => vm.IsConnected);
        // The address reads back from the client in the same ip:port form.
        Assert.Equal(vm.Address, _udp.Address.ToString());
        Assert.False(vm.ConnectCmd.CanExecute(null));
        vm.DisconnectCmd.Execute(null);
        Until(() => !vm.IsConnected);
    }

    [Fact]
    public async Task Job6_SerialSearchAndConnectToAChosenPort()
    {
        var failures = new List<string>();
        // Connection failures reach the test only through Notify.
        _serial.Notify += (s, e) => failures.Add(e.Message);
        // Built off the test thread: the constructor's port search must not block it.
        var build = Task.Run(() => new RayfinConnectionViewModel(null, _serial, null, null, null, "serial"));
        Assert.True(build.Wait(10000), "the port search blocked the constructor");
        var vm = build.Result;
        // Opening a port that does not exist fails, yet the chosen name and baud rate are still
        // stored on the port.
        vm.ConnectToCommCommand.Execute(new SerialAddress("/dev/no-such-port", 115200));
        Until(() => failures.Count > 0);
        Assert.Equal("/dev/no-such-port", _serial.PortName);
        Assert.Equal(115200, _serial.BaudRate);
        Assert.False(vm.IsConnected);
    }

    [Fact]
    public async Task Job7_CameraSettingsActionsAndAddress()
    {
        var vm = new RayfinSettingsViewModel(_link, null, null, null);
        await ConnectAsync();
        // After connect the panel shows the camera's address, which is loopback here.
        Until(() => Equals(vm.IPAddress, IPAddress.Loopback));
        vm.RebootRayfinCmd.Execute(null);
        vm.RestartFileshareCmd.Execute(null);
        vm.RestartStreamCmd.Execute(null);
        // Restart stream sends two lines, Stop and then Start.
        foreach (var line in new[] { "RC=Reboot", "RC=RestartFileshare", "Stop", "Start" }) Assert.Equal(line, _cam.Next());
        await _tcp.DisconnectAsync();
        // The address is already cleared when the awaited disconnect returns, with no wait needed.
        Assert.Null(vm.IPAddress);
    }

    [Fact]
    public async Task Job9_MonitorReportsLinkStateAndRelaysOverUdp()
    {
        new ConnectionMonitor(_link, _udp, new DataRelayService(_link));
        // UDP is connected first, so the monitor has a destination for the state of the TCP
        // connect.
        await _udp.ConnectAsync(new EthernetAddress(IPAddress.Loopback, UdpPort));
        await ConnectAsync();
        Assert.Equal("IsConnected=True", await UdpReceivedAsync());
        await _cam.SendAsync("Depth=12.5");
        // A line from the camera is relayed unchanged over UDP.
        Assert.Equal("Depth=12.5", await UdpReceivedAsync());
        await _tcp.DisconnectAsync();
        Assert.Equal("IsConnected=False", await UdpReceivedAsync());
    }
}
