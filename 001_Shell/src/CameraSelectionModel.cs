using GalaSoft.MvvmLight;
using SoldeNiaRayfinControl.Models;
using SoldeNiaTools.Droid;
using SoldeNiaTools.Interfaces;
using System;
using System.Collections.ObjectModel;

/// <summary>
/// Holds the cameras and the type of the connected camera
/// </summary>
public sealed partial class CameraSelectionModel : ObservableObject
{
	private readonly SelectableCommunicator _comm;
	private readonly CameraDiscoveryViewModel _discovery;
	private readonly IDispatcher _dispatcher;
	private EventHandler<string>? _cameraTypeChanged;

	/// <summary>
	/// Shows the default camera name until a connection or discovery update sets the real type.
	/// </summary>
	private string _cameraType = SoldeNiaTools.SoldeNiaLive.df.CAMERA_NAME;

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="communicator">the comm channel to the camera system</param>
	/// <param name="discovery">camera discovery holding the found cameras</param>
	/// <param name="dispatcher">dispatcher interface</param>
	public CameraSelectionModel(SelectableCommunicator communicator, CameraDiscoveryViewModel discovery, IDispatcher dispatcher)
	{
		_comm = communicator;
		_discovery = discovery;
		_dispatcher = dispatcher;
		// A connection change and a change in the discovered camera list both go through the same
		// update. The type is then re-evaluated either way.
		communicator.IsConnectedChanged += UpdateFromConnection;
		discovery.Cameras.CollectionChanged += UpdateFromConnection;
	}

	/// <summary>
	/// List of available cameras
	/// </summary>
	public ObservableCollection<CameraInfo> Cameras { get; } = new ObservableCollection<CameraInfo>();


	/// <summary>
	/// camera type label string
	/// </summary>
	public string CameraType
	{
		get => _cameraType;
		private set
		{
			// Set returns true only when the value actually differs, so listeners hear only real
			// type changes and not repeated assignments.
			if (Set(ref _cameraType,value))
				_cameraTypeChanged?.Invoke(this, value);
		}
	}
}
