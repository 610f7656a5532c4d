using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System.Collections.ObjectModel;

public sealed partial class SerialAddressViewModel
    : ObservableObject
{
    //PRIVATE FIELDS
    private readonly SoldeNiaTools.Extras.Communicators.SoldeNiaObservableSerial _serial;
    private readonly SoldeNiaTools.Interfaces.IDispatcher _dispatcher;
    private readonly SoldeNiaTools.Settings.Interfaces.ISettingsService _settings;
    private readonly System.Collections.ObjectModel.ObservableCollection<string> _addresses = new();
    private GalaSoft.MvvmLight.CommandWpf.RelayCommand<string>? _activateAddressCmd;
    private string _activeAddress = string.Empty;
    private GalaSoft.MvvmLight.CommandWpf.RelayCommand<string>? _addAddressCmd;
    private GalaSoft.MvvmLight.CommandWpf.RelayCommand<string>? _removeAddressCmd;

    //PUBLIC CONSTRUCTORS
    public SerialAddressViewModel(SoldeNiaTools.Settings.Interfaces.ISettingsService settings, SoldeNiaTools.Extras.Communicators.SoldeNiaObservableSerial subCObservableSerial, SoldeNiaTools.Interfaces.IDispatcher dispatcher)
    {
        _settings = settings;
        _serial = subCObservableSerial;
        _dispatcher = dispatcher;
        // Addresses are loaded during construction, before any binding reads them.
        LoadAddresses();
    }

    //PUBLIC PROPERTIES
    /// <summary>
    /// Gets the command to set the <see cref="ActiveAddress"/> to an <see cref="Addresses"/> item.
    /// </summary>
    public RelayCommand<string>? ActivateAddressCmd => _activateAddressCmd ??= new RelayCommand<string>(ActivateAddress);
    /// <summary>
    /// Gets the active Host Name or IP Address.
    /// </summary>
    public string ActiveAddress
    { get => _activeAddress; set { if (Set(ref _activeAddress, value)) { _serial.Append = string.IsNullOrEmpty(value) ? string.Empty : "http://" + ActiveAddress; } } }

    /// <summary>
    /// Gets the command to add an address to the <see cref="Addresses"/>.
    /// </summary>
    public RelayCommand<string>? AddAddressCmd => _addAddressCmd ??= new RelayCommand<string>(AddAddress);
    /// <summary>
    /// Gets the available Host Names and Ip Addresses.
    /// </summary>
    public ObservableCollection<string> Addresses => _addresses;
    /// <summary>
    /// Gets the command to remove an address from the <see cref="Addresses"/>.
    /// </summary>
    public RelayCommand<string>? RemoveAddressCmd => _removeAddressCmd ??= new RelayCommand<string>(RemoveAddress);

    //PRIVATE METHODS
    /// <summary>
    /// Restores the saved addresses and, when there is a serial link to apply it to, the active one.
    /// </summary>
    private void LoadAddresses()
    {
        if (_settings.TryLoad(nameof(Addresses), out string saved))
        {
            _dispatcher.Invoke(() =>
            {
                _addresses.Clear();
                foreach (var address in saved.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    _addresses.Add(address);
                }
            });
        }

        if (_serial != null && _settings.TryLoad(nameof(ActiveAddress), out string active))
        {
            ActiveAddress = active;
        }
    }

    private void ActivateAddress(string address)
    {
        ActiveAddress = address;
        _settings.Update(nameof(ActiveAddress), address);
    }

    /// <summary>
    /// Adds a new, non-empty address and saves the list.
    /// </summary>
    private void AddAddress(string address)
    {
        if (string.IsNullOrWhiteSpace(address) || _addresses.Contains(address))
        {
            return;
        }

        _dispatcher.Invoke(() => _addresses.Add(address));
        SaveAddresses();
    }

    /// <summary>
    /// Removes the address and saves the list; removing the active address deactivates it.
    /// </summary>
    private void RemoveAddress(string address)
    {
        _dispatcher.Invoke(() => _addresses.Remove(address));
        SaveAddresses();
        if (address == ActiveAddress)
        {
            ActivateAddress(string.Empty);
        }
    }

    private void SaveAddresses() => _settings.Update(nameof(Addresses), string.Join(",", _addresses));
}
