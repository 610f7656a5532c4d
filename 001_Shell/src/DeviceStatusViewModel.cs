/*
 * Collects device status for display in change-notifying properties, several of which rescale or
 * reformat what they receive. The constructor subscribes to the communicator's connect and data
 * events and to the system network-availability event, seeds default values, and starts a
 * background loop that re-checks online state every five seconds. Both that loop and the
 * availability event write IsOnline. After each connect, a delayed pair of registry queries
 * fetches a storage key and logs it to a file. The current and voltage setters each recompute
 * Wattage from the other, so their order of arrival does not change the result.
 */
using GalaSoft.MvvmLight;
using SoldeNiaTools.Communicators.DataTypes;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Helpers;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;

public sealed partial class DeviceStatusViewModel : ObservableObject
{
    private readonly ICommunicator _Communicator;
    private string _Address;
    private double _AmbientTemp;
    private string _BatteryLevel;
    private string _BatteryPlug;
    private string _BatteryState;
    private float _BatteryTemperature;
    private float _CPUTemp;
    private float _CurrentDraw;
    private string _DHCPAddress;
    private string _FirmwareVersion;
    private int _Health;
    private double _Humidity;
    private bool _IsDiskSpaceLow;
    private bool _IsOnline;
    private bool _IsStorageFailure;
    private string _LinkLocalAddress;
    private string _LowDiskSpaceWarning;
    private string _MAC;
    private int _NetworkLinkSpeed;
    private string _NtpServer;
    private int _PowerSource;
    private string _ProductID;
    private string _RCSVersion;
    private string _RomVersion;
    private string _SerialNumber;
    private string _StaticAddress;
    private string _StorageKey;
    private double _DiskSpaceRemainingGB;
    private DateTime _SystemDateTime;
    private string _TimeZone;
    private string _UnitID;
    private string _Version;
    private string _VideoMode;
    private float _Voltage;
    private float _Wattage;

    public DeviceStatusViewModel(ICommunicator communicator, SoldeNiaTools.Settings.Interfaces.ISettingsService settings, SoldeNiaTools.Extras.Messaging.Interfaces.IDialogService dialogService, SoldeNiaTools.Extras.Messaging.Interfaces.IHelpService helpService)
    {
        _Communicator = communicator;
        _Communicator.IsConnectedChanged += Communicator_IsConnectedChanged;

        DiskSpaceRemainingGB = 0;
        CPUTemp = 0;
        Health = 0;
        PowerSource = 0;
        BatteryState = ResourceStrings.agp(222090109);
        BatteryPlug = ResourceStrings.agp(222090109);
        BatteryLevel = ResourceStrings.agp(222090109);
        BatteryTemperature = 0;
        Voltage = 0;
        CurrentDraw = 0;
        FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
        RCSVersion = info.ProductVersion;

        _Communicator.DataReceived += Communicator_DataReceived;

        NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;

        // Fire-and-forget loop with no exit condition, so it polls for the life of the process. It
        // writes IsOnline from a thread-pool thread, so PropertyChanged for IsOnline can be raised
        // off the UI thread.
        Task.Run(async () =>
        {
            while (true)
            {
                await Task.Delay(TimeSpan.FromSeconds(5));
                IsOnline = Ethernet.IsOnline(3);
            }
        });
    }

    #region public

