/*
 * Holds camera-facing view-model state. CameraInfoViewModel derives a camera generation from the
 * ROM or app version, raises CameraGenerationChanged only when that generation changes, and clears
 * everything when the communicator disconnects. LoggingViewModel exposes start and stop commands
 * that send fixed texts through the communicator, with IsLogging deciding which of the two is
 * enabled. FeatureFlagAttribute is an attribute carrying fixed private defaults.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SoldeNiaTools.Communicators.Interfaces;
using System;
using System.Threading.Tasks;

public sealed partial class CameraInfoViewModel : ObservableObject
{
    private string _cameraGeneration;
    private string _Version;
    private string _RomVersion;
    /// <summary>
    /// Raised with the new generation text, including an empty one on disconnect, only when the
    /// stored value changes.
    /// </summary>
    public event EventHandler<string> CameraGenerationChanged;

    public CameraInfoViewModel(ICommunicator communicator)
    {
        // Only the connect event is used; the communicator is not kept, so this view model never
        // sends anything itself.
        communicator.IsConnectedChanged += Communicator_IsConnectedChanged;
    }

    public string CameraGeneration
    {
        get { return _cameraGeneration; }
        set
        {
            if (Set(ref _cameraGeneration, value))
            {
                CameraGenerationChanged?.Invoke(this, value);
            }
        }
    }

    public string Version
    {
        get { return _Version; }

        set
        {
            if (Set(ref _Version, value))
            {
                UpdateCameraGeneration(value, null);
            }
        }
    }

    public string RomVersion
    {
        get { return _RomVersion; }

        set
        {
            if (Set(ref _RomVersion, value))
            {
                UpdateCameraGeneration(null, value);
            }
        }
    }

    /// <summary>
    /// A dropped link forgets both versions and the generation, so the next camera starts fresh.
    /// </summary>
    private void Communicator_IsConnectedChanged(object sender, bool isConnected)
    {
        if (isConnected) return;
        // Each reset runs UpdateCameraGeneration through the setters when it changes something;
        // the final explicit clear leaves the generation empty whatever those intermediate steps
        // computed.
        Version = string.Empty;
        RomVersion = string.Empty;
        CameraGeneration = string.Empty;
    }

    /// <summary>
    /// A null argument stands for the unchanged value. The generation is the leading number of the
    /// ROM version, which belongs to the hardware, or of the app version while no ROM version is
    /// known: ROM "7.1.2" gives "7". With neither version it is empty.
    /// </summary>
    private void UpdateCameraGeneration(string version, string romVersion)
    {
        // The ROM version wins unless it is null or empty. With ROM empty and version "v12.3",
        // source is "v12.3" and the first run of digits gives "12".
        var source = string.IsNullOrEmpty(romVersion ?? RomVersion) ? version ?? Version : romVersion ?? RomVersion;
        // \d+ takes the first run of digits anywhere in the text, skipping letters before it; text
        // without digits gives no match.
        var major = System.Text.RegularExpressions.Regex.Match(source ?? string.Empty, @"\d+");
        CameraGeneration = major.Success ? major.Value : string.Empty;
    }
}

public sealed class LoggingViewModel : ObservableObject
{
    private readonly ICommunicator _Communicator;
    private bool _IsLogging;
    private int _LoggingFrequency;
    private RelayCommand _StartLogging;
    private RelayCommand _StopLogging;

    /// <summary>
    /// Rejects a null communicator at construction, so the send methods can use it without checks.
    /// </summary>
    public LoggingViewModel(ICommunicator communicator) => _Communicator = communicator ?? throw new ArgumentNullException("The communicator was null.");

    /// <summary>
    /// Camera logging control
    /// </summary>
    public bool IsLogging
    {
        get => _IsLogging;
        private set
        {
            // Both commands' CanExecute depends on this flag, so they are told to re-query only
            // when it changes; reading the properties here creates the commands if they do not
            // exist yet.
            if (Set(ref _IsLogging, value))
            {
                StartLoggingCmd?.RaiseCanExecuteChanged();
                StopLoggingCmd?.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Camera log frequency control
    /// </summary>
    public int LoggingFrequency
    {
        get => _LoggingFrequency;
        set => Set(ref _LoggingFrequency, value);
    }

    /// <summary>
    /// Each command is created on first read and then cached. Start is enabled while not logging
    /// and Stop while logging, so at most one is enabled at a time.
    /// </summary>
    public RelayCommand StartLoggingCmd => _StartLogging ?? (_StartLogging = new RelayCommand(async () => await SendStartCommandAsync(), () => !IsLogging, false));
    public RelayCommand StopLoggingCmd => _StopLogging ?? (_StopLogging = new RelayCommand(async () => await SendStopCommandAsync(), () => IsLogging, false));

    private async Task SendFrequencyAsync(int frequency)
    {
        // A frequency of 5 sends "#LoggingFrequency 5".
        await _Communicator.SendAsync($"#{nameof(LoggingFrequency)} {frequency}");
    }

    private async Task SendStartCommandAsync()
    {
        await _Communicator.SendAsync(ResourceStrings.agp(222092451));
    }

    private async Task SendStopCommandAsync()
    {
        await _Communicator.SendAsync("GET:REGISTRY:DEBUG:PRINT_CONTROL");
    }
}

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = true, Inherited = false)]
internal sealed class FeatureFlagAttribute : Attribute
{
    /// <summary>
    /// These are private and set only by their initializers, so every instance carries the same
    /// values.
    /// </summary>
    private bool IsRequired = true;
    private bool IsReadOnly = true;
    private string Key = ResourceStrings.agp(222071510);
    private bool valid_tags = true;

    public FeatureFlagAttribute()
    {

    }
}
