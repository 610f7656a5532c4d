/*
 * Holds the burst and still capture settings a view binds to, and turns each user change into a
 * text command sent through the communicator, such as "set_burst_rate 3" or "start_burst". When
 * the communicator reports a connection, the class asks for "get_resolutions". Replies of the form
 * "JPEGResolutions=..." or "RawResolutions=..." arrive through DataReceived and refill the
 * matching list on the dispatcher's thread. The up and down commands first change the bound
 * number, which re-queries both commands' enabled state, and then send the new value.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;

using SoldeNiaTools.Communicators.DataTypes;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Models;
using SoldeNiaTools.Interfaces;
using SoldeNiaTools.Settings.Interfaces;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNia.Standard.Helpers;

public sealed partial class BurstSettingsViewModel : ObservableObject
{
    private readonly ICommunicator _communicator;
    /// <summary>
    /// Used only by OnMessageReceived, so the bound lists change on the dispatcher's thread rather
    /// than on the thread that raises DataReceived.
    /// </summary>
    private readonly IDispatcher _dispatcher;
    private readonly ObservableCollection<string> _imageFormats = new ObservableCollection<string>() { "Raw", "JPEG" };
    /// <summary>
    /// Both resolution lists start empty and are filled only from camera replies. The same
    /// instances are always exposed, so bindings see each Clear and Add.
    /// </summary>
    private readonly ObservableCollection<string> _jPEGResolutions = new ObservableCollection<string>();
    private readonly ObservableCollection<string> _rawResolutions = new ObservableCollection<string>();

    private string _burstDirectory;
    private string _burstName;
    private int _burstRate;
    private string _imageFormat;
    private bool? _isBursting;
    private bool _isRecording;
    private int _jPEGQuality;
    private string _jPEGResolution;
    private RelayCommand _jPEGQualityDownCmd;
    private RelayCommand _jPEGQualityUpCmd;
    private RelayCommand _burstRateDownCmd;
    private RelayCommand _burstRateUpCmd;
    private RelayCommand _setStillsDirectoryCmd;
    private RelayCommand _setBurstDirectoryCmd;
    private RelayCommand _stillNameChangedCmd;
    private RelayCommand _startBurstCmd;
    private RelayCommand _stopBurstCmd;
    private RelayCommand _burstNameChangedCmd;
    private RelayCommand<int> _updateJPEGQualityCmd;
    private RelayCommand<int> _updateBurstRateCmd;
    private RelayCommand<int> _updateMaxFilesPerDirectoryCmd;
    private RelayCommand _jpegResolutionCmd;
    private RelayCommand<string> _rawResolutionCmd;
    private RelayCommand<string> _imageFormatCmd;
    private RelayCommand _maxFilesUpCmd;
    /// <summary>
    /// Starts at 1000, the upper bound that MaxFilesUpCmd allows, so the up command is disabled
    /// until the value is lowered.
    /// </summary>
    private int _maxFilesPerDirectory = 1000;
    private string _stillsDirectory;
    private bool _showJpgResolutions;
    private RelayCommand _maxFilesDownCmd;
    private string _stillName;

    /// <summary>
    /// The events are subscribed here, so the resolution request on connect and the reply parsing
    /// work as soon as the object exists. The JPEG list is shown before any format is chosen.
    /// </summary>
    public BurstSettingsViewModel(
        ICommunicator communicator, 
        ISettingsService settings,
        IDialogService dialogService,
        IDispatcher dispatcher  
    )
    {
        _communicator = communicator;
        _dispatcher = dispatcher;
        communicator.IsConnectedChanged += OnConnectionChanged;
        communicator.DataReceived += OnMessageReceived;
        ShowJpgResolutions = true;
    }

    public string BurstDirectory
    {
        get => _burstDirectory;
        // Backslashes are dropped before the helper removes characters it treats as illegal on
        // Windows; for example, a typed bursts\day1 reaches the helper as burstsday1.
        set => Set(ref _burstDirectory, SoldeNia.Standard.Helpers.Paths.RemoveIllegalPathCharacters(value.Replace(@"\", string.Empty), SoldeNia.Standard.Helpers.Paths.FileSystem.Windows, true));
    }

    public string BurstName
    {
        get => _burstName;
        set => Set(ref _burstName, value);
    }

    /// <summary>
    /// Sends the current BurstName, so the view must have updated the property before it runs this
    /// command.
    /// </summary>
    public RelayCommand BurstNameChangedCmd => _burstNameChangedCmd ??= new RelayCommand(OnBurstNameChanged);

    public int BurstRate
    {
        get => _burstRate;
        set
        {
            // Set returns true only when the stored value actually changes, so the two step
            // commands re-query their enabled state only then.
            if (Set(ref _burstRate, value))
            {
                BurstRateDownCmd.RaiseCanExecuteChanged();
                BurstRateUpCmd.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Button steps keep the rate within 0 to 4: down is enabled above 0 and up below 4, so at 4
    /// only down is available.
    /// </summary>
    public RelayCommand BurstRateDownCmd => _burstRateDownCmd ??= new RelayCommand(DecreaseBurstRate, () => BurstRate > 0);

    public RelayCommand BurstRateUpCmd => _burstRateUpCmd ??= new RelayCommand(IncreaseBurstRate, () => BurstRate < 4);

    public string ImageFormat
    {
        get => _imageFormat;
        set
        {
            // Null becomes "Raw", and any value beginning with "Raw" is held as "Raw", as
            // UpdateImageFormatAsync sends it.
            if (value == null)
                value = "Raw"; //Default value
            if (value.StartsWith("Raw"))
                value = "Raw";

            Set(ref _imageFormat, value);
        }
    }
    public RelayCommand<string> ImageFormatCmd => _imageFormatCmd ??= new RelayCommand<string>(UpdateImageFormatAsync);

    public ObservableCollection<string> ImageFormats => _imageFormats;

    public bool? IsBursting
    {
        get => _isBursting;
        set => Set(ref _isBursting, value);
    }

    public bool IsRecording 
    {
        get => _isRecording;
        set => Set(ref _isRecording, value);
    }

    public int JPEGQuality
    {
        get => _jPEGQuality;
        set
        {
            if (Set(ref _jPEGQuality, value))
            {
                JPEGQualityDownCmd.RaiseCanExecuteChanged();
                JPEGQualityUpCmd.RaiseCanExecuteChanged();
            }
        }
    }
    public RelayCommand JPEGQualityDownCmd => _jPEGQualityDownCmd ??= new RelayCommand(DecreaseJpegQuality, () => JPEGQuality > 0);
    public RelayCommand JPEGQualityUpCmd => _jPEGQualityUpCmd ??= new RelayCommand(IncreaseJpegQuality, () => JPEGQuality < 100);

    public string JPEGResolution
    {
        get => _jPEGResolution;
        set => Set(ref _jPEGResolution, value);
    }
    /// <summary>
    /// Sends the JPEGResolution property, unlike RawResolutionCmd, which sends its parameter.
    /// </summary>
    public RelayCommand JpegResolutionCmd => _jpegResolutionCmd ??= new RelayCommand(OnJpegResolutionChanged);

    public ObservableCollection<string> JPEGResolutions => _jPEGResolutions;

    public RelayCommand MaxFilesDownCmd => _maxFilesDownCmd ??= new RelayCommand(DecreaseMaxFiles, () => MaxFilesPerDirectory > 0);

    public int MaxFilesPerDirectory
    {
        get => _maxFilesPerDirectory;
        set
        {
            if (Set(ref _maxFilesPerDirectory, value))
            {
                MaxFilesDownCmd.RaiseCanExecuteChanged();
                MaxFilesUpCmd.RaiseCanExecuteChanged();
            }
        }
    }

    public RelayCommand MaxFilesUpCmd => _maxFilesUpCmd ??= new RelayCommand(IncreaseMaxFiles, () => MaxFilesPerDirectory < 1000);

    public RelayCommand<string> RawResolutionCmd => _rawResolutionCmd ??= new RelayCommand<string>(UpdateRawResolution);

    public ObservableCollection<string> RawResolutions => _rawResolutions;

    public RelayCommand SetBurstDirectoryCmd => _setBurstDirectoryCmd ??= new RelayCommand(SetBurstDirectory);

    public RelayCommand SetStillsDirectoryCmd => _setStillsDirectoryCmd ??= new RelayCommand(SetStillsDirectory);

    public bool ShowJpgResolutions
    {
        get => _showJpgResolutions;
        set => Set(ref _showJpgResolutions, value);
    }

    public RelayCommand StartBurstCmd => _startBurstCmd ??= new RelayCommand(StartBurst, () => BurstRate > 0);

    public string StillName
    {
        get => _stillName;
        set => Set(ref _stillName, value);
    }

    public RelayCommand StillNameChangedCmd => _stillNameChangedCmd ??= new RelayCommand(OnStillNameChanged);

    public string StillsDirectory
    {
        get => _stillsDirectory;
        // Only backslashes are removed here; there is no illegal-character pass like the one in
        // BurstDirectory.
        set => Set(ref _stillsDirectory, value.Replace(@"\", string.Empty));
    }

    public RelayCommand StopBurstCmd => _stopBurstCmd ??= new RelayCommand(StopBurst, () => BurstRate > 0);

    /// <summary>
    /// Unlike the step commands, these send their parameter without storing it in the matching
    /// property.
    /// </summary>
    public RelayCommand<int> UpdateBurstRateCmd => _updateBurstRateCmd ??= new RelayCommand<int>(UpdateBurstRateAsync);

    public RelayCommand<int> UpdateJPEGQualityCmd => _updateJPEGQualityCmd ??= new RelayCommand<int>(UpdateJpegQualityAsync);
    public RelayCommand<int> UpdateMaxFilesPerDirectoryCmd => _updateMaxFilesPerDirectoryCmd ??= new RelayCommand<int>(UpdateMaxFilesPerDirectoryAsync);

    /// <summary>
    /// Normalises the value like the ImageFormat setter but does not store it. For example, "Raw
    /// 12-bit" sends "set_resolutions Raw" and hides the JPEG list, while "JPEG" sends
    /// "set_resolutions JPEG" and shows it.
    /// </summary>
    private async void UpdateImageFormatAsync(string value)
    {
        if (value == null)
            return;
        if (value.StartsWith("Raw"))
            value = "Raw";

        // The resolution list toggles once the send has gone out.
        await _communicator.SendAsync("set_resolutions " + value);
        ShowJpgResolutions = value == "Raw" ? false : true;
    }

    /// <summary>
    /// On connect the camera is asked for its resolution lists; the answers arrive in
    /// OnMessageReceived.
    /// </summary>
    private async void OnConnectionChanged(object? sender, bool isConnected)
    {
        if (!isConnected)
            return;

        await _communicator.SendAsync("get_resolutions");
    }

    /// <summary>
    /// "JPEGResolutions=a,b" or "RawResolutions=a,b" replaces that list on the dispatcher's
    /// thread; every other reply is left to the property setter.
    /// </summary>
    private void OnMessageReceived(object? sender, string data)
    {
        // Splitting into at most two parts keeps any further '=' inside the value. A null or empty
        // message, or one without '=', is ignored.
        var parts = data?.Split(new[] { '=' }, 2);
        if (parts == null || parts.Length < 2)
            return;

        // The key is matched against the property names, so renaming JPEGResolutions or
        // RawResolutions changes which replies are accepted.
        var list = parts[0].Trim() == nameof(JPEGResolutions) ? _jPEGResolutions
            : parts[0].Trim() == nameof(RawResolutions) ? _rawResolutions
            : null;
        if (list == null)
            return;

        // Values are trimmed and blank entries dropped before the thread switch; for example,
        // "RawResolutions= 4K, ,2K" yields 4K and 2K.
        var values = parts[1].Split(',').Select(v => v.Trim()).Where(v => v.Length > 0).ToList();
        _dispatcher.Invoke(() =>
        {
            // Clear-then-add replaces the whole list, so "JPEGResolutions=" with no values leaves
            // that list empty.
            list.Clear();
            foreach (var value in values)
                list.Add(value);
        });
    }

    /// <summary>
    /// Each of these sends the current property text after a space; a null property adds nothing,
    /// because string concatenation treats null as empty.
    /// </summary>
    private async void OnBurstNameChanged() => await _communicator.SendAsync("set_burst_name " + BurstName);

    private async void OnStillNameChanged() => await _communicator.SendAsync("set_still_name " + StillName);

    private async void SetBurstDirectory() => await _communicator.SendAsync("set_burst_directory " + BurstDirectory);

    private async void SetStillsDirectory() => await _communicator.SendAsync("set_stills_directory " + StillsDirectory);

    private async void OnJpegResolutionChanged() => await _communicator.SendAsync("set_jpeg_resolution " + JPEGResolution);

    private async void UpdateRawResolution(string resolution)
    {
        if (resolution == null)
            return;

        await _communicator.SendAsync("set_raw_resolution " + resolution);
    }

    private void DecreaseBurstRate()
    {
        // Changing the property first re-queries the step commands, and then the new value is
        // sent. The send runs as async void, so this returns before it finishes.
        BurstRate--;
        UpdateBurstRateAsync(BurstRate);
    }

    private void IncreaseBurstRate()
    {
        BurstRate++;
        UpdateBurstRateAsync(BurstRate);
    }

    private void DecreaseJpegQuality()
    {
        JPEGQuality--;
        UpdateJpegQualityAsync(JPEGQuality);
    }

    private void IncreaseJpegQuality()
    {
        JPEGQuality++;
        UpdateJpegQualityAsync(JPEGQuality);
    }

    /// <summary>
    /// Same order as the rate steps: from 1000, a down step stores 999, re-enables MaxFilesUpCmd
    /// and sends "set_max_files 999".
    /// </summary>
    private void DecreaseMaxFiles()
    {
        MaxFilesPerDirectory--;
        UpdateMaxFilesPerDirectoryAsync(MaxFilesPerDirectory);
    }

    private void IncreaseMaxFiles()
    {
        MaxFilesPerDirectory++;
        UpdateMaxFilesPerDirectoryAsync(MaxFilesPerDirectory);
    }

    private async void UpdateBurstRateAsync(int rate) => await _communicator.SendAsync("set_burst_rate " + rate);

    private async void UpdateJpegQualityAsync(int quality) => await _communicator.SendAsync("set_jpeg_quality " + quality);

    private async void UpdateMaxFilesPerDirectoryAsync(int max) => await _communicator.SendAsync("set_max_files " + max);

    private async void StartBurst()
    {
        // IsBursting changes before the send is awaited, so the view updates without waiting for
        // it.
        IsBursting = true;
        await _communicator.SendAsync("start_burst");
    }

    private async void StopBurst()
    {
        IsBursting = false;
        await _communicator.SendAsync("stop_burst");
    }
}
