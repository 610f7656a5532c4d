/*
 * Finds serial ports where a camera answers, connects the shared communicator to a chosen port,
 * and tracks how long it has been since the last reply. A search runs only while the shared
 * communicator is closed. It opens each free serial port at each known baud rate and sends a power
 * rail status query. It waits briefly for an answer, then closes the port again. Answers that
 * arrive in that window fill the port list through DeviceResponseReceived, and rayfinDiscovered is
 * raised once the search ends. A one-second timer turns the time since the last reply or
 * connection change into LastMessage.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SoldeNiaTools;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Enums;
using SoldeNiaTools.Extras.Communicators;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Models;
using SoldeNiaTools.Settings.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

public sealed partial class RayfinConnectionViewModel : ObservableObject
{
    private RelayCommand<CommunicatorAddress> connectToComm;
    private PrecisionTimer idleTimer;
    private TimeSpan lastMessage;
    private EventHandler<IEnumerable<Tuple<SerialAddress, string>>> rayfinDiscovered;
    private RelayCommand searchForCamera;
    private readonly ICommunicator communicator;
    private readonly ObservableCollection<Tuple<SerialAddress, string>> rayfinComPorts = new ObservableCollection<Tuple<SerialAddress, string>>();
    /// <summary>
    /// Starts as false, not null, so the view shows "not connected" before the first connection
    /// change.
    /// </summary>
    private bool? isConnected = false;
    /// <summary>
    /// Set at construction, so until a connection change or reply arrives, idle time is counted
    /// from when the view model was created.
    /// </summary>
    private DateTime lastReply = DateTime.Now;

    public RayfinConnectionViewModel(object owner, ICommunicator com, ISettingsService settings, IDialogService dialogService, IHelpService helpService, string title)
    {
        communicator = com;
        // RefreshPorts is async void, so the constructor returns while the first search is still
        // running.
        RefreshPorts();
        IdleTimer = new PrecisionTimer(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        LastMessage = TimeSpan.Zero;
        idleTimer.Tick += IdleTimer_Tick;
        com.IsConnectedChanged += Communicator_IsConnectedChanged;
    }

    /// <summary>
    /// The command is created on first access and the same instance is returned afterwards;
    /// SearchForCameraCommand works the same way.
    /// </summary>
    public RelayCommand<CommunicatorAddress> ConnectToCommCommand => connectToComm ?? (connectToComm = new RelayCommand<CommunicatorAddress>(ConnectToComm));

    public PrecisionTimer IdleTimer { get => idleTimer; set => Set(ref idleTimer, value); }

    public bool? IsConnected { get => isConnected; private set => Set(ref isConnected, value); }

    public TimeSpan LastMessage { get => lastMessage; set => Set(ref lastMessage, value); }

    public ObservableCollection<Tuple<SerialAddress, string>> RayfinComPorts => rayfinComPorts;

    public RelayCommand SearchForCameraCommand => searchForCamera ?? (searchForCamera = new RelayCommand(SearchForCamera));

    private async void RefreshPorts() => await SearchForRayfinCameraOnSerial();

    private async Task DisconnectAsync(ICommunicator communicatorToDisconnect)
    {
        // Detaching before the close keeps a closed communicator from feeding replies into the
        // list or the idle clock.
        communicatorToDisconnect.DataReceived -= DeviceResponseReceived;
        await communicatorToDisconnect.DisconnectAsync();
    }

    private async Task ConnectAsync(ICommunicator communicatorToConnect)
    {
        // The handler is attached before the port opens, so a reply that comes right after
        // connecting is not missed.
        communicatorToConnect.DataReceived += DeviceResponseReceived;
        await communicatorToConnect.ConnectAsync();
    }

    private async Task SearchForRayfinCameraOnSerial()
    {
        if (!communicator.IsConnected)
        {
            rayfinComPorts.Clear();
            // Copies the available ports, so the loop walks a fixed set while ports are opened and
            // closed.
            List<ICommunicator> communicators = SerialLibrary.Instance.AvailableSerial.ToList();
            foreach (ICommunicator com in communicators)
            {
                if (com is SoldeNiaObservableSerial serial && !serial.IsConnected)
                {
                    // Each rate is tried in turn; afterwards the port is left set to the last rate
                    // in the list.
                    foreach (int baudRate in SerialLibrary.BaudRates)
                    {
                        serial.BaudRate = baudRate;
                        // A port that can't be opened or written to is not listed at this rate,
                        // and is closed again either way.
                        try
                        {
                            await ConnectAsync(serial);
#pragma warning disable CA1305 // Specify IFormatProvider
                            await serial.SendAsync(COM.GET_POWER_RAIL_STATUS.Format((byte)PowerRail.Video));
                            // The 100 ms pause is the only time a probed port can answer before it
                            // is closed; later replies are not seen.
                            await Task.Delay(100);
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            // Runs even when the connect or send throws, so no probed port stays
                            // open or keeps the handler attached.
                            await DisconnectAsync(serial);
                        }
#pragma warning restore CA1305 // Specify IFormatProvider
                    }
                }
            }
            // Raised with the live collection, and only after a search; no event is raised while
            // the shared communicator is connected.
            rayfinDiscovered?.Invoke(this, rayfinComPorts);
        }
    }

    /// <summary>
    /// Points the shared port at the chosen port and rate and opens it; an open link is closed
    /// first.
    /// </summary>
    private async void ConnectToComm(CommunicatorAddress address)
    {
        // Does nothing unless the address is a serial address and the shared communicator is a
        // serial port.
        if (!(address is SerialAddress serialAddress) || !(communicator is SoldeNiaObservableSerial serial)) return;
        // The link is closed before the port name and rate change, so the new values take effect
        // on the next open.
        if (serial.IsConnected) await DisconnectAsync(serial);
        serial.PortName = serialAddress.PortName;
        serial.BaudRate = serialAddress.BaudRate;
        await ConnectAsync(serial);
    }

    private void SearchForCamera() => RefreshPorts();

    /// <summary>
    /// Idle time is counted from the last reply, or from the connect.
    /// </summary>
    private void IdleTimer_Tick(object sender, EventArgs e) => LastMessage = DateTime.Now - lastReply;

    private void Communicator_IsConnectedChanged(object sender, bool isConnected)
    {
        // A connect or disconnect resets the idle clock, so LastMessage counts from that moment.
        lastReply = DateTime.Now;
        IsConnected = isConnected;
    }

    /// <summary>
    /// Any reply restarts the idle time. A port probed by the search that answers is listed with
    /// the rate it answered at and its reply, once per port and rate.
    /// </summary>
    private void DeviceResponseReceived(object sender, string data)
    {
        lastReply = DateTime.Now;
        // Replies from the shared communicator only reset the idle time; probe replies that are
        // blank or from non-serial senders are dropped.
        if (sender == communicator || !(sender is SoldeNiaObservableSerial port) || string.IsNullOrWhiteSpace(data)) return;
        if (rayfinComPorts.Any(p => p.Item1.PortName == port.PortName && p.Item1.BaudRate == port.BaudRate)) return;
        rayfinComPorts.Add(Tuple.Create(new SerialAddress(port.PortName, port.BaudRate), data.Trim()));
    }
}