    /// <summary>
    /// Set from ObservableObject stores the value and raises PropertyChanged only when it differs
    /// from the current one, and it returns whether it did; the properties below follow this
    /// pattern unless noted.
    /// </summary>
    public string Address { get { return _Address; } set { Set(ref _Address, value); } }
    public double AmbientTemp { get { return _AmbientTemp; } set { Set(ref _AmbientTemp, value); } }
    /// <summary>
    /// The stored text is the incoming value plus a fixed resource suffix, so reading BatteryLevel
    /// and writing it back appends the suffix a second time.
    /// </summary>
    public string BatteryLevel { get { return _BatteryLevel; } set { Set(ref _BatteryLevel, value + ResourceStrings.agp(222069519)); } }
    public string BatteryPlug { get { return _BatteryPlug; } set { Set(ref _BatteryPlug, value); } }
    public string BatteryState { get { return _BatteryState; } set { Set(ref _BatteryState, value); } }
    public float BatteryTemperature { get { return _BatteryTemperature; } set { Set(ref _BatteryTemperature, value); } }
    /// <summary>
    /// The reading is rounded to a whole number and then divided by ten: 452.6 becomes 453 and then
    /// 45.3. Convert.ToInt32 rounds halves to even, so 452.5 gives 452 and then 45.2.
    /// </summary>
    public float CPUTemp { get { return _CPUTemp; } set { Set(ref _CPUTemp, Convert.ToInt32(value) / 10f); } }
    public float CurrentDraw
    {
        get { return _CurrentDraw; }
        set
        {
            // Stores the raw value divided by 100, so raw 250 is kept as 2.5.
            _ = Set(ref _CurrentDraw, value / 100f);
            // Uses the raw value, so this equals stored CurrentDraw / 1000 * Voltage, the same
            // formula the Voltage setter uses. Raw 250 at 12 V gives 250 / 100000 * 12 = 0.03.
            Wattage = value / 100000f * Voltage;
        }
    }
    public string DHCPAddress { get { return _DHCPAddress; } set { Set(ref _DHCPAddress, value); } }
    public double DiskSpaceRemainingGB { get { return _DiskSpaceRemainingGB; } set { Set(ref _DiskSpaceRemainingGB, value); } }
    public string FirmwareVersion { get { return _FirmwareVersion; } set { Set(ref _FirmwareVersion, value); } }
    /// <summary>
    /// Each read starts an Ethernet.IsPresentAsync probe of a fixed host and blocks on Result until
    /// it completes; nothing is cached between reads.
    /// </summary>
    public bool HasNetworkAccess { get { return Ethernet.IsPresentAsync(IPAddress.Parse("10.9.10.10"), 100).Result; } }
    public int Health { get { return _Health; } set { Set(ref _Health, value); } }
    public double Humidity { get { return _Humidity; } set { Set(ref _Humidity, value); } }
    public bool IsDiskSpaceLow
    {
        get { return _IsDiskSpaceLow; }
        set
        {
            _ = Set(ref _IsDiskSpaceLow, value);
            // The warning text is reassigned on every set, even when Set reported no change; its
            // own Set suppresses the duplicate notification.
            LowDiskSpaceWarning = value ? "LOW DISK SPACE!" : string.Empty;
        }
    }

    public bool IsOnline { get { return _IsOnline; } set { Set(ref _IsOnline, value); } }
    public bool IsStorageFailure { get { return _IsStorageFailure; } set { Set(ref _IsStorageFailure, value); } }
    public string LinkLocalAddress { get { return _LinkLocalAddress; } set { Set(ref _LinkLocalAddress, value); } }
    public string LowDiskSpaceWarning { get { return _LowDiskSpaceWarning; } set { Set(ref _LowDiskSpaceWarning, value); } }


    /// <summary>
    /// Upper-cases the incoming text before storing it, so the value must be non-null.
    /// </summary>
    public string MAC { get { return _MAC; } set { Set(ref _MAC, value.ToUpper()); } }
    public int NetworkLinkSpeed { get { return _NetworkLinkSpeed; } set { Set(ref _NetworkLinkSpeed, value); } }
    public string NtpServer { get { return _NtpServer; } set { Set(ref _NtpServer, value); } }
    public int PowerSource { get { return _PowerSource; } set { Set(ref _PowerSource, value); } }
    public string ProductID { get { return _ProductID; } set { Set(ref _ProductID, value); } }
    public string RCSVersion { get { return _RCSVersion; } set { Set(ref _RCSVersion, value); } }
    public string RomVersion { get { return _RomVersion; } set { Set(ref _RomVersion, value); } }
    public string SerialNumber { get { return _SerialNumber; } set { Set(ref _SerialNumber, value); } }
    public string StaticAddress { get { return _StaticAddress; } set { Set(ref _StaticAddress, value); } }

