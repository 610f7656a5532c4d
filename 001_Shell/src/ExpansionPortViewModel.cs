using GalaSoft.MvvmLight.CommandWpf;
using System;

/// <summary>
/// View model used to provide the interface of the expansion port to the camera box or laser cross
/// </summary>
public sealed partial class ExpansionPortViewModel : GalaSoft.MvvmLight.ObservableObject
{
	private readonly SoldeNiaTools.Communicators.Interfaces.ICommunicator _comm;
	/// <summary>
	/// Starts as the camera name until the port reports another device type. Views can show this
	/// before any refresh.
	/// </summary>
	private string _expansionPortType = SoldeNiaTools.SoldeNiaLive.df.CAMERA_NAME;
	private RelayCommand? _refreshCmd;

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="jsonSettings">settings file handler interface</param>
	/// <param name="communicator">communicator interface to send telegrams over to the ROV</param>
	/// <param name="settingName">name of the settings file for this object</param>
	/// <param name="object_restart">does the settings object restart after a save</param>
	public ExpansionPortViewModel(SoldeNiaTools.Settings.Interfaces.ISettingsService jsonSettings, 
		SoldeNiaTools.Communicators.Interfaces.ICommunicator communicator, string settingName="", bool object_restart = false)
	{
		// Only the communicator is kept, and the settings arguments are not stored by this
		// constructor.
		_comm = communicator;
	}

	/// <summary>
	/// Type of EP device
	/// </summary>
	public string ExpansionPortType
	{
		get => _expansionPortType;
		// Set notifies bindings only when the type string actually changes.
		set => Set(ref _expansionPortType, value);
	}

	/// <summary>
	/// Refreshes the expansion port
	/// </summary>
	public RelayCommand RefreshCmd => _refreshCmd ?? (_refreshCmd = new RelayCommand(Refresh));

	/// <summary>
	/// Asks the port for its device; the answer sets ExpansionPortType through the property setter.
	/// </summary>
	private async void Refresh() => await _comm.SendAsync($"{nameof(ExpansionPortType)}?");
}
