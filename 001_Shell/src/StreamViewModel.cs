/*
 * Mirrors a stream's status as reported over the communicator and sends changes back. Incoming
 * "Name=value" lines are parsed into the bound properties and the resolution list. The restart and
 * resolution commands send messages over the same communicator and then update local state.
 * Setting IsStreaming also sets IndicatorColor, so the two always change together.
 */
using GalaSoft.MvvmLight;

public sealed partial class StreamViewModel
	: ObservableObject
{
	//PRIVATE FIELDS
	private readonly SoldeNiaTools.Interfaces.IDispatcher _dispatcher;
	private readonly SoldeNiaTools.SoldeNiaLive.Interfaces.IPreviewInput _previewInput;
	private string? _indicatorColor;
	private bool _isStreaming;
	private GalaSoft.MvvmLight.CommandWpf.RelayCommand? _restartCmd;
	private int _streamBitrate;
	private int _streamFPS;
	private int _streamPort;
	private string? _streamResolution;
	private GalaSoft.MvvmLight.CommandWpf.RelayCommand<string>? _videoResolutionCmd;
	private readonly System.Collections.ObjectModel.ObservableCollection<string> _videoResolutions = new();
	private readonly SoldeNiaTools.Communicators.Interfaces.ICommunicator _communicator;

	/// <summary>
	/// IsStreaming is set to false first so the indicator changes at once. Stop is awaited before
	/// Start so the two go out in order. IsStreaming becomes true once both sends complete, whether
	/// or not the device confirms.
	/// </summary>
	private async void Restart()
	{
		IsStreaming = false;
		await Communicator.SendAsync("Stop");
		await Communicator.SendAsync("Start");
		IsStreaming = true;
	}

	public StreamViewModel(SoldeNiaTools.Settings.Interfaces.ISettingsService settings, SoldeNiaTools.Communicators.Interfaces.ICommunicator communicator, SoldeNiaTools.SoldeNiaLive.Interfaces.IPreviewInput previewInput, SoldeNiaTools.Interfaces.IDispatcher dispatcher)
	{
		_communicator = communicator;
		this._previewInput = previewInput;
		this._dispatcher = dispatcher;

		Communicator.DataReceived += this.OnDataReceived;
	}

	public SoldeNiaTools.Communicators.Interfaces.ICommunicator Communicator => this._communicator;

	public string? IndicatorColor { get => _indicatorColor; set => Set(ref _indicatorColor, value); }

	public bool IsStreaming
	{
		get => _isStreaming;
		set
		{
			Set(ref _isStreaming, value);
			// Each assignment resets IndicatorColor, even one with an unchanged value: one color
			// while streaming and another when not.
			IndicatorColor = value ? "#d41000" : "#128423";
		}
	}

	public GalaSoft.MvvmLight.CommandWpf.RelayCommand RestartCmd => _restartCmd ??= new GalaSoft.MvvmLight.CommandWpf.RelayCommand(Restart);

	public int StreamBitrate { get => _streamBitrate; set => Set(ref _streamBitrate, value); }

	public int StreamFPS { get => _streamFPS; set => Set(ref _streamFPS, value); }

	public int StreamPort { get => _streamPort; set => Set(ref _streamPort, value); }

	public string? StreamResolution { get => _streamResolution; set => Set(ref _streamResolution, value); }

	public GalaSoft.MvvmLight.CommandWpf.RelayCommand<string> VideoResolutionCmd => _videoResolutionCmd ??= new GalaSoft.MvvmLight.CommandWpf.RelayCommand<string>(SetVideoResolution);

	public System.Collections.ObjectModel.ObservableCollection<string> VideoResolutions => _videoResolutions;

	/// <summary>
	/// Reads the stream status from "Name=value" lines; "VideoResolutions=a,b" lists the choices.
	/// Other lines and values that don't parse are ignored.
	/// </summary>
	private void OnDataReceived(object sender, string data)
	{
		// Splits at the first "=" only, so a value may itself contain "="; a line with no "=" is
		// ignored.
		var parts = data.Split(new[] { '=' }, 2);
		if (parts.Length < 2)
		{
			return;
		}

		var value = parts[1].Trim();
		switch (parts[0].Trim())
		{
			// The when guards let unparsable values match no case: "StreamBitrate= 5000 " sets
			// 5000, while "StreamFPS=abc" changes nothing.
			case nameof(IsStreaming) when bool.TryParse(value, out var streaming): IsStreaming = streaming; break;
			case nameof(StreamBitrate) when int.TryParse(value, out var bitrate): StreamBitrate = bitrate; break;
			case nameof(StreamFPS) when int.TryParse(value, out var fps): StreamFPS = fps; break;
			case nameof(StreamPort) when int.TryParse(value, out var port): StreamPort = port; break;
			// Any text is accepted without parsing, including an empty one.
			case nameof(StreamResolution): StreamResolution = value; break;
			case nameof(VideoResolutions):
				// The list is cleared and refilled through the dispatcher. For example,
				// "VideoResolutions=1080p, 720p," gives "1080p" and "720p".
				_dispatcher.Invoke(() =>
				{
					_videoResolutions.Clear();
					foreach (var resolution in value.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
					{
						_videoResolutions.Add(resolution.Trim());
					}
				});
				break;
		}
	}

	private async void SetVideoResolution(string resolution)
	{
		// The local value is set only after the send completes, and a later "StreamResolution="
		// line from the device overwrites it.
		await Communicator.SendAsync($"{nameof(StreamResolution)}={resolution}");
		StreamResolution = resolution;
	}
}
