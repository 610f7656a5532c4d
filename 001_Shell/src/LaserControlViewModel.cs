using GalaSoft.MvvmLight.CommandWpf;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Settings.Interfaces;

/// <summary>
/// View model of the laser cross itself. This holds and manages the brightness, on/off and TTL logic
/// of the laser cross head
/// </summary>
public sealed partial class LaserControlViewModel : GalaSoft.MvvmLight.ObservableObject 
{
	private readonly ICommunicator _comm;
	/// <summary>
	/// All laser state starts off, with a non-inverted TTL and zero brightness. It stays that way
	/// until a command or binding changes it, so the view may not match the head until then.
	/// </summary>
	private bool _isLaserOn = false;
	private bool _invertTtl = false;
	private int _laserBrightness = 0;
	/// <summary>
	/// Empty until an attached device is reported. This is not null, so bindings can read it
	/// directly.
	/// </summary>
	private string _attachedAuxDevice = string.Empty;

	/// <summary>
	/// Each command is built on first access and then reused, so every binding gets the same
	/// instance.
	/// </summary>
	private RelayCommand? _laserOffCmd = null;
	private RelayCommand? _laserOnCmd = null;
	private RelayCommand? _laserBrightnessCmd = null;
	private RelayCommand? _invertTtlCmd = null;

	/// <summary>
	/// Takes the raw command text from the binding's parameter.
	/// </summary>
	private RelayCommand<string>? _sendCmd = null;

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="communicator">Comm channel interface to send telegrams / commands over to the ROV</param>
	/// <param name="settingsService"> file handler to access the options file</param>
	/// <param name="dialogService"> popup dialog interface</param>
	/// <param name="helpService"> popup help dialog interface</param>
	public LaserControlViewModel(ICommunicator communicator, ISettingsService settingsService, IDialogService dialogService, IHelpService helpService)
	{
		// Only the communicator is kept, and the settings, dialog and help services are not stored
		// here.
		_comm = communicator;
	}

	/// <summary>
	/// type of laser cross connected to the Expansion Port
	/// </summary>
	public string AttachedAuxDevice
	{
		get => _attachedAuxDevice;
		set => Set(ref _attachedAuxDevice, value);
	}

	/// <summary>
	/// is the Laser Cross switched on or off
	/// </summary>
	public bool IsLaserOn
	{
		get => _isLaserOn;
		// This only records the state. Setting it does not switch the laser, which is done by
		// LaserOnCmd and LaserOffCmd.
		set => Set(ref _isLaserOn, value);
	}

	/// <summary>
	/// If TTL signalling to the laser cross then invert the TTL signal
	/// </summary>
	public bool InvertTtl
	{
		get => _invertTtl;
		set => Set(ref _invertTtl, value);
	}

	/// <summary>
	/// Brightness of the laser head
	/// </summary>
	public int LaserBrightness
	{
		get => _laserBrightness;
		// No range is enforced here, so any int is stored. LaserBrightnessCmd sends the value.
		set => Set(ref _laserBrightness, value);
	}

	/// <summary>
	/// turn the laser off!
	/// </summary>
	public RelayCommand LaserOffCmd => _laserOffCmd ??
				(_laserOffCmd = new RelayCommand(LaserOff));

	/// <summary>
	/// Turn the laser on
	/// </summary>
	public RelayCommand LaserOnCmd => _laserOnCmd ??
		(_laserOnCmd = new RelayCommand(LaserOn));

	/// <summary>
	/// Invert the TTL signal
	/// </summary>
	public RelayCommand InvertTtlCmd => _invertTtlCmd ??
					(_invertTtlCmd = new RelayCommand(ToggleInvertTtl));

	/// <summary>
	/// set the brightness
	/// </summary>
	public RelayCommand LaserBrightnessCmd => _laserBrightnessCmd ??
					(_laserBrightnessCmd = new RelayCommand(SetLaserBrightness));

	/// <summary>
	/// send a command to the Laser cross
	/// </summary>
	public RelayCommand<string> SendCmd => _sendCmd ??
					(_sendCmd = new RelayCommand<string>(Send));

	private async void LaserOff()
	{
		IsLaserOn = false;
		await _comm.SendAsync($"{nameof(IsLaserOn)}={false}");
	}

	private async void LaserOn()
	{
		IsLaserOn = true;
		await _comm.SendAsync($"{nameof(IsLaserOn)}={true}");
	}

	private async void ToggleInvertTtl()
	{
		InvertTtl = !InvertTtl;
		await _comm.SendAsync($"{nameof(InvertTtl)}={InvertTtl}");
	}

	private async void SetLaserBrightness() => await _comm.SendAsync($"{nameof(LaserBrightness)}={LaserBrightness}");

	private async void Send(string command) => await _comm.SendAsync(command);

}