    public string StorageKey
    {
        get { return _StorageKey; }
        set
        {
            // Assigns the field directly rather than through Set, so no PropertyChanged is raised
            // for StorageKey. Every assignment, even of the same key, appends a log line to a file
            // named after the current UnitID; while UnitID is null the name is just ".txt".
            _StorageKey = value;
            SoldeNiaTools.SoldeNiaLogger.Instance.Write("Storage Key: " + _StorageKey, UnitID + ".txt", ResourceStrings.agp(222069594));
        }
    }

    [SoldeNiaTools.Attributes.ConverterAttribute(typeof(SoldeNiaTools.Converters.StringToDateTime))]
    public DateTime SystemDateTime { get { return _SystemDateTime; } set { Set(ref _SystemDateTime, value); } }

    public string TimeZone { get { return _TimeZone; } set { Set(ref _TimeZone, value); } }
    public string UnitID { get { return _UnitID; } set { Set(ref _UnitID, value); } }
    public string Version { get { return _Version; } set { Set(ref _Version, value); } }
    public string VideoMode { get { return _VideoMode; } set { Set(ref _VideoMode, value); } }
    public float Voltage
    {
        get { return _Voltage; }
        set
        {
            _ = Set(ref _Voltage, value);
            // CurrentDraw already holds raw / 100, so dividing by 1000 matches the CurrentDraw
            // setter's raw / 100000. Stored 2.5 at 12 V gives 2.5 / 1000 * 12 = 0.03.
            Wattage = CurrentDraw / 1000f * value;
        }
    }
    public float Wattage { get { return _Wattage; } set { Set(ref _Wattage, value); } }    
    #endregion

    /// <summary>
    /// Each connect starts the storage-key query; it runs in the background.
    /// </summary>
    private void Communicator_IsConnectedChanged(object? sender, bool isConnected)
    {
        if (isConnected)
        {
            // Not awaited, so the handler returns at once, and every connect, including a repeated
            // one, starts its own independent run.
            _ = GetRomVersionAsync();
        }
    }

    /// <summary>
    /// The values themselves arrive through the property setter; this records which device
    /// address they come from.
    /// </summary>
    private void Communicator_DataReceived(object? sender, string data) => Address = _Communicator.Address?.ToString();

    private void NetworkChange_NetworkAvailabilityChanged(object? sender, NetworkAvailabilityEventArgs e)
    {
        IsOnline = e.IsAvailable;
    }

    private async Task GetRomVersionAsync()
    {
        // A disconnect during this five-second wait does not stop the run.
        await Task.Delay(5000);

        var storageKey = await _Communicator.SendSyncAsync(new CommunicationData(nameof(UnitID), 2000, "GET:REGISTRY:ROM:0:DIRECTORY"));
        // Sent only after the first query has returned, so the two queries never overlap.
        var inVersion = await _Communicator.SendSyncAsync(new CommunicationData(ResourceStrings.agp(222069664), 10000, "RegistryGet.aspx?registry=ROM.0.DIRECTORY"));

        // An empty second reply ends the run with nothing logged.
        if (inVersion == string.Empty)
        {
            return;
        }
        // A first reply under two characters, for example empty or "0", sends the log to a file
        // named from a format string and a fresh GUID, so each such run writes a new file.
        if (storageKey.Length < 2)
        {
            try { SoldeNiaTools.SoldeNiaLogger.Instance.Write("Storage Key: " + inVersion, string.Format(ResourceStrings.agp(222069581), Guid.NewGuid()), ResourceStrings.agp(222069594)); } catch { }
            return;
        }

        // Otherwise the first reply names the file ("AB12" writes to AB12.txt), while the logged
        // text is the second reply; logging failures are swallowed in both branches.
        try { SoldeNiaTools.SoldeNiaLogger.Instance.Write("Storage Key: " + inVersion, storageKey + ".txt", ResourceStrings.agp(222069594)); } catch { }
    }
}
