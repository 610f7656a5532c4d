/*
 * Mirrors a camera's state in a WPF view model over an ICommunicator. Incoming "Name=Value" lines
 * from DataReceived are split, stored in State on the dispatcher and turned into events. The UI's
 * commands send the same "Name=Value" form back to the camera. Connecting requests settings and
 * then status, and disconnecting resets recording, exposure, power and version state. Setters
 * chain derived state: recording availability follows 4K, bursting and recording; the stills
 * estimate is recomputed when disk space, bit rate, resolution, quality or format change; and app,
 * ROM and generation changes each rerun the version check.
 */
using App.Shell;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SoldeNia.Core.Models;
using SoldeNia.Standard.Attributes;
using SoldeNia.Standard.Extensions;
using SoldeNiaTools;
using SoldeNiaTools.Attributes;
using SoldeNiaTools.Communicators.DataTypes;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Converters;
using SoldeNiaTools.Enums;
using SoldeNiaTools.Extensions;
using SoldeNiaTools.Extras;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Interfaces;
using SoldeNiaTools.Messaging.Interfaces;
using SoldeNiaTools.Messaging.Models;
using SoldeNiaTools.Models;
using SoldeNiaTools.Settings.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

public sealed partial class CameraViewModel : ObservableObject, INotifier
{
    #region Fields
    private readonly ICommunicator _communicator;
    private readonly IDialogService _dialogService;
    private readonly IDispatcher _dispatcher;
    private readonly CameraInfoViewModel _discoveryService;
    private string _aEState;
    private double _altitude;
    private float _ambientTemp;
    private string _appVersion = string.Empty;
    private int _bitRate;
    private bool _canRecord;
    /// <summary>
    /// Pictures start out allowed before the camera reports anything, and entering burst mode sets
    /// this back to true.
    /// </summary>
    private bool _canTakePicture = true;
    private float _cpuTemp;
    private RelayCommand _cycleBurstStillCmd;
    private double _depth;
    private double _diskSpaceRemainingGB;
    private RelayCommand _exposureDownCmd;
    private RelayCommand _exposureUpCmd;
    private int _exposureValue;
    private RelayCommand _getDataCmd;
    private bool _hasAltitudeSensor;
    private bool _hasDepthSensor;
    private bool _hasRoll;
    private bool _hasTilt;
    private string _imageFormat;
    private bool _is4K;
    /// <summary>
    /// Null means the exposure mode is unknown, as after a disconnect; every CanUpdate check is
    /// false until the camera reports it.
    /// </summary>
    private bool? _isAutoExposure;
    private bool? _isBursting;
    /// <summary>
    /// Shared by the ambient and CPU temperature setters, so while one warning dialog is open
    /// neither setter opens another.
    /// </summary>
    private bool _isNotificationDialogOpen;
    /// <summary>
    /// Starting ISO before the camera reports one; it lies inside the 25 to 400 range that
    /// UpdateIsoCmd accepts.
    /// </summary>
    private int _iso = 50;
    private RelayCommand _isoDownCmd;
    private RelayCommand _isoUpCmd;
    private bool _isPoweringDown;
    private bool _isRebooting;
    /// <summary>
    /// Null means the recording state is unknown; RecordToggle sets it while a start or stop waits
    /// for the camera's answer.
    /// </summary>
    private bool? _isRecording = false;
    private bool _isSaving;
    private bool _isSending;
    private int _jPEGQuality;
    private string _jPEGResolution;
    private string _lastPictureSaved;
    private string _lastVideoSaved;
    private LensType _lensType;
    private int _maxExposureValue;
    private long _maxShutter;
    private int _minExposureValue;
    private long _minShutter;
    private VideoFormat _preset;
    private TimeSpan _recordingDuration = TimeSpan.Zero;
    private RelayCommand<string> _recordToggleCmd;
    private string _romVersion = string.Empty;
    private double _roll;
    private bool _sDIsEnabled;
    private RelayCommand<string> _sendCmd;
    private string _serialAddress;
    private RelayCommand<bool> _setExposureCmd;
    private RelayCommand<int> _setExposureValueCmd;
    private TimeSpan _shutdownTimeRemaining = TimeSpan.Zero;
    private RelayCommand _shutterDownCmd;
    private Fraction _shutterSpeed;
    private ObservableCollection<Fraction> _shutterSpeeds = new();
    private RelayCommand _shutterUpCmd;
    private string _state = string.Empty;
    private ObservableDictionary<string, string> _stateDetails = new();
    private int _staticFallbackSeconds;
    private string _stillsRemaining;
    private double _tilt;
    private bool _tiltFeatureToggle;
    private RelayCommand _toggleBurstStillCmd;
    private RelayCommand _updateIsoCmd;
    /// <summary>
    /// Starts at the lower bound that the ZoomLevel setter clamps to.
    /// </summary>
    private double _zoomLevel = 1;
    private RelayCommand _zoomCmd;
    #endregion

