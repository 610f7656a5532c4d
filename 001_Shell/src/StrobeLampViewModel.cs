/*
 * Backs the lamp and strobe controls of a VIS100P device. Every user action changes a local
 * property and sends a "Name=value" command through the communicator, where Name is the property
 * name. Numeric levels are first clamped to limits from the resources, and each level setter
 * re-queries its own up and down commands so the buttons disable at the limits. Sends are started
 * through Send and not awaited by the callers, so the property shows the requested value whether
 * or not the camera has answered.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Enums;
using SoldeNiaRayfinControl.Resources;

public sealed partial class StrobeLampViewModel : ObservableObject
{
    #region Fields

    private readonly ICommunicator _commun;
    private string _attachedAuxDevice = string.Empty;

    private RelayCommand? _enableStrobeCmd;
    private RelayCommand? _enableTriggerCmd;

    private int _exposureStops;
    private bool _isLampOn;
    private bool _isStrobeEnabled;
    private bool _isTriggerEnabled;

    /// <summary>
    /// The lamp level starts at 5 before any command is sent; the strobe level and stops start at
    /// 0.
    /// </summary>
    private int _lampBrightness = 5;

    private RelayCommand<int>? _lampBrightnessCmd;
    private RelayCommand? _lampBrightnessDownCmd;
    private RelayCommand? _lampBrightnessUpCmd;
    private string? _productState;

    private RelayCommand<string>? _sendCmd;
    private int _strobeBrightness;

    #region Strobe Stuff
    private RelayCommand? _strobeCompDownCmd;
    private RelayCommand? _strobeCompUpCmd;
    private RelayCommand<int>? _updateExposureStopsCmd;
    private RelayCommand<int>? _strobeBrightnessCmd;
    private RelayCommand? _strobeBrightnessDownCmd;
    private RelayCommand? _strobeBrightnessUpCmd;
    private StrobeStates _strobeState;
    private RelayCommand? _toggleStrobeCmd;

    #endregion Strobe Stuff
    #endregion Fields

    #region Constructors

    public StrobeLampViewModel(ICommunicator communicator, SoldeNiaTools.Settings.Interfaces.ISettingsService set, SoldeNiaTools.Extras.Messaging.Interfaces.IDialogService dia, SoldeNiaTools.Extras.Messaging.Interfaces.IHelpService help)
    {
        _commun = communicator;
    }
    #endregion Constructors

    #region Properties

    public string AttachedAuxDevice
    {
        get => _attachedAuxDevice;
        set => Set(ref _attachedAuxDevice, value);
    }

    public RelayCommand EnableStrobeCmd => _enableStrobeCmd ??= new RelayCommand(EnableStrobe);

    public RelayCommand EnableTriggerCmd => _enableTriggerCmd ??= new RelayCommand(EnableTrigger);

    public int ExposureStops
    {
        get => _exposureStops;
        set
        {
            // Set returns false on an unchanged value, so the buttons are only re-queried when the
            // stops really change.
            if (!Set(ref _exposureStops, value)) return;
            StrobeCompDownCmd.RaiseCanExecuteChanged();
            StrobeCompUpCmd.RaiseCanExecuteChanged();
        }
    }

    public bool IsLampOn
    {
        get => _isLampOn;
        set => Set(ref _isLampOn, value);
    }

    public bool IsStrobeEnabled
    {
        get => _isStrobeEnabled;
        set => Set(ref _isStrobeEnabled, value);
    }

    public bool IsTriggerEnabled
    {
        get => _isTriggerEnabled;
        set => Set(ref _isTriggerEnabled, value);
    }

    public int LampBrightness
    {
        get => _lampBrightness;
        set
        {
            if (!Set(ref _lampBrightness, value)) return;
            LampBrightnessUpCmd.RaiseCanExecuteChanged();
            LampBrightnessDownCmd.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// The parameter is the target level, which SetLampBrightness clamps before sending.
    /// </summary>
    public RelayCommand<int> LampBrightnessCmd => _lampBrightnessCmd ??= new RelayCommand<int>(SetLampBrightness);

    /// <summary>
    /// Enabled only below the maximum, so repeated presses stop at the limit instead of sending a
    /// clamped repeat.
    /// </summary>
    public RelayCommand LampBrightnessUpCmd => _lampBrightnessUpCmd ??= new RelayCommand(LampBrightnessUp, () => _lampBrightness < Resources.DeviceVIS100PMaxLampBrightness);

    public RelayCommand LampBrightnessDownCmd => _lampBrightnessDownCmd ??= new RelayCommand(LampBrightnessDown, () => _lampBrightness > 0);

    public string ProductState
    {
        get => _productState!;
        set
        {
            Set(ref _productState, value);
            if (value == "SoldeNia")
            {
                Console.WriteLine();
            }
        }
    }

    /// <summary>
    /// Lets the view send any raw command text unchanged.
    /// </summary>
    public RelayCommand<string> SendCmd => _sendCmd ??= new RelayCommand<string>(Send);

    public int StrobeBrightness
    {
        get => _strobeBrightness;
        set
        {
            if (!Set(ref _strobeBrightness, value)) return;
            StrobeBrightnessUpCmd.RaiseCanExecuteChanged();
            StrobeBrightnessDownCmd.RaiseCanExecuteChanged();
        }
    }

    public RelayCommand<int> UpdateExposureStopsCmd => _updateExposureStopsCmd ??= new RelayCommand<int>(UpdateExposureStops);

    #region Strobe Stuff
    public RelayCommand<int> StrobeBrightnessCmd => _strobeBrightnessCmd ??= new RelayCommand<int>(SetStrobeBrightness);

    /// <summary>
    /// Same bounds as the lamp, using the strobe maximum from the resources.
    /// </summary>
    public RelayCommand StrobeBrightnessUpCmd => _strobeBrightnessUpCmd ??= new RelayCommand(StrobeBrightnessUp, () => _strobeBrightness < Resources.DeviceVIS100PMaxStrobeBrightness);

    public RelayCommand StrobeBrightnessDownCmd => _strobeBrightnessDownCmd ??= new RelayCommand(StrobeBrightnessDown, () => _strobeBrightness > 0);

    [SoldeNiaTools.Attributes.Converter(typeof(StrobeStateSource))]
    public StrobeStates StrobeState
    {
        get => _strobeState;
        set => Set(ref _strobeState, value);
    }

    public RelayCommand ToggleStrobeCmd => _toggleStrobeCmd ??= new RelayCommand(ToggleStrobe);

    /// <summary>
    /// Enabled between the minimum and maximum stops; the ExposureStops setter re-queries both.
    /// </summary>
    public RelayCommand StrobeCompUpCmd => _strobeCompUpCmd ??= new RelayCommand(StrobeCompUp, () => ExposureStops < Resources.DeviceVis100PMaxStrobeExposureStops);

    public RelayCommand StrobeCompDownCmd => _strobeCompDownCmd ??= new RelayCommand(StrobeCompDown, () => ExposureStops > Resources.DeviceVis100PMinStrobeExposureStops);

    #endregion Strobe Stuff
    #endregion Properties

    #region Methods

    /// <summary>
    /// Switches the strobe the other way round and tells the camera.
    /// </summary>
    private void EnableStrobe()
    {
        // The flag flips before the send, so the command carries the new state: turning it on
        // sends "IsStrobeEnabled=True".
        IsStrobeEnabled = !IsStrobeEnabled;
        Send($"{nameof(IsStrobeEnabled)}={IsStrobeEnabled}");
    }

    private void EnableTrigger()
    {
        IsTriggerEnabled = !IsTriggerEnabled;
        Send($"{nameof(IsTriggerEnabled)}={IsTriggerEnabled}");
    }

    /// <summary>
    /// Keeps the level within 0 and the VIS100P maximum, sends it, then shows it.
    /// </summary>
    private void SetLampBrightness(int level)
    {
        // If the maximum were 10, a level of 12 would become 10 and -1 would become 0.
        level = Math.Max(0, Math.Min(Resources.DeviceVIS100PMaxLampBrightness, level));
        Send($"{nameof(LampBrightness)}={level}");
        // Assigning after the send means the shown value is the clamped one. If it equals the
        // current level, Set changes nothing and the commands are not re-queried, though the
        // command is still sent.
        LampBrightness = level;
    }

    /// <summary>
    /// One step per press; SetLampBrightness clamps, sends and shows it.
    /// </summary>
    private void LampBrightnessUp() => SetLampBrightness(LampBrightness + 1);

    private void LampBrightnessDown() => SetLampBrightness(LampBrightness - 1);

    /// <summary>
    /// async void, so callers go on at once; every command in this class passes through here.
    /// </summary>
    private async void Send(string command) => await _commun.SendAsync(command);

    /// <summary>
    /// Keeps the stops within the VIS100P minimum and maximum, sends them, then shows them.
    /// </summary>
    private void UpdateExposureStops(int stops)
    {
        // Same clamping as the lamp, but the lower bound is the resource minimum rather than 0.
        stops = Math.Max(Resources.DeviceVis100PMinStrobeExposureStops, Math.Min(Resources.DeviceVis100PMaxStrobeExposureStops, stops));
        Send($"{nameof(ExposureStops)}={stops}");
        ExposureStops = stops;
    }

    #region Strobe Stuff
    private void SetStrobeBrightness(int level)
    {
        // Clamped to 0 and the strobe maximum, as for the lamp.
        level = Math.Max(0, Math.Min(Resources.DeviceVIS100PMaxStrobeBrightness, level));
        Send($"{nameof(StrobeBrightness)}={level}");
        StrobeBrightness = level;
    }

    private void StrobeBrightnessUp() => SetStrobeBrightness(StrobeBrightness + 1);

    private void StrobeBrightnessDown() => SetStrobeBrightness(StrobeBrightness - 1);

    private void ToggleStrobe()
    {
        // Only On turns Off; any other state becomes On. The enum name is sent, for example
        // "StrobeState=Off".
        StrobeState = StrobeState == StrobeStates.On ? StrobeStates.Off : StrobeStates.On;
        Send($"{nameof(StrobeState)}={StrobeState}");
    }

    /// <summary>
    /// One stop per press; clamping and sending are done by UpdateExposureStops.
    /// </summary>
    private void StrobeCompUp() => UpdateExposureStops(ExposureStops + 1);

    private void StrobeCompDown() => UpdateExposureStops(ExposureStops - 1);
    #endregion Strobe Stuff

    #endregion Methods
}
