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
}
