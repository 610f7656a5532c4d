/*
 * Holds the address of a camera link typed by the user and turns it into connect and disconnect
 * commands. Connect parses the text as "IP:port" and hands it to the communicator. The
 * communicator's IsConnectedChanged event is the only thing that updates IsConnected, and the two
 * commands' enabled states follow from that flag and the address.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SoldeNiaTools.Communicators;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Models;
using SoldeNiaTools.Settings;
using SoldeNiaTools.Settings.Interfaces;

public sealed partial class ConnectionViewModel : ObservableObject
{
    #region Fields

    private readonly ICommunicator _communicator;
    private string? _address;
    private RelayCommand? _connectCmd;
    private RelayCommand? _disconnectCmd;
    private bool _isConnected;

    #endregion Fields

    #region Constructors

    public ConnectionViewModel(ISettingsService settingsService, ICommunicator communicator)
    {
        _communicator = communicator;
        communicator.IsConnectedChanged += OnIsConnectedChanged;
    }

    #endregion Constructors

    #region Properties

    [Savable]
    public string? Address
    {
        get => _address;
        set => Set(ref _address, value);
    }

    public RelayCommand ConnectCmd => _connectCmd ??= new RelayCommand(Connect, CanConnect);

    public RelayCommand DisconnectCmd => _disconnectCmd ??= new RelayCommand(Disconnect, CanDisconnect);

    public bool IsConnected
    {
        get => _isConnected;
        set => Set(ref _isConnected, value);
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// The commands re-query through WPF; the report comes on the link's thread.
    /// </summary>
    private void OnIsConnectedChanged(object sender, bool isConnected) => IsConnected = isConnected;

    /// <summary>
    /// Only checks that some text is present; the format is checked when Connect runs.
    /// </summary>
    private bool CanConnect() => !IsConnected && !string.IsNullOrEmpty(Address);

    /// <summary>
    /// The address is "IP:port"; text that does not parse is left alone.
    /// </summary>
    private async void Connect()
    {
        var parts = Address?.Split(':');
        if (parts?.Length != 2 || !System.Net.IPAddress.TryParse(parts[0], out var ip) || !int.TryParse(parts[1], out var port)) return;
        // The communicator must be a SubCUDP for this cast to succeed.
        await ((SubCUDP)_communicator).ConnectAsync(new EthernetAddress(ip, port, string.Empty));
    }

    private bool CanDisconnect() => IsConnected;

    private async void Disconnect() => await _communicator.DisconnectAsync();

    #endregion Methods
}
