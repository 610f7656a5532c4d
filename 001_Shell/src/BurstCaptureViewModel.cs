using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Settings.Interfaces;
using static SoldeNiaRayfinControl.Properties.DF;

/// <summary>
/// View model for the trigger box burst capture
/// </summary>
public sealed class BurstCaptureViewModel : ObservableObject
{
	private readonly ICommunicator _comm;

	private bool _isChecked;
	private RelayCommand? _startBurstCmd;
	private RelayCommand? _stopBurstCmd;

	/// <summary>
	/// Constructor 
	/// </summary>
	/// <param name="communicator">Communicator to send command telegrams over</param>
	/// <param name="diveLogSettings"> settings for the logger</param>
	/// <param name="beginDialogSrv"> Start dialog service</param>
	public BurstCaptureViewModel(ICommunicator communicator,
		ISettingsService diveLogSettings, IDialogService beginDialogSrv)
	{
		// Only the communicator is kept, and the settings and dialog arguments go unused here.
		// IsBurstCapturing is never changed by the start or stop commands.
		_comm = communicator;
	}

	/// <summary>
	/// Describes the state of the trigger box relay switch
	/// </summary>
	public bool IsBurstCapturing
	{
		get => _isChecked;
		// Set raises PropertyChanged only when the value differs. Binding the toggle to this does
		// not send anything to the trigger box.
		set => Set(ref _isChecked, value);
	}

	/// <summary>
	/// Command to start the burst relay on the trigger box
	/// </summary>
	public RelayCommand StartBurstCmd => _startBurstCmd
		??= new RelayCommand(async () =>
		{
			// The command fires and returns at once. Sending the request does not wait for any
			// reply, and the capture state is not updated here.
			await _comm.SendAsync(BRS_REQ);
		});

	/// <summary>
	/// Command to stop the burst relay on the trigger box
	/// </summary>
	public RelayCommand StopBurstCmd => _stopBurstCmd
		??= new RelayCommand(async () =>
		{
			// The stop request is sent independently of IsBurstCapturing, so it can be sent even
			// when no burst was started.
			await _comm.SendAsync(BRF_REQ);
		});
}
