/*
 * Turns pan and tilt panel actions into text commands sent through the communicator. Each command
 * object is created on first access and then reused. Continuous moves and stops send the method
 * name itself, and the go-to commands send the axis name with an angle. Pan and Tilt hold only
 * values assigned from outside this class.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SoldeNiaTools.Communicators.Interfaces;

public sealed partial class PanTiltControlViewModel
	: ObservableObject
{
	//PRIVATE FIELDS
	private readonly ICommunicator _communicator;
	private int _pan;
	private RelayCommand<int> _panGotoCmd;
	private RelayCommand _panLeftCmd;
	private RelayCommand _panRightCmd;
	private RelayCommand _stopCmd;
	private RelayCommand _stopPanCmd;
	private RelayCommand _stopTiltCmd;
	private int _tilt;
	private RelayCommand _tiltDownCmd;
	private RelayCommand<int> _tiltGotoCmd;
	private RelayCommand _tiltUpCmd;

	//PUBLIC CONSTRUCTORS
	public PanTiltControlViewModel(SoldeNiaTools.Communicators.Interfaces.ICommunicator communicator)
	{
		_communicator = communicator;
	}

	//PUBLIC PROPERTIES
	public int Pan { get => _pan; set => Set(ref _pan, value); }

	/// <summary>
	/// Takes an int parameter from the binding; for example, 90 sends "Pan=90".
	/// </summary>
	public RelayCommand<int> PanGotoCmd => _panGotoCmd ??= new RelayCommand<int>(PanGoto);

	public RelayCommand PanLeftCmd => _panLeftCmd ??= new RelayCommand(PanLeft);

	public RelayCommand PanRightCmd => _panRightCmd ??= new RelayCommand(PanRight);

	public RelayCommand StopCmd => _stopCmd ??= new RelayCommand(Stop);

	public RelayCommand StopPanCmd => _stopPanCmd ??= new RelayCommand(StopPan);

	public RelayCommand StopTiltCmd => _stopTiltCmd ??= new RelayCommand(StopTilt);

	public int Tilt { get => _tilt; set => Set(ref _tilt, value); }

	public RelayCommand TiltDownCmd => _tiltDownCmd ??= new RelayCommand(TiltDown);

	public RelayCommand<int> TiltGotoCmd => _tiltGotoCmd ??= new RelayCommand<int>(TiltGoto);

	public RelayCommand TiltUpCmd => _tiltUpCmd ??= new RelayCommand(TiltUp);

	//PRIVATE METHODS
	// Go-to commands set the axis to an angle; the camera's "Pan=angle"/"Tilt=angle" reply updates the
	// properties. Moves run until a stop.
	private async void PanGoto(int angle) => await _communicator.SendAsync($"{nameof(Pan)}={angle}");

	/// <summary>
	/// The command text is the method name taken through nameof, so renaming the method changes
	/// what is sent, here "PanLeft".
	/// </summary>
	private async void PanLeft() => await _communicator.SendAsync(nameof(PanLeft));

	private async void PanRight() => await _communicator.SendAsync(nameof(PanRight));

	/// <summary>
	/// Stop sends one command for both axes, while StopPan and StopTilt send a stop for a single
	/// axis.
	/// </summary>
	private async void Stop() => await _communicator.SendAsync(nameof(Stop));

	private async void StopPan() => await _communicator.SendAsync(nameof(StopPan));

	private async void StopTilt() => await _communicator.SendAsync(nameof(StopTilt));

	private async void TiltDown() => await _communicator.SendAsync(nameof(TiltDown));

	/// <summary>
	/// Same form as PanGoto but keyed on Tilt, and the angle is sent as given: -10 sends
	/// "Tilt=-10".
	/// </summary>
	private async void TiltGoto(int angle) => await _communicator.SendAsync($"{nameof(Tilt)}={angle}");

	private async void TiltUp() => await _communicator.SendAsync(nameof(TiltUp));
}
