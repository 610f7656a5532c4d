using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using SoldeNiaRayfinControl.Models;
using SoldeNiaTools.Communicators;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Extras.Communicators;
using SoldeNiaTools.Interfaces;
using SoldeNiaTools.Models;
using SoldeNiaTools.Services;
using Xunit;

/// <summary>
/// Panels as MainViewModel joins them: a selectable communicator over a TCP client linked to a
/// loopback camera, a serial port and UDP, and a property setter routing the camera's
/// "Name=value" replies into them.
/// </summary>
public abstract class LinkedPanels : IDisposable
{
    protected static readonly IDispatcher Inline = new InlineDispatcher();
    protected readonly FakeCamera _cam = new FakeCamera();
    protected readonly SoldeNiaObservableTCPClient _tcp = new SoldeNiaObservableTCPClient();
    protected readonly SoldeNiaTeensySerial _serial = new SoldeNiaTeensySerial(new SerialAppender());
    protected readonly SubCUDP _udp = new SubCUDP();
    protected readonly SelectableCommunicator _link;
    protected readonly PropertySetter _setter;

    protected LinkedPanels()
    {
        _link = new SelectableCommunicator(new ICommunicator[] { _tcp, _serial, _udp });
        _setter = new PropertySetter(_link, Inline) { UseBoundary = true, MatchBeginning = true };
    }

    public virtual void Dispose()
    {
        _tcp.DisconnectAsync().Wait(2000);
        _udp.DisconnectAsync().Wait(2000);
        _cam.Dispose();
    }

    protected T Joined<T>(T vm)
    {
        _setter.ReactiveObjects.Add(vm);
        return vm;
    }

    protected Task ConnectAsync() => _tcp.ConnectAsync(new EthernetAddress(IPAddress.Loopback, _cam.Port));

    /// <summary>Camera sends each line; returns when the condition holds (or fails after 3 s).</summary>
    protected async Task ReplyAsync(Func<bool> until, params string[] lines)
    {
        foreach (var line in lines) await _cam.SendAsync(line);
        Until(until, "camera reply not applied: " + string.Join(" | ", lines));
    }

    protected static void Until(Func<bool> until, string because = null)
    {
        for (var i = 0; i < 150 && !until(); i++) Thread.Sleep(20);
        Assert.True(until(), because);
    }

    /// <summary>
    /// Runs a step whose property setter calls RelayCommand.RaiseCanExecuteChanged, which needs
    /// WPF: under Mono that call throws once the value is stored (and, in most setters, sent).
    /// </summary>
    protected static void WpfTail(Action step)
    {
        try
        {
            step();
        }
        catch (Exception e) when ((e.InnerException ?? e) is FileNotFoundException missing && missing.FileName.StartsWith("PresentationCore"))
        {
        }
    }

    /// <summary>The next received lines, blank ones skipped.</summary>
    protected void Expect(params string[] lines)
    {
        foreach (var line in lines) Assert.Equal(line, _cam.WaitFor(l => l.Length > 0));
    }
}

/// <summary>Runs each action at once on the calling thread, one at a time as a window thread would.</summary>
public sealed class InlineDispatcher : IDispatcher
{
    public void Invoke(Action action)
    {
        lock (this) action();
    }
}
