using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Settings.Interfaces;

public sealed partial class EventLogViewModel
	: ObservableObject
{
	//PRIVATE FIELDS
	private readonly ICommunicator _communicator;
	private string _eventDescription;
	private string _eventTitle;
	private bool _isRecording;
	private GalaSoft.MvvmLight.CommandWpf.RelayCommand _logEvent;
	private string _projectDirectory;
	private string _projectName;
	private GalaSoft.MvvmLight.CommandWpf.RelayCommand _setProjectDirCmd;
	private GalaSoft.MvvmLight.CommandWpf.RelayCommand _setProjectNameCmd;

	//PUBLIC CONSTRUCTORS
	public EventLogViewModel(ICommunicator communicator, ISettingsService settings, IDialogService dialogService, IHelpService helpService)
	{
		_communicator = communicator;
		// Subscribed for the life of this view model and never removed in the shown code.
		communicator.IsConnectedChanged += OnIsConnectedChanged;
	}

	//PRIVATE METHODS
	/// <summary>
	/// On connect the camera is asked for its project name and folder.
	/// </summary>
	private async void OnIsConnectedChanged(object? sender, bool isConnected)
	{
		if (!isConnected)
			return;

		await _communicator.SendAsync("PTname?");
		await _communicator.SendAsync("PTdir?");
	}

	private async void SetProjNameAsync()
	{
		// The value is sent exactly as typed, with no encoding.
		await _communicator?.SendAsync($"PTname={ProjectName}");
	}

	private async void SetProjDirAsync()
	{
		await _communicator?.SendAsync($"PTdir={ProjectDirectory}");
	}

	private async void LogEventAsync()
	{
		// Any marker already typed into the description is removed before the single marker is
		// added, so it never appears twice; no description yet sends the marker alone.
		await _communicator?.SendAsync($"Event={EventTitle}What_Happened%3A%20{EventDescription?.Replace("What_Happened%3A%20", string.Empty)}");
	}

	//PUBLIC PROPERTIES
	public string EventDescription { get => _eventDescription; set => Set(ref _eventDescription, value); }

	public string EventTitle { get => _eventTitle; set => Set(ref _eventTitle, value); }

	public bool IsRecording { get => _isRecording; set => Set(ref _isRecording, value); }

	public RelayCommand LogEvent => _logEvent ??= new RelayCommand(LogEventAsync);

	/// <summary>
	/// Leading spaces and slashes are removed, so "/data" and "\data" both become "data"; a null
	/// value throws.
	/// </summary>
	public string ProjectDirectory { get => _projectDirectory; set => Set(ref _projectDirectory, value.TrimStart(' ', '/', '\\')); }

	public string ProjectName { get => _projectName; set => Set(ref _projectName, value); }

	public RelayCommand SetProjectDirCmd => _setProjectDirCmd ??= new RelayCommand(SetProjDirAsync);

	public RelayCommand SetProjectNameCmd => _setProjectNameCmd ??= new RelayCommand(SetProjNameAsync);
}
