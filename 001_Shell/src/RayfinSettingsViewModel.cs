/*
 * Backs a settings panel for a Rayfin camera. Each command sends one fixed text command over the
 * shared SelectableCommunicator, and clearing settings is guarded by a confirmation dialog. The
 * panel also tracks the camera's IP address: it is taken from the link's Ethernet address whenever
 * the link reports a connection, and cleared on disconnect. That address is used to open the
 * camera's network share in Explorer.
 */
using System;
using System.Net;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SoldeNiaRayfinControl.Models;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Messaging.Interfaces;
using SoldeNiaTools.Messaging.Models;
using SoldeNiaTools.Models;
using SoldeNiaTools.Settings;
using SoldeNiaTools.Settings.Interfaces;

public sealed partial class RayfinSettingsViewModel : ObservableObject, INotifier
{
    #region Fields

    private readonly IDialogService _dialogService;

    private RelayCommand? _clearSettingsCmd;
    private IPAddress? _ipAddress;

    private RelayCommand? _rebootRayfinCmd;

    private RelayCommand? _restartFileshareCmd;

    private RelayCommand? _restartStreamCmd;

    private RelayCommand? _reviewMediaCmd;

    private readonly SelectableCommunicator _communicator;

    #endregion Fields

    #region Constructors

    public RayfinSettingsViewModel(SelectableCommunicator communicator, ISettingsService settingsService, IDialogService dialogService, IHelpService helpService)
    {
        _communicator = communicator;
        _dialogService = dialogService;
        // The settings document is built and opened here but kept only in this local variable.
        SubCXDoc soldeNiaXdoc = new SubCXDoc("Settings", false);
        soldeNiaXdoc.Open("Settings", false);
        // Subscribing after _communicator is assigned lets the handler read the link's address as
        // soon as the first report comes.
        Communicator.IsConnectedChanged += OnCommunicatorOnIsConnectedChanged;
    }

    #endregion Constructors

    #region Properties

    /// <inheritdoc/>
    public event EventHandler<NotifyEventArgs>? Notify;

    public RelayCommand ClearSettingsCmd => _clearSettingsCmd ??= new RelayCommand(ClearSettings);

    public SelectableCommunicator Communicator => _communicator;

    /// <summary>
    /// Written only by the connection handler; ReviewMedia reads it.
    /// </summary>
    public IPAddress? IPAddress
    {
        get => _ipAddress;
        set => Set(ref _ipAddress, value);
    }

    public RelayCommand RebootRayfinCmd => _rebootRayfinCmd ??= new RelayCommand(RebootRayfin);

    public RelayCommand RestartFileshareCmd => _restartFileshareCmd ??= new RelayCommand(RestartFileshare);

    public RelayCommand RestartStreamCmd => _restartStreamCmd ??= new RelayCommand(RestartStream);

    public RelayCommand ReviewMediaCmd => _reviewMediaCmd ??= new RelayCommand(ReviewMedia);

    #endregion Properties

    #region Methods

    /// <summary>
    /// The camera's settings are cleared only after the user confirms.
    /// </summary>
    private void ClearSettings()
    {
        // Any answer other than Yes, including closing the dialog, sends nothing.
        if (_dialogService.ShowDialog("Clear all camera settings?", "Settings", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
        {
            // The send is started without awaiting, so the command returns before the camera
            // answers.
            _communicator.SendAsync("RC=ClearSettings");
        }
    }

    /// <summary>
    /// Like the other fixed commands, the returned task is discarded and the command returns at
    /// once.
    /// </summary>
    private void RebootRayfin() => _communicator.SendAsync("RC=Reboot");

    private void RestartFileshare() => _communicator.SendAsync("RC=RestartFileshare");

    /// <summary>
    /// The stream is stopped, then started again once the stop is sent.
    /// </summary>
    private async void RestartStream()
    {
        await _communicator.SendAsync("Stop");
        await _communicator.SendAsync("Start");
    }

    /// <summary>
    /// Opens the camera's file share; nothing happens without a known address.
    /// </summary>
    private void ReviewMedia()
    {
        if (IPAddress == null) return;
        System.Diagnostics.Process.Start("explorer.exe", $@"\\{IPAddress}");
    }

    /// <summary>
    /// The address of the link while it is connected over Ethernet; null otherwise.
    /// </summary>
    private void OnCommunicatorOnIsConnectedChanged(object sender, bool isConnected)
        => IPAddress = isConnected ? (_communicator.Address as EthernetAddress)?.Address : null;

    #endregion Methods
}
