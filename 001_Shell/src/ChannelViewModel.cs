/*
 * Exposes one numbered camera channel as an on/off switch for a WPF view. The On and Off commands
 * send "IsOn{Id}=True" or "IsOn{Id}=False" through the communicator. IsOn itself is only changed
 * from outside, and each change makes the setter re-evaluate which of the two commands is enabled.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Settings.Interfaces;

public sealed partial class ChannelViewModel : ObservableObject
{
    #region Fields

    private readonly ICommunicator _commun;

    private bool _isFaulted;
    private bool _isOn;
    private RelayCommand? _offCmd;
    private RelayCommand? _onCmd;
    private readonly string _id;

    #endregion Fields

    #region Constructors

    public ChannelViewModel(ISettingsService settingsService, ICommunicator communicator, string id, bool isOn = false)
    {
        this._commun = communicator;
        _id = id;
    }

    #endregion Constructors

    #region Properties

    public string Id => _id;

    public bool IsFaulted
    {
        get => _isFaulted;
        set => Set(ref _isFaulted, value);
    }

    public bool IsOn
    {
        get => _isOn;

        set
        {
            // Set returns false when the value is unchanged, so the commands are only re-queried
            // on a real change.
            if (!Set(ref _isOn, value)) return;
            OnCmd.RaiseCanExecuteChanged();
            OffCmd.RaiseCanExecuteChanged();
        }
    }

    public RelayCommand OffCmd => _offCmd ??= new RelayCommand(Off, () => IsOn);

    public RelayCommand OnCmd => _onCmd ??= new RelayCommand(On, () => !IsOn);

    #endregion Properties

    #region Methods

    /// <summary>
    /// Asks the camera to switch this channel; IsOn follows when the camera reports
    /// IsOn{Id}, which the property setter routes to this channel.
    /// </summary>
    private async void Off() => await _commun.SendAsync($"{nameof(IsOn)}{_id}={false}");

    /// <summary>
    /// C# formats the bool as "True", so channel "2" sends "IsOn2=True".
    /// </summary>
    private async void On() => await _commun.SendAsync($"{nameof(IsOn)}{_id}={true}");

    #endregion Methods
}
