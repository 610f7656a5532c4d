using GalaSoft.MvvmLight;
using SoldeNiaRayfinControl.Models;
using SoldeNiaTools.Droid;
using SoldeNiaTools.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using SoldeNiaTools.Models;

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

	/// <summary>
	/// Subscribes to camera type changes.
	/// </summary>
	public void jq(EventHandler<string> handler) => _cameraTypeChanged += handler;

	/// <summary>
	/// The found cameras are copied into Cameras, then the label is re-evaluated.
	/// </summary>
	private void UpdateFromConnection(object sender, NotifyCollectionChangedEventArgs e)
	{
		_dispatcher.Invoke(() =>
		{
			Cameras.Clear();
			foreach (var camera in _discovery.Cameras.ToList()) Cameras.Add(camera);
		});
		UpdateFromConnection(sender, _comm.IsConnected);
	}

	/// <summary>
	/// The label is the type of the discovered camera at the connected address; it falls back to
	/// the default name while disconnected or when that camera is not listed or its type unknown.
	/// </summary>
	private void UpdateFromConnection(object sender, bool isConnected)
	{
		_dispatcher.Invoke(() =>
		{
			var address = (_comm.Address as EthernetAddress)?.Address;
			var camera = isConnected && address != null ? _discovery.Cameras.FirstOrDefault(c => Equals(c.TCPAddress?.Address, address)) : null;
			CameraType = camera == null || camera.CameraType == SoldeNiaTools.Enums.CameraType.NONE ? SoldeNiaTools.SoldeNiaLive.df.CAMERA_NAME : camera.CameraType.ToString();
		});
	}
}
