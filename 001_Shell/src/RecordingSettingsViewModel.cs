/*
 * Mirrors the camera's recording settings in bindable properties and pushes the user's changes
 * back as "Name=value" text commands. When the link connects, the settings are queried one by one.
 * The reply to the encoder query fills the encoder list on the dispatcher. Each command sends one
 * property's current value, and the quality commands set Preset before sending it. Changing
 * DiskSpaceRemainingGB or Preset recomputes the recording time left from the preset's bitrate.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SoldeNia.Standard.Helpers;
using SoldeNiaTools;
using SoldeNiaTools.Attributes;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Converters;
using SoldeNiaTools.Enums;
using SoldeNiaTools.Extras.Communicators;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Interfaces;
using SoldeNiaTools.Settings.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Windows;

public sealed partial class RecordingSettingsViewModel : ObservableObject
{
    private double diskSpaceRemainingGB;
    private string encoder;
    private RelayCommand fileDurationCmd;
    private RelayCommand fileSizeCmd;
    private TimeSpan maxFileTime;
    private long maxFileSize;
    private VideoFormat preset;
    private RelayCommand quality4KCmd;
    private RelayCommand qualityHDCmd;
    private RelayCommand qualitySDCmd;
    private string recordingTimeRemaining;
    private RelayCommand setVideosDirectoryCmd;
    private RelayCommand<string> videoEncoderCmd;
    private string videoName;
    private RelayCommand videoNameChanged;
    private string videosDirectory;
    private readonly IDispatcher dispatcher;

    public RecordingSettingsViewModel(ICommunicator com, ISettingsService settings, IDialogService dialogService, IDispatcher mainDispatcher)
    {
        Communicator = com;
        dispatcher = mainDispatcher;
        Communicator.IsConnectedChanged += Communicator_IsConnectedChanged;
        Communicator.DataReceived += Communicator_DataReceived;
    }

    /// <summary>
    /// The list behind Encoders; it is only replaced as a whole when an encoder reply arrives.
    /// </summary>
    private readonly ObservableCollection<string> recordingInformation = new ObservableCollection<string>();

    public ICommunicator Communicator { get; }
    public double DiskSpaceRemainingGB
    {
        get => diskSpaceRemainingGB;
        set
        {
            // The result of Set is ignored, so the remaining time is recomputed even when the
            // value is unchanged.
            _ = Set(ref diskSpaceRemainingGB, value);
            UpdateFileCamera();
        }
    }
    public string Encoder { get => encoder; set => Set(ref encoder, value); }

    public ObservableCollection<string> Encoders => recordingInformation;

    public RelayCommand FileDurationCmd => fileDurationCmd ?? (fileDurationCmd = new RelayCommand(OnFileDurationChanged));

    public RelayCommand FileSizeCmd => fileSizeCmd ?? (fileSizeCmd = new RelayCommand(OnFileSizeChanged));

    [Converter(typeof(StringToTimeSpan))]
    public TimeSpan MaxFileDuration
    {
        get => maxFileTime;
        set => Set(ref maxFileTime, value);
    }

    public long MaxFileSize
    {
        get => maxFileSize;
        set => Set(ref maxFileSize, value);
    }

    [Converter(typeof(StringToVideoFormat))]
    [SoldeNia.Standard.Attributes.PropertyConverter(typeof(StringToVideoFormat))]
    public VideoFormat Preset
    {
        get => preset;
        set
        {
            _ = Set(ref preset, value);
            UpdateFileCamera();
        }
    }

    public RelayCommand Quality4KCmd => quality4KCmd ?? (quality4KCmd = new RelayCommand(OnQuality4K));

    public RelayCommand QualityHDCmd => qualityHDCmd ?? (qualityHDCmd = new RelayCommand(OnQualityHD));

    public RelayCommand QualitySDCmd => qualitySDCmd ?? (qualitySDCmd = new RelayCommand(OnQualitySD));

    public string RecordingTimeRemaining { get => recordingTimeRemaining; set => Set(ref recordingTimeRemaining, value); }

    public RelayCommand SetVideosDirectoryCmd => setVideosDirectoryCmd ?? (setVideosDirectoryCmd = new RelayCommand(OnSetVideosDirectory));

    public RelayCommand<string> VideoEncoderCmd => videoEncoderCmd ?? (videoEncoderCmd = new RelayCommand<string>(OnVideoEncoderChanged));

    public string VideoName
    {
        get => videoName;

        set
        {
            Console.WriteLine(value);
            // The setter stores the name with illegal file or folder characters removed, so the
            // stored value can differ from what was typed.
            Set(ref videoName, Paths.RemoveIllegalFileOrFolderCharacters(value, default(Paths.FileSystem), true));
        }
    }

    public RelayCommand VideoNameChangedCmd => videoNameChanged ?? (videoNameChanged = new RelayCommand(OnVideoNameChanged));

    /// <summary>
    /// Value must not be null; every forward slash is removed before illegal Windows path
    /// characters are stripped.
    /// </summary>
    public string VideosDirectory { get => videosDirectory; set => Set(ref videosDirectory, Paths.RemoveIllegalPathCharacters(value.Replace(@"/", string.Empty), Paths.FileSystem.Windows, true)); }

    /// <summary>
    /// On connect, asks the camera for every recording setting; its "Name=value" replies set them.
    /// </summary>
    private async void Communicator_IsConnectedChanged(object sender, bool isConnected)
    {
        if (!isConnected)
        {
            return;
        }

        // Each query is awaited before the next, so the camera receives them in this order, e.g.
        // "Encoders?" first and "VideoName?" last.
        foreach (var name in new[] { nameof(Encoders), nameof(Encoder), nameof(Preset), nameof(DiskSpaceRemainingGB), nameof(MaxFileDuration), nameof(MaxFileSize), nameof(VideosDirectory), nameof(VideoName) })
        {
            // Nothing is sent when the link drops; the current values stay as they were.
            await Communicator.SendAsync(name + "?");
        }
    }

    /// <summary>
    /// Fills the encoder list from "Encoders=a,b"; the other replies are single values.
    /// </summary>
    private void Communicator_DataReceived(object sender, string data)
    {
        const string reply = nameof(Encoders) + "=";
        // The prefix check is ordinal and case-sensitive, so "encoders=" is ignored.
        if (!data.StartsWith(reply, StringComparison.Ordinal))
        {
            return;
        }

        // For example, "Encoders=h264, h265," yields "h264" and " h265"; the empty entry after the
        // last comma is dropped, and each name is trimmed when added.
        var encoders = data.Substring(reply.Length).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        // The list is cleared and refilled through the dispatcher, so views bound to it see the
        // change on the dispatcher's thread.
        dispatcher.Invoke(() =>
        {
            recordingInformation.Clear();
            foreach (var e in encoders)
            {
                recordingInformation.Add(e.Trim());
            }
        });
    }

    /// <summary>
    /// Recording time the free space holds at the preset's bitrate (4K 60 Mbit/s, HD 20, SD 5).
    /// </summary>
    private void UpdateFileCamera()
    {
        // 480p30 and any other preset fall through to the lowest rate.
        var mbitPerSecond = Preset switch { VideoFormat._2160p30 => 60, VideoFormat._1080p30 => 20, _ => 5 };
        // GB times 8000 gives megabits; for example, 10 GB at HD is 10 * 8000 / 20 = 4000 seconds.
        var time = TimeSpan.FromSeconds(DiskSpaceRemainingGB * 8000 / mbitPerSecond);
        // Hours are not wrapped at 24, so 4000 seconds shows as "1:06:40" and 30 hours as
        // "30:00:00".
        RecordingTimeRemaining = $"{(int)time.TotalHours}:{time:mm\\:ss}";
    }

    /// <summary>
    /// The TimeSpan uses its default text form, e.g. "MaxFileDuration=00:10:00".
    /// </summary>
    private async void OnFileDurationChanged() => await Communicator.SendAsync($"{nameof(MaxFileDuration)}={MaxFileDuration}");

    private async void OnFileSizeChanged() => await Communicator.SendAsync($"{nameof(MaxFileSize)}={MaxFileSize}");

    private void OnQuality4K() => SetPreset(VideoFormat._2160p30);

    private void OnQualityHD() => SetPreset(VideoFormat._1080p30);

    private void OnQualitySD() => SetPreset(VideoFormat._480p30);

    private async void SetPreset(VideoFormat format)
    {
        // Preset is set locally first, so the remaining time updates before the command is sent.
        Preset = format;
        // The enum name is sent as it stands, e.g. "Preset=_1080p30".
        await Communicator.SendAsync($"{nameof(Preset)}={format}");
    }

    /// <summary>
    /// Sends the directory after its slashes and illegal characters were removed by the setter.
    /// </summary>
    private async void OnSetVideosDirectory() => await Communicator.SendAsync($"{nameof(VideosDirectory)}={VideosDirectory}");

    private async void OnVideoEncoderChanged(string encoder)
    {
        Encoder = encoder;
        await Communicator.SendAsync($"{nameof(Encoder)}={encoder}");
    }

    /// <summary>
    /// Sends the cleaned name held in VideoName, not the raw text that was typed.
    /// </summary>
    private async void OnVideoNameChanged() => await Communicator.SendAsync($"{nameof(VideoName)}={VideoName}");
}
