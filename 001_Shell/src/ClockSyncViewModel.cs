using System;
using System.Collections.Generic;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;

using SoldeNiaTools.Attributes;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Converters;
using SoldeNiaTools.Enums;
using SoldeNiaTools.Extras;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Settings.Interfaces;

public sealed partial class ClockSyncViewModel : ObservableObject
{
    private readonly ICommunicator _communicator;
    private readonly IDialogService _dialogService;

    /// <summary>
    /// _clockMode holds what the Rayfin reports; _clockModeToSet holds the user's pending choice,
    /// so the two can differ until a change is sent.
    /// </summary>
    private RayfinClockMode _clockMode, _clockModeToSet;
    private RelayCommand _enableNtpCmd, _setTimeCmd, _setTimeZoneCmd, _driftThresholdChangedCmd;
    private DateTime _systemDateTime;
    private string _timeZone;
    private float _driftRate;
    private int _driftThreshold;
    /// <summary>
    /// Holds the time zone id and its display name as picked from TimeZones.
    /// </summary>
    private KeyValuePair<string, string> _tzToSet;
    /// <summary>
    /// Used as the NTP server until another value is set.
    /// </summary>
    private string _ntpServer = "time.windows.com";
    private readonly ObservableDictionary<string, string> _timeZones = new ObservableDictionary<string, string>();

    /// <summary>
    /// Instantiates a new <see cref="ClockSyncViewModel"/>
    /// </summary>
    /// <param name="communicator"></param>
    /// <param name="settings"></param>
    /// <param name="dialogService"></param>
    /// <param name="helpService"></param>
    public ClockSyncViewModel(ICommunicator communicator, ISettingsService settings, IDialogService dialogService, IHelpService helpService)
    {
        _communicator = communicator;
        _dialogService = dialogService;
        // Initialize runs before either handler is attached, so no notification or clock change
        // can reach this instance while it is still being set up.
        Initialize();
        // Neither handler is removed here; the static SystemEvents.TimeChanged keeps this instance
        // reachable for the life of the process.
        communicator.Notify += Communicator_Notify;
        Microsoft.Win32.SystemEvents.TimeChanged += SystemEvents_TimeChanged;
    }

    /// <summary>
    /// Fills TimeZones with the PC's zones, id to display name.
    /// </summary>
    private void Initialize()
    {
        foreach (var zone in TimeZoneInfo.GetSystemTimeZones())
        {
            _timeZones.Add(zone.Id, zone.DisplayName);
        }
    }

    private void Communicator_Notify(object? sender, SoldeNiaTools.Messaging.Models.NotifyEventArgs e)
        => Console.WriteLine($@"{sender} says {e}");

    /// <summary>
    /// The PC's clock or zone changed: the cached local zone is dropped, so the next
    /// "local" zone sent is the new one.
    /// </summary>
    private void SystemEvents_TimeChanged(object? sender, EventArgs e) => TimeZoneInfo.ClearCachedData();

    /// <summary>
    /// Gets or sets the <see cref="RayfinClockMode"/>
    /// </summary>
    [Converter(typeof(StringToRayfinClockMode))]
    public RayfinClockMode ClockMode
    {
        get => _clockMode;
        set => Set(ref _clockMode, value);
    }

    /// <summary>
    /// Gets or sets the desired mode the user is configuring the Rayfin
    /// </summary>
    public RayfinClockMode ClockModeToSet
    {
        get => _clockModeToSet;
        set => Set(ref _clockModeToSet, value);
    }

    /// <summary>
    /// Gets the command run when the drift threshold changes
    /// </summary>
    public RelayCommand DriftThresholdChangedCmd
        => _driftThresholdChangedCmd ?? (_driftThresholdChangedCmd = new RelayCommand(DriftThresholdChanged));

    /// <summary>
    /// Gets the command that enables NTP
    /// </summary>
    public RelayCommand EnableNTPCmd
        => _enableNtpCmd ?? (_enableNtpCmd = new RelayCommand(EnableNtp));

