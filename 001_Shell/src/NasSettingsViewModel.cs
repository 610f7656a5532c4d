/*
 * Backs a NAS settings panel in which each command sends one edited value through the communicator
 * as a "Name=value" message, and a toggle command asks the device to mount or unmount. The
 * properties hold only what is typed in or assigned by other code. NasStatus drives ButtonEnabled,
 * so the button is off while a mount or unmount is in progress.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SoldeNiaTools.Communicators.Interfaces;

public sealed partial class NasSettingsViewModel
	: ObservableObject
{
	//PRIVATE FIELDS
	private bool _buttonEnabled;
	private SoldeNiaTools.Communicators.Interfaces.ICommunicator _communicator;
	private bool _nasEnabled;
	private string _nasIP;
	private RelayCommand _nasIPCmd;
	private string _nasPath;
	private RelayCommand _nasPathCmd;
	private string _nasProtocol;
	private RelayCommand _nasProtocolCmd;
	private bool _nasSecurity;
	private RelayCommand _nasSecurityCmd;
	private string _nasPassword;
	private RelayCommand _passwordCmd;
	private RelayCommand _toggleConnectionCmd;
	private string _nasUsername;
	private RelayCommand _usernameCmd;
	/// <summary>
	/// The toggle mounts only when it finds this exact text. The field is set directly rather than
	/// through NasStatus, so ButtonEnabled keeps its default false until the status is first
	/// assigned.
	/// </summary>
	private string _nasStatus = "Not Mounted";

	//PUBLIC CONSTRUCTOR
	public NasSettingsViewModel(SoldeNiaTools.Communicators.Interfaces.ICommunicator communicator, SoldeNiaTools.Settings.Interfaces.ISettingsService settings)
	{
		this._communicator = communicator;
	}

	//PUBLIC PROPERTIES
	public bool ButtonEnabled { get => _buttonEnabled; set => Set(ref _buttonEnabled, value); }

	public bool NasEnabled { get => _nasEnabled; set => Set(ref _nasEnabled, value); }

	/// <summary>
	/// "None" is stored as an empty string, so the box shows blank instead of that placeholder;
	/// NasPath does the same.
	/// </summary>
	public string NasIP { get => _nasIP; set => Set(ref _nasIP, value == "None" ? string.Empty : value); }

	public RelayCommand NasIPCmd => _nasIPCmd ??= new RelayCommand(SetIpAsync);

	public string NasPassword { get => _nasPassword; set => Set(ref _nasPassword, value); }

	public string NasPath { get => _nasPath; set => Set(ref _nasPath, value == "None" ? string.Empty : value); }

	public RelayCommand NasPathCmd => _nasPathCmd ??= new RelayCommand(SetMntAsync);

	public string NasProtocol { get => _nasProtocol; set => Set(ref _nasProtocol, value); }

	public RelayCommand NasProtocolCmd => _nasProtocolCmd ??= new RelayCommand(SetProtocol);

	public bool NasSecurity { get => _nasSecurity; set => Set(ref _nasSecurity, value); }

	public RelayCommand NasSecurityCmd => _nasSecurityCmd ??= new RelayCommand(SetSecurity);

	public string NasStatus
	{
		get => _nasStatus;
		set
		{
			Set(ref _nasStatus, value);
			// Disabled only for the two in-progress texts; any other status, such as "Not Mounted"
			// or a device-reported one, enables the button.
			ButtonEnabled = value != "Mounting" && value != "Unmounting";
		}
	}

	public string NasUsername { get => _nasUsername; set => Set(ref _nasUsername, value); }

	public RelayCommand PasswordCmd => _passwordCmd ??= new RelayCommand(SetPassword);

	public RelayCommand ToggleConnectionCmd => _toggleConnectionCmd ??= new RelayCommand(ToggleConnection);

	public RelayCommand UsernameCmd => _usernameCmd ??= new RelayCommand(SetUsername);

	//PRIVATE METHODS
	private async void SetIpAsync() => await _communicator.SendAsync($"{nameof(NasIP)}={NasIP}");

	/// <summary>
	/// Message keys come from nameof, so renaming a property changes the text sent. For example,
	/// NasPath "share" sends "NasPath=share".
	/// </summary>
	private async void SetMntAsync() => await _communicator.SendAsync($"{nameof(NasPath)}={NasPath}");

	private async void SetProtocol() => await _communicator.SendAsync($"{nameof(NasProtocol)}={NasProtocol}");

	/// <summary>
	/// A bool formats as "True" or "False", giving for example "NasSecurity=True".
	/// </summary>
	private async void SetSecurity() => await _communicator.SendAsync($"{nameof(NasSecurity)}={NasSecurity}");

	private async void SetPassword() => await _communicator.SendAsync($"{nameof(NasPassword)}={NasPassword}");

	private async void SetUsername() => await _communicator.SendAsync($"{nameof(NasUsername)}={NasUsername}");

	/// <summary>
	/// Mounts when not mounted, otherwise unmounts; the status shows the step until the camera
	/// reports NasStatus.
	/// </summary>
	private async void ToggleConnection()
	{
		// Only the exact "Not Mounted" text leads to a mount; any other status, including an error
		// text, sends an unmount request.
		var mount = NasStatus == "Not Mounted";
		NasStatus = mount ? "Mounting" : "Unmounting";
		// The status changes before the send, so the button is already disabled while the request
		// is awaited. From "Not Mounted" this sends "NasMount=True".
		await _communicator.SendAsync($"NasMount={mount}");
	}
}