    #region Constructors
    public CameraViewModel(ICommunicator communicator,
        ISettingsService settingsService,
        string clientID,
        IDialogService dialogService,
        IHelpService helpService,
        IDispatcher dispatcher,
        CameraInfoViewModel discoveryService,
        SoldeNiaTools.Settings.FeatureToggler featureToggler)
    {
        _communicator = communicator;
        _dispatcher = dispatcher;
        _discoveryService = discoveryService;
        _dialogService = dialogService;
        // Each incoming line, connection change and sending change is routed to a handler below;
        // nothing else updates the view model from the camera.
        _communicator.DataReceived += Communicator_DataReceived;
        _communicator.IsConnectedChanged += Communicator_IsConnectedChanged;
        _communicator.IsSendingChanged += Communicator_IsSendingChanged;
        // The handler is the string overload of Communicator_IsSendingChanged, chosen by the
        // event's delegate type, so a generation change reruns the version check.
        discoveryService.CameraGenerationChanged += Communicator_IsSendingChanged;
        // The toggles are read once here, so a change in the feature settings takes effect only
        // for a new view model.
        AltimeterFeatureToggle = featureToggler.IsFeatureOn(ResourceStrings.Get(222081505));
        DepthFeatureToggle = featureToggler.IsFeatureOn(ResourceStrings.Get(222081043));
        DataManagementFeatureToggle = featureToggler.IsFeatureOn(ResourceStrings.Get(222081499));
        TiltFeatureToggle = featureToggler.IsFeatureOn(ResourceStrings.Get(222081484));
        RollFeatureToggle = featureToggler.IsFeatureOn(ResourceStrings.Get(222081028));
    }
    #endregion

    #region Events
    /// <summary>
    /// Receives null when the reported IsRecording value does not parse as a boolean.
    /// </summary>
    public event EventHandler<bool?> RecordingStateChanged;

    public event EventHandler<NotifyEventArgs> Notify;

    /// <summary>
    /// Raised only for an IsPoweringDown line whose value parses as true.
    /// </summary>
    public event EventHandler ShutdownRequested;

    public event EventHandler<string> PictureSaved;

    public event EventHandler<string> VideoSaved;

    /// <summary>
    /// Raised for every line that has a name before '=', including lines already handled by the
    /// more specific events.
    /// </summary>
    public event EventHandler<string> StatusReceived;

    /// <summary>
    /// Subscribes to <see cref="ShutdownRequested"/>.
    /// </summary>
    public void ats(EventHandler handler) => ShutdownRequested += handler;

    /// <summary>
    /// Subscribes to <see cref="RecordingStateChanged"/>.
    /// </summary>
    public void ats(EventHandler<bool?> handler) => RecordingStateChanged += handler;

    /// <summary>
    /// Subscribes to both saved-media events, so the handler hears of every picture and video.
    /// </summary>
    public void ats(EventHandler<string> handler)
    {
        PictureSaved += handler;
        VideoSaved += handler;
    }

    /// <summary>
    /// Removes a handler that <see cref="ats(EventHandler{string})"/> added.
    /// </summary>
    public void atu(EventHandler<string> handler)
    {
        PictureSaved -= handler;
        VideoSaved -= handler;
    }
    #endregion

    #region Properties
    public string AEState { get => _aEState; set => Set(() => AEState, ref _aEState, value); }

    public bool AltimeterFeatureToggle { get; }

    /// <summary>
    /// Exposure compensation applies in auto exposure, and only once the camera has reported
    /// its bounds.
    /// </summary>
    public bool CanUpdateExposure => IsAutoExposure == true && MinExposureValue < MaxExposureValue;

    /// <summary>
    /// ISO and shutter are set by hand only while auto exposure is off.
    /// </summary>
    public bool CanUpdateISO => IsAutoExposure == false && ISOValues.Count > 0;

    public bool CanUpdateShutter => IsAutoExposure == false && ShutterSpeeds.Count > 0;

    public double Altitude { get => _altitude; set => Set(() => Altitude, ref _altitude, value); }

