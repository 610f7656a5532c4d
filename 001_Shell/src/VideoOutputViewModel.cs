/*
 * Shows and changes a camera's video output format over a communicator. On connect it queries four
 * values by name followed by a question mark; replies of the form Name=value are parsed on the
 * dispatcher into the current format, the supported formats, the converter type and the
 * aspect-ratio lock. SetVideoOutput sends the chosen format and starts a 100 ms DispatcherTimer.
 * The change counts as finished when the camera reports OutputFormat or when TimeElapsed reaches
 * Maximum, and both paths go through EndChange, which stops the timer and clears
 * IsChangingResolution.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Threading;
using SoldeNia.Extensions;
using SoldeNiaTools.Communicators.DataTypes;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Interfaces;
using SoldeNiaTools.Settings.Interfaces;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;

public sealed partial class VideoOutputViewModel : ObservableObject
{
	private readonly ICommunicator _communicator;
	private readonly IDispatcher _dispatcher;
	private readonly ObservableCollection<string> _supportedVideoOutputModes = new ObservableCollection<string>();

	public VideoOutputViewModel(ICommunicator communicator, ISettingsService settingsService, IDialogService messageBoxService, IDispatcher dispatcher)
	{
		_communicator = communicator;
		_dispatcher = dispatcher;

		_communicator.IsConnectedChanged += ReceiveHandler;

		_timer.Tick += ReceiveHandler;

		_communicator.DataReceived += ReceiveHandler;
	}

	private static readonly TimeSpan TimeoutMax = TimeSpan.FromSeconds(30);
	private bool _isAspectRatioLocked;
	private bool _isChangingResolution;
	private RelayCommand _lockAspectRatioCmd;
	/// <summary>
	/// Seconds is the seconds component, not TotalSeconds; for 30 s both are 30, so Maximum is 300
	/// ticks, which at 100 ms a tick is 30 seconds.
	/// </summary>
	private int _maximum = 10 * TimeoutMax.Seconds;
	private string _outputFormat;
	private string _selectedVideoFormat;
	private RelayCommand _setVideoOutputCmd;
	private int _timeElapsed;
	private RelayCommand _unlockAspectRatioCmd;
	private string _videoConverterType;
	/// <summary>
	/// Disabled until SetVideoOutput starts it; each tick adds one to TimeElapsed.
	/// </summary>
	private DispatcherTimer _timer = new DispatcherTimer
	{
		IsEnabled = false,
		Interval = TimeSpan.FromMilliseconds(100)
	};

	public bool IsAspectRatioLocked
	{
		get => _isAspectRatioLocked;
		set
		{
			if(Set(ref _isAspectRatioLocked, value))
			{
				// Both commands are told to recheck, so only the one that would change the current
				// state stays enabled.
				LockAspectRatioCmd.RaiseCanExecuteChanged();
				UnlockAspectRatioCmd.RaiseCanExecuteChanged();
			}
		}
	}

	public bool IsChangingResolution
	{
		get => _isChangingResolution;
		set => Set(ref _isChangingResolution, value);
	}

	public RelayCommand LockAspectRatioCmd =>
		_lockAspectRatioCmd ??=
			new RelayCommand(LockAspectRatio, CanLockAspectRatio);

	public int Maximum => _maximum;

	public string OutputFormat
	{
		get => _outputFormat;
		set
		{
			Set(ref _outputFormat, value);
			// A reported or set output format also becomes the selected one.
			SelectedVideoFormat = OutputFormat;
		}
	}
	
	public string SelectedVideoFormat
	{
		get => _selectedVideoFormat;
		set => Set(ref _selectedVideoFormat, value);
	}

	public RelayCommand SetVideoOutputCmd =>
		_setVideoOutputCmd ??=
			new RelayCommand(SetVideoOutput);

	
	public ObservableCollection<string> SupportedVideoOutputModes => _supportedVideoOutputModes;

	public int TimeElapsed
	{
		get => _timeElapsed;
		set => Set(ref _timeElapsed, value);
	}

	public RelayCommand UnlockAspectRatioCmd =>
		_unlockAspectRatioCmd ??=
			new RelayCommand(UnlockAspectRatio, CanUnlockAspectRatio);

	public string VideoConverterType
	{
		// Never null to readers; a missing value reads as an empty string.
		get => _videoConverterType ?? string.Empty;
		set => Set(ref _videoConverterType, value);
	}

	private async Task SetVideoOutputAsync(string format)
	{
		IsChangingResolution = true;

		await _communicator.SendAsync("sys:sf.set-video-output-mode-immediate:" + format);

		// Example: "1920x1080,60" sets max resolution 1920x1080 and frame rate 60; without a
		// comma, no frame rate is sent.
		var res = format.Split(',');

		await _communicator.SendAsync("sys:sf.set-max-resolution:" + res[0]);

		if(res.Length > 1)
			await _communicator.SendAsync("sys:sf.set-video-frame-rate:" + res[1]);
	}

	/// <summary>
	/// Sends the chosen format and starts timing the change, which ends when the camera reports
	/// its output format or after Maximum ticks.
	/// </summary>
	public void SetVideoOutput()
	{
		TimeElapsed = 0;
		_timer.Start();
		// Not awaited, so the timer counts while the three sends run.
		SetVideoOutputAsync(SelectedVideoFormat);
	}
	private void UnlockAspectRatio() => IsAspectRatioLocked = false;
	private bool CanUnlockAspectRatio() => IsAspectRatioLocked;
	private void LockAspectRatio() => IsAspectRatioLocked = true;
	private bool CanLockAspectRatio() => !IsAspectRatioLocked;

	/// <summary>
	/// On connect, asks for the output format, the supported formats, the converter and the
	/// aspect lock.
	/// </summary>
	private async void ReceiveHandler(object sender, bool isConnected)
	{
		if(!isConnected) return;

		// The query is the property name plus "?", such as "OutputFormat?"; each send is awaited,
		// so they go out in this order.
		foreach(var name in new[] { nameof(OutputFormat), nameof(SupportedVideoOutputModes), nameof(VideoConverterType), nameof(IsAspectRatioLocked) })
			await _communicator.SendAsync(name + "?");
	}

	/// <summary>
	/// One timer tick of a change; the change is given up at Maximum.
	/// </summary>
	private void ReceiveHandler(object sender, EventArgs e)
	{
		TimeElapsed++;
		if(TimeElapsed >= Maximum)
			EndChange();
	}

	/// <summary>
	/// Reads "Name=value" replies; "SupportedVideoOutputModes=a;b" lists the formats, and a
	/// reported output format ends a change.
	/// </summary>
	private void ReceiveHandler(object sender, string data)
	{
		// Split on the first "=" only, so a value may contain "="; a reply without "=" is ignored.
		var parts = data.Split(new[] { '=' }, 2);
		if(parts.Length < 2) return;

		var value = parts[1].Trim();
		_dispatcher.Invoke(() =>
		{
			switch(parts[0].Trim())
			{
				case nameof(OutputFormat):
					OutputFormat = value;
					// Any OutputFormat reply ends a pending change, including the reply to the
					// connect query.
					EndChange();
					break;
				case nameof(SupportedVideoOutputModes):
					_supportedVideoOutputModes.Clear();
					// Example: "a; b;" gives the entries a and b; the list is replaced, not
					// merged.
					foreach(var mode in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
						_supportedVideoOutputModes.Add(mode.Trim());
					break;
				case nameof(VideoConverterType):
					VideoConverterType = value;
					break;
				// Values that are not true or false, in any letter case, leave the lock unchanged.
				case nameof(IsAspectRatioLocked) when bool.TryParse(value, out var locked):
					IsAspectRatioLocked = locked;
					break;
			}
		});
	}

	private void EndChange()
	{
		_timer.Stop();
		IsChangingResolution = false;
	}
}
