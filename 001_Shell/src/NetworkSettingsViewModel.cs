using GalaSoft.MvvmLight.CommandWpf;
using SoldeNiaTools.Extras.Communicators;
using SoldeNiaTools.Extras.Defaults;
using SoldeNiaTools.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using static SoldeNiaRayfinControl.Properties.DF;
using static SoldeNiaTools.Extras.Resources.ResourceExString;

/// <summary>
/// View Model the network configuration
/// This uses the HTTP Restful API to send requests and set things up on the ROV
/// </summary>
public sealed class NetworkSettingsViewModel : GalaSoft.MvvmLight.ObservableObject
{
	private readonly SoldeNiaTools.Communicators.Interfaces.ICommunicator _comm;
	private readonly SoldeNiaTools.Extras.Messaging.Interfaces.IDialogService _dialogService;

	private string? _dns1;
	private string? _dns2;

	private RelayCommand? _enableDHCPCmd;

	private RelayCommand? _enableStaticIPCmd;

	private string? _gateway;

	private string? _ipAddress;

	private bool _isStatic;

	private string? _subnetMask;

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="dialogService">dialog popup interface</param>
	/// <param name="comm">Command comm channel to use the HTTP API to send commands to</param>
	public NetworkSettingsViewModel(SoldeNiaTools.Communicators.Interfaces.ICommunicator comm, SoldeNiaTools.Extras.Messaging.Interfaces.IDialogService dialogService)
	{
		_comm = comm;
		_dialogService = dialogService;

		// Every connect or disconnect triggers a read of the controller's network settings.
		comm.IsConnectedChanged += GetNetworkParams;
	}

	/// <summary>
	/// Domain Name Server 1
	/// </summary>
	public string? DNS1
	{
		get => _dns1;
		set => Set(ref _dns1, value);
	}

	/// <summary>
	/// Domain Name Server 2
	/// </summary>
	public string? DNS2
	{
		get => _dns2;
		set => Set(ref _dns2, value);
	}

	/// <summary>
	/// Switches the connection to a DHCP server
	/// </summary>
	public RelayCommand EnableDHCPCmd => _enableDHCPCmd
		?? (_enableDHCPCmd = new RelayCommand(EnableDHCP));

