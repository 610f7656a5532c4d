/*
 * Keeps the camera address and connection state for a view and drives a TCP client from its
 * commands. Connect accepts a dotted IP address, or a host name that gets a "camera-" prefix and
 * is resolved by DNS, then connects on port 8888. IsConnected is null while an attempt runs, false
 * after a failure or disconnect, and true only from the client's report. The address is loaded
 * from settings at construction and written back on every change.
 */
using SoldeNiaTools.Extras.Communicators;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Models;
using SoldeNiaTools.Settings;
using SoldeNiaTools.Settings.Interfaces;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SoldeNia.Standard.Extensions;
using System;
using System.Linq;
using System.Net;
using System.Windows;

public sealed partial class CameraConnectionViewModel : ObservableObject
{
    private const int CameraPort = 8888;
    private const string DialogCaption = "Connection";

    private readonly SoldeNiaObservableTCPClient _tcpClient;
    private readonly IDialogService _dialogService;
    private readonly ISettingsService _settingsService;
    private RelayCommand _connectCmd;
    private RelayCommand<EthernetAddress> _connectToCameraCmd;
    private RelayCommand _disconnectCmd;
    private string _ipAddress;
    /// <summary>
    /// Starts false rather than null, so subscribers see null only while Connect(EthernetAddress)
    /// is waiting on the client.
    /// </summary>
    private bool? _isConnected = false;
    private EventHandler<bool?> _isConnectedChanged;

    public CameraConnectionViewModel(
        SoldeNiaObservableTCPClient tcpClient, 
        IDialogService dialogService,
        ISettingsService settingsService)
    {
        _tcpClient = tcpClient;
        _dialogService = dialogService;
        _settingsService = settingsService;

        tcpClient.IsConnectedChanged += OnIsConnectedSoldeNia;

        // A loaded non-null value differs from the initial null, so assigning it through the
        // property also passes it back to the settings Update.
        if (settingsService.TryLoad(nameof(IPAddress), out string ipAddress))
        {
            IPAddress = ipAddress;
        }
    }

    public RelayCommand ConnectCmd => _connectCmd ??= new RelayCommand(Connect, () => !(_tcpClient?.IsConnected == true));

    public RelayCommand<EthernetAddress> ConnectToCameraCmd => _connectToCameraCmd ??= new RelayCommand<EthernetAddress>(Connect, (ip) => !(_tcpClient?.IsConnected == true));

    public RelayCommand DisconnectCmd => _disconnectCmd ??= new RelayCommand(Disconnect, () => _tcpClient?.IsConnected == true);

    [Savable]
    public string IPAddress
    {
        get => _ipAddress;
        set
        {
            if (Set(ref _ipAddress, value))
            {
                _settingsService.Update(nameof(IPAddress), value);
            }
        }
    }

    public bool? IsConnected
    {
        get => _isConnected;
        private set
        {
            if (Set(ref _isConnected, value))
            {
                _isConnectedChanged?.Invoke(this, value);
            }
        }
    }

    /// <summary>
    /// Subscribes to the IsConnected changes, including the null of an attempt in progress.
    /// </summary>
    public void afv(EventHandler<bool?> handler) => _isConnectedChanged += handler;

    /// <summary>
    /// The client's report is the only place that sets true. The commands are not re-queried
    /// here: the report comes on the client's thread, where WPF's requery would not reach the
    /// window.
    /// </summary>
    private void OnIsConnectedSoldeNia(object sender, bool isConnected) => IsConnected = isConnected;

    private async void Disconnect()
    {
        await _tcpClient.DisconnectAsync();
        IsConnected = false;
    }

    private async void Connect()
    {
        if (string.IsNullOrEmpty(IPAddress))
        {
            _dialogService.Show("Please enter an address to connect to.", DialogCaption, MessageBoxButton.OK);
            return;
        }

        if (_tcpClient == null)
        {
            return;
        }

        // Requiring a dot keeps plain numbers off the address path, since TryParse would accept
        // them; for example, 42 is looked up as camera-42.
        if (IPAddress.Contains(".") && System.Net.IPAddress.TryParse(IPAddress, out var address))
        {
            Connect(new EthernetAddress(address, CameraPort, string.Empty));
            return;
        }

        try
        {
            // The prefix check ignores case. The prefixed name is stored, and so saved, before the
            // lookup, even if resolution then fails.
            if (!IPAddress.ToLower().StartsWith("camera-"))
            {
                IPAddress = "camera-" + IPAddress;
            }

            var hostEntry = await Dns.GetHostEntryAsync(IPAddress);
            // The first resolved address is used. Lookup errors and an empty address list both
            // land in the catch and end at the not-found dialog.
            Connect(new EthernetAddress(hostEntry.AddressList.First(), CameraPort, string.Empty));
            return;
        }
        catch
        {
        }

        _dialogService.Show(IPAddress + " could not be found.", DialogCaption, MessageBoxButton.OK);
    }

    private async void Connect(EthernetAddress address)
    {
        if (address is null)
        {
            return;
        }

        if (_tcpClient == null)
        {
            return;
        }

        if (_tcpClient.IsConnected)
        {
            _dialogService.Show("Already connected to a camera.", DialogCaption, MessageBoxButton.OK);
            return;
        }

        // Null marks the attempt as pending. The resolved address replaces the typed host name, so
        // camera-42 is replaced by its IP text.
        IsConnected = null;
        IPAddress = address.Address.ToString();

        await _tcpClient.ConnectAsync(address);

        // Success is left to the client's IsConnectedChanged report; only failure is set here.
        if (!_tcpClient.IsConnected)
        {
            IsConnected = false;
            _dialogService.Show(string.Format("Could not connect to {0}:{1}.", IPAddress, CameraPort), DialogCaption, MessageBoxButton.OK);
        }
    }
}