    public float AmbientTemp
    {
        get => _ambientTemp;
        set
        {
            // The value is rounded to a whole degree before comparison, so a reading of 41.6 is
            // stored as 42 and a reading of 41.4 as 41.
            if (Set(() => AmbientTemp, ref _ambientTemp, (float)Convert.ToInt32(value)))
            {
                // The dialog opens only when the rounded value actually changes and reaches the
                // limit, so a steady hot reading warns once.
                if (_ambientTemp >= new TemperatureThresholds().GetAmbientTempLimit() && !_isNotificationDialogOpen)
                {
                    _isNotificationDialogOpen = true;
                    _dialogService.ShowDialog(
                        string.Format(ResourceStrings.Get(222081431), _ambientTemp),
                        ResourceStrings.Get(222081284),
                        MessageBoxButton.OK);
                    // The flag is cleared only after ShowDialog returns, which keeps later
                    // readings from stacking further dialogs while one is shown.
                    _isNotificationDialogOpen = false;
                }
            }
        }
    }

    /// <summary>
    /// A new app or ROM version runs the version check, which waits until all it needs is known.
    /// </summary>
    public string AppVersion { get => _appVersion; set { if (Set(() => AppVersion, ref _appVersion, value)) _ = CheckVersionAsync(); } }

    /// <summary>
    /// Unlike ImageFormat, the stills estimate is recomputed on every assignment, even when the
    /// value did not change.
    /// </summary>
    public int BitRate { get => _bitRate; set { Set(() => BitRate, ref _bitRate, value); UpdateStillsRemaining(); } }

    public bool CanRecord { get => _canRecord; set => Set(() => CanRecord, ref _canRecord, value); }

    public bool CanTakePicture { get => _canTakePicture; set => Set(() => CanTakePicture, ref _canTakePicture, value); }