	/// <summary>
	/// Asks for confirmation, then sets the configured static address
	/// </summary>
	public RelayCommand EnableStaticIPCmd => _enableStaticIPCmd ??
					(_enableStaticIPCmd = new RelayCommand(() =>
					{
						if (_dialogService.ShowDialog(NOTICE, CONFIRM, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
						{
							SetAddress();
						}
					}));

	/// <summary>
	/// IP Address of the Gateway
	/// </summary>
	public string? Gateway
	{
		get => _gateway;
		set => Set(ref _gateway, value);
	}

	/// <summary>
	/// IP of the ROV controller.
	/// </summary>
	public string? IPAddress
	{
		get => _ipAddress;
		set => Set(ref _ipAddress, value);
	}

	/// <summary>
	/// Is the link configured with a static IP or DHCP
	/// </summary>
	public bool IsStatic
	{
		get => _isStatic;
		set => Set(ref _isStatic, value);
	}

	/// <summary>
	/// Subnet mask
	/// </summary>
	public string? SubnetMask
	{
		get => _subnetMask;
		set => Set(ref _subnetMask, value);
	}

	/// <summary>
	/// when connected over TCP, gets the network parameters off the controller.
	/// </summary>
	/// <param name="sender">communicator whose connection changed</param>
	/// <param name="e">is the communicator connected</param>
	protected async void GetNetworkParams(object? sender, bool e)
	{
		// Reads only on a connect over the TCP client, because the HTTP base address is taken from
		// that client's address dictionary.
		if (!e || sender?.GetType() != typeof(SoldeNiaTools.Extras.Communicators.SoldeNiaObservableTCPClient))
			return;

		// _comm.Address must be a string dictionary holding the IPAddress key. The protocol, IP
		// and port are concatenated with no separator, so the constants must carry their own
		// separators.
		using var httpClient = new System.Net.Http.HttpClient
		{
			BaseAddress = new Uri(string.Concat(NET_TARGET_PROTOCOL, ((Dictionary<string, string>)_comm.Address)[NetworkParams.Key.IPAddress], NET_TARGET_PORT))
		};

		try
		{
			var dict = await httpClient.GetFromJsonAsync<Dictionary<string, string>>(string.Concat(API_PATH, CONFIG_PATH)).ConfigureAwait(false);

			// Any one known key admits the whole block. Each field below is then read by indexer,
			// so a reply missing any key throws KeyNotFoundException, which the catch swallows.
			if (dict != null && (dict.ContainsKey(nameof(IPAddress))
					   || dict.ContainsKey(nameof(Gateway))
					   || dict.ContainsKey(nameof(DNS1))
					   || dict.ContainsKey(nameof(DNS2))
					   || dict.ContainsKey(nameof(IsStatic))
					   || dict.ContainsKey(nameof(SubnetMask))))
			{
				// Fields are assigned one by one, so a failure partway leaves the earlier ones
				// updated.
				IPAddress = dict[nameof(IPAddress)];

				Gateway = dict[nameof(Gateway)];

				DNS1 = dict[nameof(DNS1)];

				DNS2 = dict[nameof(DNS2)];

				// bool.Parse takes "True" or "false" in any case. Any other text throws
				// FormatException and stops here, before SubnetMask is set.
				IsStatic = bool.Parse(dict[nameof(IsStatic)]);

				SubnetMask = dict[nameof(SubnetMask)];
			}
		}
		catch (Exception ex)
		{
			System.Console.WriteLine(ex);
		}
	}

	/// <summary>
	/// switch the controller to DHCP
	/// </summary>
	protected async void EnableDHCP()
	{
		using var httpClient = new System.Net.Http.HttpClient
		{
			BaseAddress = new Uri(string.Concat(NET_TARGET_PROTOCOL, ((Dictionary<string, string>)_comm.Address)[NetworkParams.Key.IPAddress], NET_TARGET_PORT))
		};

		try
		{
			// A plain GET on the IP path switches the controller to DHCP. No body is sent.
			HttpResponseMessage response = await httpClient.GetAsync(string.Concat(API_PATH, IP_PATH)).ConfigureAwait(false);

			// Only 200 counts as success. Other codes and exceptions return silently, with no
			// dialog and IsStatic unchanged.
			if (response.StatusCode != System.Net.HttpStatusCode.OK)
				return;
		}
		catch (Exception)
		{
			return;
		}

		// Set only after a confirmed switch, so the view reflects the controller.
		IsStatic = false;

		_dialogService.Show(DHCP_SUCCESS, CONFIRM);
	}

	/// <summary>
	/// set the address with currently configured parameters
	/// </summary>
	protected async void SetAddress()
	{
		// The IP is required. A null or unparsable value stops here before anything is sent.
		if (!System.Net.IPAddress.TryParse(IPAddress, out _))
		{
			_dialogService.Show(MISSING_IP, CONFIRM);
			return;
		}

		if (!(System.Net.IPAddress.TryParse(Gateway, out _)))
		{
			// A missing or invalid gateway is replaced by the default instead of aborting.
			Gateway = NetworkParams.DefaultGateway;
		}

		if (!(System.Net.IPAddress.TryParse(SubnetMask, out _)))
		{
			_dialogService.Show(MISSING_SUBNET, CONFIRM);
			return;
		}

		if (!(System.Net.IPAddress.TryParse(DNS1, out _)))
		{
			_dialogService.Show(MISSING_DNS, CONFIRM);
			return;
		}

		// DNS2 is optional. Null or empty is accepted, and only non-empty text must parse.
		if (string.IsNullOrEmpty(DNS2) == false && !(System.Net.IPAddress.TryParse(DNS2, out _)))
		{
			_dialogService.Show(MISSING_DNS2, CONFIRM);
			return;
		}

		// IsStatic is not part of the payload, and posting an address implies static mode. Null
		// DNS2 is serialized as JSON null.
		var data = Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, string?>()
		{
			{ nameof(IPAddress), IPAddress ?? string.Empty },
			{ nameof(Gateway), Gateway },
			{ nameof(DNS1), DNS1 },
			{ nameof(DNS2), DNS2 },
			{ nameof(SubnetMask), SubnetMask },
		});

		using var httpClient = new System.Net.Http.HttpClient
		{
			BaseAddress = new Uri(string.Concat(NET_TARGET_PROTOCOL, ((Dictionary<string, string>)_comm.Address)[NetworkParams.Key.IPAddress], NET_TARGET_PORT))
		};

		try
		{
			// StringContent defaults to text/plain UTF-8, so the body is JSON text without a JSON
			// content type.
			var response = await httpClient.PostAsync(string.Concat(API_PATH, CONFIG_PATH), new StringContent(data)).ConfigureAwait(false);

			if (response.StatusCode != System.Net.HttpStatusCode.OK)
			{
				_dialogService.Show(FAILED_TO_SET, CONFIRM);
				return;
			}
		}
		catch (Exception)
		{
			_dialogService.Show(FAILED_TO_SET, CONFIRM);
			return;
		}

		// Marks static only after the controller returned 200.
		IsStatic = true;

		_dialogService.Show(ADDRESS_SUCCESS, CONFIRM);
	}
}
