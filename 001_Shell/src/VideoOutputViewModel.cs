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
	/// TimeSpan.Seconds is the seconds part, 30 here, so Maximum = 10 * 30 = 300 timer ticks. At
	/// 100 ms per tick that equals 30 s.
	/// </summary>
	private int _maximum = 10 * TimeoutMax.Seconds;
	private string _outputFormat;
	private string _selectedVideoFormat;
	private RelayCommand _setVideoOutputCmd;
	private int _timeElapsed;
	private RelayCommand _unlockAspectRatioCmd;
	private string _videoConverterType;
	/// <summary>
	/// Created disabled; the 100 ms interval matches the factor of 10 used in _maximum.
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
				// Both commands must be re-queried because exactly one of them can execute for a
				// given lock state.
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
			// Each change of the reported output format replaces the user's selection.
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
		get => _videoConverterType ?? string.Empty;
		set => Set(ref _videoConverterType, value);
	}

	private async Task SetVideoOutputAsync(string format)
	{
		IsChangingResolution = true;

		await _communicator.SendAsync("sys:sf.set-video-output-mode-immediate:" + format);

		// The format is expected as "resolution,framerate"; the frame rate is sent only when a
		// comma is present.
		var res = format.Split(',');

		await _communicator.SendAsync("sys:sf.set-max-resolution:" + res[0]);

		if(res.Length > 1)
			await _communicator.SendAsync("sys:sf.set-video-frame-rate:" + res[1]);
	}

	/// <summary>
	/// Assigns the field back to its own property, so Set sees no change and nothing is sent.
	/// </summary>
	public void SetVideoOutput() => SelectedVideoFormat = _selectedVideoFormat;
	private void UnlockAspectRatio() => IsAspectRatioLocked = false;
	private bool CanUnlockAspectRatio() => IsAspectRatioLocked;
	private void LockAspectRatio() => IsAspectRatioLocked = true;
	private bool CanLockAspectRatio() => !IsAspectRatioLocked;
}