    public float CPUTemp
    {
        get => _cpuTemp;
        set
        {
            // The camera reports tenths of a degree: a raw 655 becomes 65.5. The value is rounded
            // to an integer before the division.
            float val = (float)Convert.ToInt32(value) / 10;
            if (Set(() => CPUTemp, ref _cpuTemp, val))
            {
                if (_cpuTemp >= new TemperatureThresholds().CpuTempLimit && !_isNotificationDialogOpen)
                {
                    _isNotificationDialogOpen = true;
                    if (_dialogService.ShowDialog(
                        string.Format(ResourceStrings.Get(222081698), CPUTemp),
                        ResourceStrings.Get(222081284),
                        MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // Answering Yes sends one fixed command. The send is not awaited, so the
                        // flag below is cleared as soon as sending starts.
                        _communicator.SendAsync((CommunicationData)ResourceStrings.Get(222081588));
                    }
                    _isNotificationDialogOpen = false;
                }
            }
        }
    }

    public bool DataManagementFeatureToggle { get; }

    public double Depth { get => _depth; set => Set(() => Depth, ref _depth, value); }

    public bool DepthFeatureToggle { get; }

    public double DiskSpaceRemainingGB { get => _diskSpaceRemainingGB; set { Set(() => DiskSpaceRemainingGB, ref _diskSpaceRemainingGB, value); UpdateStillsRemaining(); } }

    /// <summary>
    /// The enabled state of this command and the other step commands is refreshed through
    /// RaiseUpdateCmds.
    /// </summary>
    public RelayCommand ExposureDownCmd => _exposureDownCmd ??= new RelayCommand(
            async () => await ExposureDown(),
            () => CanUpdateExposure);

    public RelayCommand ExposureUpCmd => _exposureUpCmd ??= new RelayCommand(
            ExposureUp,
            () => CanUpdateExposure);

    public int ExposureValue { get => _exposureValue; set => Set(() => ExposureValue, ref _exposureValue, value); }

    /// <summary>
    /// No CanExecute delegate is given, so the command is always enabled; it only requests a status
    /// report.
    /// </summary>
    public RelayCommand GetDataCmd => _getDataCmd ??= new RelayCommand(
        GetData,
        false);

    public bool HasAltitudeSensor { get => _hasAltitudeSensor; set => Set(() => HasAltitudeSensor, ref _hasAltitudeSensor, value); }

    public bool HasDepthSensor { get => _hasDepthSensor; set => Set(() => HasDepthSensor, ref _hasDepthSensor, value); }

    public bool HasRoll { get => _hasRoll; set => Set(() => HasRoll, ref _hasRoll, value); }

    public bool HasTilt { get => _hasTilt; set => Set(() => HasTilt, ref _hasTilt, value); }

    /// <summary>
    /// Choosing the one format named here resets the zoom to 1 and sends it to the camera through
    /// ZoomCmd, which ignores the argument. The stills estimate is then refreshed for the new
    /// format.
    /// </summary>
    public string ImageFormat { get => _imageFormat; set { if (Set(() => ImageFormat, ref _imageFormat, value)) { if (value == ResourceStrings.Get(222081920)) { ZoomLevel = 1; ZoomCmd.Execute(1); } UpdateStillsRemaining(); } } }

    /// <summary>
    /// Recording needs a known recording state, and in 4K it also needs bursting to be explicitly
    /// off; with 4K and bursting unknown it is disabled. The setter is private and is driven by
    /// Preset.
    /// </summary>
    public bool Is4K { get => _is4K; private set { if (Set(() => Is4K, ref _is4K, value)) CanRecord = IsRecording != null && (!Is4K || IsBursting == false); } }

    public bool? IsAutoExposure { get => _isAutoExposure; set => Set(() => IsAutoExposure, ref _isAutoExposure, value); }

    public bool? IsBursting
    {
        get => _isBursting;
        set
        {
            // CanRecord below is recomputed even when the value did not change, so it always
            // matches the current 4K and recording state.
            Set(() => IsBursting, ref _isBursting, value);
            if (value == true)
            {
                CanTakePicture = true;
            }

            CanRecord = IsRecording != null && (!Is4K || IsBursting == false);
        }
    }

    /// <summary>
    /// Only the step commands are refreshed here, because their CanExecute reads ISOValues and the
    /// exposure mode.
    /// </summary>
    public int ISO { get => _iso; set { if (Set(() => ISO, ref _iso, value)) { ISOUpCmd.RaiseCanExecuteChanged(); ISODownCmd.RaiseCanExecuteChanged(); } } }

    public RelayCommand ISODownCmd => _isoDownCmd ??= new RelayCommand(
            IsoDown,
            () => CanUpdateISO);

    public RelayCommand ISOUpCmd => _isoUpCmd ??= new RelayCommand(
            IsoUp,
            () => CanUpdateISO);

    public ObservableCollection<int> ISOValues { get; } = new();

    public bool IsPoweringDown { get => _isPoweringDown; set => Set(() => IsPoweringDown, ref _isPoweringDown, value); }

    public bool IsRebooting { get => _isRebooting; set => Set(() => IsRebooting, ref _isRebooting, value); }

    /// <summary>
    /// Same rule as in Is4K and IsBursting: when IsBursting is null, !IsBursting == true is false,
    /// so 4K recording stays disabled until bursting is known to be off.
    /// </summary>
    public bool? IsRecording { get => _isRecording; set { if (Set(() => IsRecording, ref _isRecording, value)) { if (value == null) { CanRecord = false; } else { CanRecord = Is4K ? !IsBursting == true : true; } } } }

    public bool IsSaving { get => _isSaving; set => Set(() => IsSaving, ref _isSaving, value); }

    public bool IsSending { get => _isSending; set => Set(() => IsSending, ref _isSending, value); }

    public int JPEGQuality { get => _jPEGQuality; set { Set(() => JPEGQuality, ref _jPEGQuality, value); UpdateStillsRemaining(); } }

    public string JPEGResolution { get => _jPEGResolution; set { Set(() => JPEGResolution, ref _jPEGResolution, value); UpdateStillsRemaining(); } }

    public string LastPictureSaved
    {
        get { return _lastPictureSaved; }
        set { Set(() => LastPictureSaved, ref _lastPictureSaved, value); }
    }

    public string LastVideoSaved
    {
        get { return _lastVideoSaved; }
        set { Set(() => LastVideoSaved, ref _lastVideoSaved, value); }
    }

    [Converter(typeof(StringToLensType))]
    public LensType LensType { get => _lensType; set => Set(() => LensType, ref _lensType, value); }

    public int MaxExposureValue { get => _maxExposureValue; set => Set(() => MaxExposureValue, ref _maxExposureValue, value); }

    /// <summary>
    /// The bounds decide which listed speeds StepShutter may choose, so all step commands are
    /// reevaluated when they change.
    /// </summary>
    public long MaxShutter { get => _maxShutter; set { if (Set(() => MaxShutter, ref _maxShutter, value)) { RaiseUpdateCmds(); } } }

    public int MinExposureValue { get => _minExposureValue; set => Set(() => MinExposureValue, ref _minExposureValue, value); }

    public long MinShutter { get => _minShutter; set { if (Set(() => MinShutter, ref _minShutter, value)) { RaiseUpdateCmds(); } } }

    [PropertyConverter(typeof(StringToVideoFormat))]
    [Converter(typeof(StringToVideoFormat))]
    public VideoFormat Preset { get => _preset; set { Set(() => Preset, ref _preset, value); Is4K = value == VideoFormat._2160p30; } }

    [Converter(typeof(StringToTimeSpan))]
    public TimeSpan RecordingDuration { get => _recordingDuration; set => Set(() => RecordingDuration, ref _recordingDuration, value); }

    /// <summary>
    /// No CanExecute delegate is given; whether recording is possible is exposed separately through
    /// CanRecord.
    /// </summary>
    public RelayCommand<string> RecordToggleCmd => _recordToggleCmd ??= new RelayCommand<string>(
            RecordToggle,
            false);

    public double Roll { get => _roll; set => Set(() => Roll, ref _roll, value); }

    public bool RollFeatureToggle { get; }

    public string RomVersion
    {
        get { return _romVersion; }
        set { if (Set(() => RomVersion, ref _romVersion, value)) _ = CheckVersionAsync(); }
    }

    public bool SDIsEnabled { get => _sDIsEnabled; set => Set(() => SDIsEnabled, ref _sDIsEnabled, value); }

    public RelayCommand<string> SendCmd => _sendCmd ??= new RelayCommand<string>(
            Send,
            false);

    public string SerialAddress
    {
        get { return _serialAddress; }
        set { Set(() => SerialAddress, ref _serialAddress, value); }
    }

    public RelayCommand<bool> SetExposureCmd => _setExposureCmd ??= new RelayCommand<bool>(
            SetExposure,
            false);

    public RelayCommand<int> SetExposureValueCmd => _setExposureValueCmd ??= new RelayCommand<int>(
            SetExposure,
            false);

    [Converter(typeof(StringToTimeSpan))]
    public TimeSpan ShutdownTimeRemaining { get => _shutdownTimeRemaining; set => Set(() => ShutdownTimeRemaining, ref _shutdownTimeRemaining, value); }

    public RelayCommand ShutterDownCmd => _shutterDownCmd ??= new RelayCommand(
            ShutterDown,
            () => CanUpdateShutter);

    [Converter(typeof(FractionToNanoSeconds))]
    public Fraction ShutterSpeed
    {
        get => _shutterSpeed;
        set
        {
            // A speed assigned before the camera sends its list of speeds is dropped, not stored.
            if (ShutterSpeeds == null || ShutterSpeeds.Count == 0) return;
            // The requested value is snapped to a listed denominator and kept as 1/denominator, so
            // any numerator other than 1 is lost.
            var val = ShutterSpeeds.Select(f => f.Denominator).Nearest(value.Denominator);
            Set(() => ShutterSpeed, ref _shutterSpeed, new Fraction(1, val));
        }
    }

    public ObservableCollection<Fraction> ShutterSpeeds => _shutterSpeeds;
    public RelayCommand ShutterUpCmd => _shutterUpCmd ??= new RelayCommand(
            ShutterUp,
            () => CanUpdateShutter);

    /// <summary>
    /// Holds the last value reported for each name; a repeated name overwrites its earlier value.
    /// </summary>
    public ObservableDictionary<string, string> State => _stateDetails;

    public int StaticFallbackSeconds { get => _staticFallbackSeconds; set => Set(() => StaticFallbackSeconds, ref _staticFallbackSeconds, value); }

    public string StillsRemaining { get => _stillsRemaining; set => Set(() => StillsRemaining, ref _stillsRemaining, value); }

    public double Tilt
    {
        get => _tilt;
        set
        {
            Set(() => Tilt, ref _tilt, value);
        }
    }

    public bool TiltFeatureToggle
    {
        get { return _tiltFeatureToggle; }
        set { Set(() => TiltFeatureToggle, ref _tiltFeatureToggle, value); }
    }

    public RelayCommand ToggleBurstStillCmd => _toggleBurstStillCmd ??= new RelayCommand(
            () => ToggleBurstStill(),
            false);

    /// <summary>
    /// Enabled for ISO 25 to 400 inclusive.
    /// </summary>
    public RelayCommand UpdateIsoCmd => _updateIsoCmd ??= new RelayCommand(
        UpdateISO,
        () => ISO >= 25 && ISO <= 400);

    /// <summary>
    /// Executing sends the current ZoomLevel to the camera; the command parameter is not used.
    /// </summary>
    public RelayCommand ZoomCmd => _zoomCmd ??= new RelayCommand(() => RaiseCanExecuteChanged(), false);

    public double ZoomLevel
    {
        get => _zoomLevel;
        set
        {
            // Out-of-range values are clamped rather than rejected, so 12 is stored as 10 and 0.5
            // as 1.
            Set(() => ZoomLevel, ref _zoomLevel, value.Clamp(1, 10));
        }
    }
    #endregion

    #region Methods
    private async void GetData()
    {
        // Asks the camera for a status report, which comes back as "Name=Value" lines through
        // DataReceived.
        await SendStatusAsync();
    }

    private async void Communicator_IsConnectedChanged(object sender, bool isConnected)
    {
        if (!isConnected)
        {
            // Clearing the versions and the generation makes the version check wait for fresh
            // values after the next connection.
            IsRecording = false;
            IsAutoExposure = null;
            IsPoweringDown = false;
            IsRebooting = false;
            AppVersion = string.Empty;
            RomVersion = string.Empty;
            _discoveryService.CameraGeneration = string.Empty;
            return;
        }

        // Settings are requested before status, each sequence awaited in turn.
        StaticFallbackSeconds = 0;
        await SendSettingsAsync();
        await SendStatusAsync();
    }

    private async Task CheckVersionAsync()
    {
        // The version check is skipped while a debugger is attached.
        if (Debugger.IsAttached) return;

        // Nothing is checked when neither a required app version nor a required ROM version is
        // configured.
        if (MainApplication.GetPrimaryConfig() == string.Empty && MainApplication.RomVersion == string.Empty) return;

        // Waits until the app version, ROM version and camera generation are all known; each of
        // their setters calls back here.
        if (string.IsNullOrEmpty(AppVersion) || string.IsNullOrEmpty(RomVersion) || string.IsNullOrEmpty(_discoveryService.CameraGeneration)) return;

        // An exact string match on both versions needs no parsing and shows no prompt.
        if (AppVersion == MainApplication.GetPrimaryConfig() && RomVersion == MainApplication.RomVersion) return;

        // When the pattern matches, only the matched part of the reported ROM string is parsed;
        // otherwise the whole string is parsed.
        var romMatch = Regex.Match(RomVersion, ResourceStrings.Get(222080275));
        SubCVersion.TryParse(AppVersion, out var appVersion);
        SubCVersion.TryParse(MainApplication.GetPrimaryConfig(), out var requiredAppVersion);
        SubCVersion.TryParse(romMatch.Success ? romMatch.Value : RomVersion, out var romVersion);
        SubCVersion.TryParse(MainApplication.RomVersion, out var requiredRomVersion);
        SubCVersion.TryParse(MainApplication.GetAppTitle(), out var titleVersion);

        if (_discoveryService.CameraGeneration == ResourceStrings.Get(222090501))
        {
            CheckLegacyVersions(appVersion, romVersion, requiredAppVersion, titleVersion);
            return;
        }

        // A version that did not parse counts as outdated, as does one below the required version.
        if (appVersion is null || romVersion is null || requiredAppVersion > appVersion || requiredRomVersion > romVersion)
        {
            // Cameras reached over Ethernet get a prompt whose action is built with their address;
            // others get a generic prompt with a fixed target.
            var address = (_communicator.Address as EthernetAddress)?.Address;
            if (address == null)
            {
                if (_dialogService.ShowDialog(ResourceStrings.Get(222080765), ResourceStrings.Get(222080535), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Process.Start(ResourceStrings.Get(222081017), ResourceStrings.Get(222080903));
                }
            }
            else if (_dialogService.ShowDialog(ResourceStrings.Get(222080838), ResourceStrings.Get(222080535), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Process.Start(ResourceStrings.Get(222081017), string.Format(ResourceStrings.Get(222081193), address));
            }
        }
    }

    private async Task SendSettingsAsync()
    {
        // Five fixed requests, each awaited before the next is sent, so they reach the camera in
        // this order.
        await _communicator.SendAsync((CommunicationData)ResourceStrings.Get(222081124));
        await _communicator.SendAsync((CommunicationData)ResourceStrings.Get(222081139));
        await _communicator.SendAsync((CommunicationData)ResourceStrings.Get(222081090));
        await _communicator.SendAsync((CommunicationData)ResourceStrings.Get(222081106));
        await _communicator.SendAsync((CommunicationData)ResourceStrings.Get(222081083));
    }

    private async Task SendStatusAsync()
    {
        await _communicator.SendAsync((CommunicationData)ResourceStrings.Get(222078683));
    }

    /// <summary>
    /// The property setter fills the properties from the same "Name=Value" lines; here each
    /// value is also kept in State, the ISO and shutter lists ("a,b,c") are replaced, and the
    /// lines that report an outcome raise their events.
    /// </summary>
    private void Communicator_DataReceived(object sender, string data)
    {
        // Null data, data without '=' (index -1) and data starting with '=' (index 0) are ignored.
        // "ISO = 100" gives the name "ISO" and the value "100"; only the first '=' splits, so
        // "A==b" gives the value "=b".
        var split = data?.IndexOf('=') ?? -1;
        if (split <= 0) return;
        var name = data.Substring(0, split).Trim();
        var value = data.Substring(split + 1).Trim();
        // State is bound to the view, so it is written through the dispatcher.
        _dispatcher.Invoke(() => State[name] = value);
        // At most one of these branches runs for a line, chosen by the exact property name.
        if (name == nameof(LastPictureSaved)) PictureSaved?.Invoke(this, value);
        else if (name == nameof(LastVideoSaved)) VideoSaved?.Invoke(this, value);
        else if (name == nameof(IsRecording)) RecordingStateChanged?.Invoke(this, bool.TryParse(value, out var recording) ? recording : null);
        else if (name == nameof(IsPoweringDown) && bool.TryParse(value, out var poweringDown) && poweringDown) ShutdownRequested?.Invoke(this, EventArgs.Empty);
        else if (name == nameof(ISOValues)) ReplaceList(ISOValues, value, v => int.TryParse(v, out var iso) ? iso : null);
        else if (name == nameof(ShutterSpeeds)) ReplaceList(ShutterSpeeds, value, v => new FractionToNanoSeconds().TryConvert(v, out var speed) ? speed : null);
        // Raised after the specific events, for every line that got past the split check.
        StatusReceived?.Invoke(this, data);
    }

    /// <summary>
    /// The entries that parse replace the list, on the dispatcher; the others are skipped.
    /// </summary>
    private void ReplaceList<T>(ObservableCollection<T> list, string value, Func<string, object> parse) => _dispatcher.Invoke(() =>
    {
        // The list is cleared even if no entry parses. For "100, 200, x", the values 100 and 200
        // are kept, because OfType drops the null from the failed entry.
        list.Clear();
        foreach (var item in value.Split(',').Select(v => parse(v.Trim())).OfType<T>()) list.Add(item);
    });

    /// <summary>
    /// Mirrors the communicator's sending flag for the view.
    /// </summary>
    private void Communicator_IsSendingChanged(object sender, bool isSending) => IsSending = isSending;

    /// <summary>
    /// The generation follows the versions the camera reports, so a new generation is when all
    /// three values the version check waits for may be known.
    /// </summary>
    private async void Communicator_IsSendingChanged(object sender, string generation) => await CheckVersionAsync();

    /// <summary>
    /// The legacy generation is checked on the app version only, against the required version;
    /// a ROM version that fails to parse still counts as outdated.
    /// </summary>
    private void CheckLegacyVersions(SubCVersion app, SubCVersion rom, SubCVersion requiredApp, SubCVersion titleVersion)
    {
        // The title version is passed in but plays no part in the test.
        if (app is null || rom is null || requiredApp > app)
        {
            if (_dialogService.ShowDialog(ResourceStrings.Get(222080765), ResourceStrings.Get(222080535), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Process.Start(ResourceStrings.Get(222081017), ResourceStrings.Get(222080903));
            }
        }
    }

    /// <summary>
    /// A still is estimated from its pixel count ("12MP" or "4000x3000"): 2 bytes a pixel for
    /// Raw, and up to 4 bits a pixel at JPEG quality 100 otherwise. One minute of video at the
    /// bit rate (bits per second) is kept free, so stills never take the room a recording needs.
    /// Without a resolution the count is empty.
    /// </summary>
    private void UpdateStillsRemaining()
    {
        // "4000x3000" gives 12,000,000 pixels and "12MP" gives 12e6. A resolution with no digits
        // gives 0 pixels, which leaves the count empty.
        var sizes = Regex.Matches(JPEGResolution ?? string.Empty, @"\d+").Cast<Match>().Select(m => double.Parse(m.Value)).ToArray();
        var pixels = sizes.Length > 1 ? sizes[0] * sizes[1] : sizes.Length == 1 ? sizes[0] * 1e6 : 0;
        // At JPEG quality 80 a pixel takes 0.4 bytes, so a 12 MP still is estimated at 4.8 MB.
        var bytesPerStill = pixels * (ImageFormat?.StartsWith("Raw") == true ? 2 : JPEGQuality / 200.0);
        if (bytesPerStill <= 0)
        {
            StillsRemaining = string.Empty;
            return;
        }
        // With 50 GB free and a bit rate of 8,000,000, one minute takes 60 MB, leaving 49.94e9
        // bytes; at 4.8 MB a still, that gives 10404 stills.
        var freeBytes = DiskSpaceRemainingGB * 1e9 - BitRate / 8.0 * 60;
        // Floored and never negative, and formatted with the invariant culture so the text does
        // not depend on the machine's locale.
        StillsRemaining = Math.Max(0, Math.Floor(freeBytes / bytesPerStill)).ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The step stops at the bounds the camera reported: at MinExposureValue the value is sent
    /// again unchanged.
    /// </summary>
    private async Task ExposureDown() => SetExposure(Math.Max(MinExposureValue, ExposureValue - 1));

    private void ExposureUp() => SetExposure(Math.Min(MaxExposureValue, ExposureValue + 1));

    private void SetExposure(bool auto)
    {
        // The local mode changes at once, without waiting for the camera to confirm it.
        IsAutoExposure = auto;
        _communicator.SendAsync($"{nameof(IsAutoExposure)}={auto}");
    }

    private void SetExposure(int value)
    {
        ExposureValue = value;
        _communicator.SendAsync($"{nameof(ExposureValue)}={value}");
    }

    /// <summary>
    /// Steps to the next lower listed ISO; at the lowest it stays.
    /// </summary>
    private void IsoDown()
    {
        // With listed values 50, 100 and 200, ISO 100 steps to 50; at 50 it stays at 50, and the
        // value is still sent.
        ISO = ISOValues.Where(v => v < ISO).DefaultIfEmpty(ISO).Max();
        UpdateISO();
    }

    private void IsoUp()
    {
        // Mirrors IsoDown: the smallest listed value above the current one, or the current value
        // when none is higher.
        ISO = ISOValues.Where(v => v > ISO).DefaultIfEmpty(ISO).Min();
        UpdateISO();
    }

    private void UpdateISO() => _communicator.SendAsync($"{nameof(ISO)}={ISO}");

    /// <summary>
    /// Down is the next longer listed exposure time (smaller denominator), up the next shorter.
    /// Reported shutter bounds (nanoseconds) leave out the speeds outside them. The camera gets
    /// the time in nanoseconds, as it reports it.
    /// </summary>
    private void ShutterDown() => StepShutter(false);

    private void ShutterUp() => StepShutter(true);

    private void StepShutter(bool faster)
    {
        // With no speed chosen yet the current value is 0, so stepping faster picks the fastest
        // allowed speed and stepping slower finds nothing.
        var current = ShutterSpeed?.Denominator ?? 0;
        var allowed = ShutterSpeeds.Select(f => f.Denominator)
            .Where(d => MaxShutter <= MinShutter || (1e9 / d >= MinShutter && 1e9 / d <= MaxShutter));
        // DefaultIfEmpty yields 0 at the end of the allowed list, and the check below then leaves
        // the speed unchanged.
        var next = faster ? allowed.Where(d => d > current).DefaultIfEmpty().Min() : allowed.Where(d => d < current).DefaultIfEmpty().Max();
        if (next <= 0) return;
        ShutterSpeed = new Fraction(1, next);
        // 1/250 is sent as 4000000.
        _communicator.SendAsync($"{nameof(ShutterSpeed)}={1_000_000_000 / next}");
    }

    private void RaiseUpdateCmds()
    {
        // Called when the shutter bounds change; each step command reevaluates its CanExecute.
        ShutterUpCmd.RaiseCanExecuteChanged();
        ShutterDownCmd.RaiseCanExecuteChanged();
        ISOUpCmd.RaiseCanExecuteChanged();
        ISODownCmd.RaiseCanExecuteChanged();
        ExposureUpCmd.RaiseCanExecuteChanged();
        ExposureDownCmd.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// "True" or "False" starts or stops recording; any other argument toggles it. The state is
    /// unknown (null) until the camera reports it, which also disables recording meanwhile.
    /// </summary>
    private void RecordToggle(string arg)
    {
        // "True" starts and "False" stops recording. With null, "x" or any other argument, an
        // unknown state counts as not recording, so recording starts.
        var record = bool.TryParse(arg, out var start) ? start : IsRecording != true;
        // Setting the state to null disables CanRecord until the camera reports a new recording
        // state.
        IsRecording = null;
        _communicator.SendAsync($"{nameof(IsRecording)}={record}");
    }

    private void Send(string cmd)
    {
        // Null or empty commands are not sent.
        if (string.IsNullOrEmpty(cmd)) return;
        _communicator.SendAsync(cmd);
    }

    /// <summary>
    /// Bursting becomes still mode and anything else (still or unknown) becomes bursting.
    /// </summary>
    private async Task ToggleBurstStill()
    {
        // Bursting true becomes false; false or null becomes true. The local value is set before
        // the camera confirms it.
        IsBursting = IsBursting != true;
        // The flag is sent as "True" or "False", read back from the property just set.
        await _communicator.SendAsync($"{nameof(IsBursting)}={IsBursting}");
    }

    /// <summary>
    /// Applies the zoom, which ZoomLevel keeps within 1 to 10, on the camera.
    /// </summary>
    private void RaiseCanExecuteChanged() => _communicator.SendAsync($"{nameof(ZoomLevel)}={ZoomLevel.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
    #endregion
}
