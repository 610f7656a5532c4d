/*
 * Controls one numbered serial port of the camera. The device type, serial standard and baud rate
 * chosen in the view are each sent as a "Name? port value\r" command. When the link connects, or
 * at construction if it already is connected, Refresh asks for the port's device version and the
 * product serial number. The properties here only change through the view or from outside.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SoldeNiaRayfinControl.Properties;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaRayfinControl.Resources;

public sealed partial class SerialDeviceViewModel : ObservableObject
{
    #region Fields
    private readonly ICommunicator _commun;
    private readonly int _port;
    private int _baud;

    private RelayCommand? _baudRateChangedCmd;

    private RelayCommand? _clearDeviceCmd;
    private string? _device;

    private RelayCommand? _deviceChangedCmd;
    private string? _productSerialNumber;
    private RelayCommand? _refreshCmd;
    private string? _standard;

    private RelayCommand? _standardChangedCmd;
    #endregion Fields

    #region Constructors
    public SerialDeviceViewModel(ICommunicator communicator, int port)
    {
        _commun = communicator;
        _port = port;

        // Loading at once covers a link that connected before this view model existed; the
        // subscription below covers later connects.
        if (communicator.IsConnected)
        {
            IsConnectedChanged();
        }

        communicator.IsConnectedChanged += IsConnectedChanged;
    }
    #endregion Constructors

    #region Properties

    public int Baud
    {
        get => _baud;
        set => Set(ref _baud, value);
    }

    public int Port => _port;

    public RelayCommand BaudRateChangedCmd => _baudRateChangedCmd ??= new RelayCommand(BaudRateChanged);

    public RelayCommand ClearDeviceCmd => _clearDeviceCmd ??= new RelayCommand(ClearDevice);

    public string? Device
    {
        get => _device;
        set => Set(ref _device, value);
    }

    public RelayCommand DeviceChangedCmd => _deviceChangedCmd ??= new RelayCommand(DeviceChanged);

    public string? ProductSerialNumber
    {
        get => _productSerialNumber;
        set => Set(ref _productSerialNumber, value);
    }

    public RelayCommand RefreshCmd => _refreshCmd ??= new RelayCommand(Refresh);

    public string? Standard
    {
        get => _standard;
        set => Set(ref _standard, value);
    }

    public RelayCommand StandardChangedCmd => _standardChangedCmd ??= new RelayCommand(StandardChanged);

    #endregion Properties

    #region Methods

    private async void BaudRateChanged()
    {
        Console.WriteLine(SoldeNiaRayfinControl.Resources.Resources.BaudRateChangedCmd + Device);
        // Sends the new rate for this port, e.g. "Baud? 2 9600\r", as the device and standard go.
        _commun?.SendAsync($"{nameof(Baud)}? {_port} {Baud}\r");
        // For the two status devices named in the resources, a reboot command is sent between the
        // baud and device commands.
        if (Device == SoldeNiaRayfinControl.Resources.Resources.DeviceStatusCmd || Device == SoldeNiaRayfinControl.Resources.Resources.ApplicationStatusCmd)
        {
            // The sends in this method are not awaited, so each is started in turn without waiting
            // for the one before to finish.
            _commun?.SendAsync(SoldeNiaRayfinControl.Resources.Resources.RebootDeviceCmd);
        }

        _commun?.SendAsync($"{nameof(Device)}? {_port} {Device}\r");
        if (Device == SoldeNiaRayfinControl.Resources.Resources.DeviceStatusCmd || Device == SoldeNiaRayfinControl.Resources.Resources.ApplicationStatusCmd)
        {
            // This is the only await in the method: the GPIO configuration goes out one second
            // after the device command was started, and only for those two devices.
            await Task.Delay(1000);
            _commun?.SendAsync(Strings.Rs232GPIOConfigCmd);
        }
    }

    private async void Refresh()
    {
        // The port number is appended straight after the command text with no separator. Both
        // sends are awaited, so the serial-number request follows the version request.
        await _commun.SendAsync(SoldeNiaRayfinControl.Resources.Resources.DeviceVersionCmd + _port);
        // The request is the bare property name, "ProductSerialNumber".
        await _commun.SendAsync(nameof(ProductSerialNumber));
    }

    /// <summary>
    /// Loads the port's state; called on connect, or at construction when already connected.
    /// </summary>
    private void IsConnectedChanged() => Refresh();

    private void IsConnectedChanged(object sender, bool isConnected)
    {
        // A disconnect report is ignored, so the last loaded values stay shown.
        if (isConnected)
        {
            IsConnectedChanged();
        }
    }

    /// <summary>
    /// Leaves the port without a device: sends the device setting with no name.
    /// </summary>
    private void ClearDevice()
    {
        // Clearing first makes the interpolated device empty, so port 2 sends "Device? 2 \r".
        Device = null;
        DeviceChanged();
    }

    /// <summary>
    /// Sends the chosen device for this port, e.g. "Device? 2 GPS\r".
    /// </summary>
    private async void DeviceChanged() => await _commun.SendAsync($"{nameof(Device)}? {_port} {Device}\r");

    /// <summary>
    /// Sends the chosen serial standard for this port, e.g. "Standard? 2 RS485\r".
    /// </summary>
    private async void StandardChanged() => await _commun.SendAsync($"{nameof(Standard)}? {_port} {Standard}\r");
    #endregion Methods
}