    /// <summary>
    /// Gets or sets the current NTP Server for the Rayfin
    /// </summary>
    public string NtpServer
    {
        get => _ntpServer;
        set => Set(ref _ntpServer, value);
    }

    /// <summary>
    /// Gets the clock drift rate
    /// </summary>
    public float NtpClockDrift
    {
        get => _driftRate;
        set => Set(ref _driftRate, value);
    }

    /// <summary>
    /// Gets the clock drift rate threshold
    /// </summary>
    public int NtpClockDriftThreshold
    {
        get => _driftThreshold;
        set => Set(ref _driftThreshold, value);
    }

    /// <summary>
    /// Gets the command to set the time on the Rayfin
    /// </summary>
    public RelayCommand SetTimeCmd
        => _setTimeCmd ?? (_setTimeCmd = new RelayCommand(SetTime));

    /// <summary>
    /// Gets the command to set the <see cref="TimeZone"/> for the Rayfin
    /// </summary>
    public RelayCommand SetTimeZoneCmd => _setTimeZoneCmd ?? (_setTimeZoneCmd = new RelayCommand(SetTimeZone));

    /// <summary>
    /// Gets or sets the <see cref="DateTime"/> of the Rayfin
    /// </summary>
    [Converter(typeof(StringToDateTime))]
    public DateTime SystemDateTime
    {
        get => _systemDateTime;
        set => Set(ref _systemDateTime, value);
    }

    /// <summary>
    /// Gets the current timezone value relative to coordinated universal time (UTC) for the Rayfin
    /// </summary>
    public string TimeZone
    {
        get
        {
            return _timeZone;
        }
        set => Set(ref _timeZone, value);
    }

    /// <summary>
    /// Gets the list of TimeZone Id's/ Display Names
    /// </summary>
    public ObservableDictionary<string, string> TimeZones => _timeZones;

    /// <summary>
    /// Gets or sets the KeyValuePair for displaying by id and relative display name
    /// </summary>
    public KeyValuePair<string, string> TimeZoneToSet
    {
        get => _tzToSet;
        set => Set(ref _tzToSet, value);
    }

    private async void EnableNtp()
    {
        await _communicator.SendAsync("Clock/ntpServer=" + NtpServer);
        await _communicator.SendAsync("Clock/mode=" + ClockModeToSet);
    }

    /// <summary>
    /// Sends the PC's local time.
    /// </summary>
    private async void SetTime()
        => await _communicator.SendAsync("Clock/time=" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));

    /// <summary>
    /// With no zone chosen the key is null, and SendTimeZone sends the PC's own zone.
    /// </summary>
    private void SetTimeZone() => SendTimeZone(TimeZoneToSet.Key);

    private static string GetLocalTimeZone() => TimeZoneInfo.Local.Id;

    private async void SendTimeZone(string zone)
    {
        // Null, empty or "Local" means the PC's own zone; if GetLocalTimeZone gives null or empty,
        // nothing is sent.
        if (string.IsNullOrEmpty(zone) || zone == "Local")
        {
            var localZone = GetLocalTimeZone();
            if (!string.IsNullOrEmpty(localZone))
            {
                await _communicator.SendAsync("Clock/timezone=" + localZone);
            }
        }
        else
        {
            // Any other value is sent as given, without checking it against TimeZones.
            await _communicator.SendAsync("Clock/timezone=" + zone);
        }
    }

    private void DriftThresholdChanged() => SendDrift(NtpClockDriftThreshold);

    /// <summary>
    /// A drift of 500 sends "Clock/driftThreshold=500"; as async void, failures are not returned to
    /// the caller.
    /// </summary>
    private async void SendDrift(long drift)
    {
        await _communicator.SendAsync(string.Format("Clock/driftThreshold={0}", drift));
    }
}
