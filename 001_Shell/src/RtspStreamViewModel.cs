/*
 * Holds a fixed table of five video sizes and turns a Low, Medium or High preset into one size and
 * a bitrate, then sends both to the communicator as a single videorecordquality command. Setting
 * RtspResolution, directly or through the three preset commands, runs SetQualityCommand, which
 * fills SelectedResolution and RtspBitrate before sending, so the message carries both new values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Newtonsoft.Json.Linq;
using SoldeNia.Extensions.Json;
using SoldeNiaTools.Communicators.DataTypes;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SoldeNia.Core.Platform;

public sealed partial class RtspStreamViewModel : ObservableObject
{
	private readonly ICommunicator _communicator;
	private readonly IDialogService _messageBoxService;

	/// <summary>
	/// sequenced collection of resolutions from lowest to highest
	/// </summary>
	public Dictionary<string, Size> ResSizes { get; } = new Dictionary<string, Size>();

	public RtspStreamViewModel(ICommunicator communicator, IDialogService messageBoxService)
	{
		_messageBoxService = messageBoxService;

		_communicator = communicator;

		// Added smallest first; presets pick by position, so Low gets 640x480, Medium 1280x720 and
		// High 3840x2160.
		ResSizes.Add(SCConsts.VideoMode640480.Key, new Size(640, 480));
		ResSizes.Add(SCConsts.VideoMode720480.Key, new Size(720, 480));
		ResSizes.Add(SCConsts.VideoMode1200720.Key, new Size(1280, 720));
		ResSizes.Add(SCConsts.VideoMode1920_1080.Key, new Size(1920, 1080));
		ResSizes.Add(SCConsts.VideoMode3820_2180.Key, new Size(3840, 2160));
	}

	/// <summary>
	/// Bitrate sent with the size; it starts at 1000, the value the Low preset also sets.
	/// </summary>
	private int _rtspBitrate = 1000;
	private KeyValuePair<string, Size> _selectedResolution;
	private RelayCommand _highCmd;
	private RelayCommand _lowCmd;
	private RelayCommand _mediumCmd;
	private string _rtspResolution;

	public int RtspBitrate
	{
		get => _rtspBitrate;
		set => Set(ref _rtspBitrate, value);
	}

	public string RtspResolution
	{
		get => _rtspResolution;
		set
		{
			Set(ref _rtspResolution, value);
			// Runs even when Set reports no change, so choosing the same preset again resends the
			// quality.
			SetQualityCommand(_rtspResolution);
		}
	}

	public KeyValuePair<string, Size> SelectedResolution
	{
		get => _selectedResolution;
		set => Set(ref _selectedResolution, value);
	}

	private RelayCommand _setQualityCmd;
	public RelayCommand SetQualityCmd => _setQualityCmd ?? new RelayCommand(SetQuality);

	/// <summary>
	/// Example: with 1280x720 and 4000 the text is "videorecordquality set resolution:1280x720
	/// bitrate:4000". Before any preset, SelectedResolution is the default pair, whose size is 0x0.
	/// </summary>
	private async void SetQuality() => _communicator.SendAsync($"videorecordquality set resolution:{SelectedResolution.Value.Width}x{SelectedResolution.Value.Height} bitrate:{RtspBitrate}");

	public RelayCommand HighCmd => _highCmd ??= new RelayCommand(High);

	private void High() => RtspResolution = SCConsts.High;
	
	public RelayCommand LowCmd => _lowCmd ??= new RelayCommand(Low);

	private void Low() => RtspResolution = SCConsts.Low;

	public RelayCommand MediumCmd => _mediumCmd ??= new RelayCommand(Medium);

	private void Medium() => RtspResolution = SCConsts.Medium;

	/// <summary>
	/// A preset picks from the sequence of sizes: Low the lowest, Medium the middle one and High
	/// the highest, each with its bitrate; then the quality is sent. Other names change nothing.
	/// </summary>
	private void SetQualityCommand(string preset)
	{
		int index, bitrate;
		switch (preset)
		{
			case SCConsts.Low: index = 0; bitrate = 1000; break;
			// Count / 2 with five sizes is 2, the third entry, 1280x720.
			case SCConsts.Medium: index = ResSizes.Count / 2; bitrate = 4000; break;
			case SCConsts.High: index = ResSizes.Count - 1; bitrate = 16000; break;
			default: return;
		}

		// ElementAt walks the dictionary's enumeration from the start, so the index counts entries
		// in that order.
		SelectedResolution = ResSizes.ElementAt(index);
		RtspBitrate = bitrate;
		SetQuality();
	}
}
