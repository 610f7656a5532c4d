using SoldeNiaTools.Settings;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public sealed partial class PanTiltSettings
	: SoldeNiaTools.Extras.Settings.SavableObject
{
	//PRIVATE FIELDS
	private readonly SoldeNiaTools.Interfaces.IDispatcher _dispatcher;
	private readonly List<System.EventHandler<string>> _handlers = new();
	private System.EventHandler<double>? _panPositionChanged;
	private System.EventHandler<double>? _tiltPositionChanged;
	private System.EventHandler<bool>? _connectedChanged;
	private SoldeNiaTools.Communicators.Interfaces.ICommunicator? _communicator;
	private bool _forceConnection;
	/// <summary>
	/// Every ten seconds the tick handler runs while ShouldConnect is true; Start and Stop are
	/// driven from ShouldConnect.
	/// </summary>
	private System.Windows.Threading.DispatcherTimer _connectionTimer = new() { Interval = TimeSpan.FromSeconds(10) };
	private DateTime _lastMessage = DateTime.Now;
	private object _lock = new();
	/// <summary>
	/// Sub angles default to a range of 8 to 954; each limit setter pushes a Config message when
	/// the value changes.
	/// </summary>
	private int _panMaxSubAngle = 954;
	private int _panMaxROT = 32;
	private int _panMinSubAngle = 8;
	private double _panPosition;
	private int _panROT = 30;
	private bool _ptConnected;
	private bool _shouldConnect;
	private MotionState _state = MotionState.Stopped;
	private int _stopInterval = 500;
	private int _tiltMaxROT = 32;
	private int _tiltMaxSubAngle = 954;
	private int _tiltMinSubAngle = 8;
	private int _tiltPosition;
	private int _tiltROT = 30;

	public PanTiltSettings(SoldeNiaTools.Communicators.Interfaces.ICommunicator communicator, SoldeNiaTools.Settings.Interfaces.ISettingsService settings, SoldeNiaTools.Interfaces.IDispatcher dispatcher, string settingsFileName)
		: base(settings, dispatcher, false)
	{
		_dispatcher = dispatcher;
		Communicator = communicator;
		Communicator.IsConnectedChanged += OnIsConnectedChanged;
		_connectionTimer.Tick += OnTimerTick;

		// Not awaited, so the constructor returns before saved values are applied.
		LoadSettingsAsync();
	}

	/// <summary>
	/// Raised with the head's state when PTConnected changes.
	/// </summary>
	public event EventHandler<bool> ConnectionChanged { add => _connectedChanged += value; remove => _connectedChanged -= value; }

	/// <summary>
	/// Raised with the new pan position, as SendCommand gives it.
	/// </summary>
	public event EventHandler<double> PanAngleChanged { add => _panPositionChanged += value; remove => _panPositionChanged -= value; }

	public event EventHandler<double> TiltAngleChanged { add => _tiltPositionChanged += value; remove => _tiltPositionChanged -= value; }

	public SoldeNiaTools.Communicators.Interfaces.ICommunicator Communicator
	{
		get => _communicator;
		set
		{
			if (_communicator != value)
			{
				_communicator = value;
			}
		}
	}

	[Savable]
	public bool ForceConnection { get => _forceConnection; set => Set(ref _forceConnection, value); }

	public int PanMaxROT
	{
		get => _panMaxROT;
		set
		{
			if (_panMaxROT != value)
			{
				_panMaxROT = value;
			}
		}
	}

	public int PanMaxSubAngle
	{
		get => _panMaxSubAngle;
		set
		{
			if (value != _panMaxSubAngle)
			{
				_panMaxSubAngle = value;
				// Only sent when the value actually changes, so setting the same limit twice sends
				// nothing.
				SendRepeated("Config", "Config:" + SendCommand(value, 3), Communicator, null);
			}
		}
	}

	public int PanMinSubAngle
	{
		get => _panMinSubAngle;
		set
		{
			if (value != _panMinSubAngle)
			{
				_panMinSubAngle = value;
				SendRepeated("Config", "Config:" + SendCommand(value, 3), Communicator, null);
			}
		}
	}

	public double PanPosition
	{
		get => _panPosition;
		set
		{
			if (_panPosition != value)
			{
				_panPosition = value;
				// Listeners receive the value returned by SendCommand, not the raw position.
				_panPositionChanged?.Invoke(this, SendCommand(value, "Config"));
			}
		}
	}

	[Savable]
	public int PanROT
	{
		get => _panROT;
		set
		{
			// Accepted only if strictly below PanMaxROT; with the default max of 32, 31 is the
			// highest speed kept and other values are dropped without notice.
			if (PanMaxROT > value)
			{
				Set(ref _panROT, value);
			}
		}
	}

	public bool PTConnected
	{
		get => _ptConnected;
		set
		{
			if (value != _ptConnected)
			{
				_ptConnected = value;
				// Raised only on a real change, so repeated sets of the same state do not notify.
				_connectedChanged?.Invoke(this, value);
			}
		}
	}

	[Savable]
	public bool ShouldConnect
	{
		get => _shouldConnect;
		set
		{
			// Acts only when the stored value changed, so loading the same saved value does not
			// reconnect again.
			if (Set(ref _shouldConnect, value))
			{
				// Turning on while already connected starts no timer.
				if (value && !PTConnected)
				{
					Reconnect();
					_connectionTimer.Start();
					return;
				}

				if (!value)
				{
					// Turning off marks the head disconnected at once, without waiting for the
					// link.
					PTConnected = false;
					_connectionTimer.Stop();
				}
			}
		}
	}

	public MotionState State
	{
		get => _state;
		set
		{
			if (value != _state)
			{
				_state = value;
			}
		}
	}

	[Savable]
	public int StopInterval
	{
		get => _stopInterval;
		set
		{
			if (_stopInterval != value)
			{
				_stopInterval = value;
			}
		}
	}

	public int TiltMaxROT
	{
		get => _tiltMaxROT;
		set
		{
			if (_tiltMaxROT != value)
			{
				_tiltMaxROT = value;
			}
		}
	}

	public int TiltMaxSubAngle
	{
		get => _tiltMaxSubAngle;
		set
		{
			// Zero and negative values are ignored, so the tilt maximum stays positive.
			if (value != TiltMaxSubAngle && value > 0)
			{
				_tiltMaxSubAngle = value;
				SendRepeated("Config", "Config:" + SendCommand(value, 3), Communicator, null);
			}
		}
	}

	public int TiltMinSubAngle
	{
		get => _tiltMinSubAngle;
		set
		{
			// Values of 999 or more are ignored for the tilt minimum.
			if (value != TiltMinSubAngle && value < 999)
			{
				_tiltMinSubAngle = value;
				SendRepeated("Config", "Config:" + SendCommand(value, 3), Communicator, null);
			}
		}
	}

	public int TiltPosition
	{
		get => _tiltPosition;
		set
		{
			if (_tiltPosition != value)
			{
				_tiltPosition = value;
				_tiltPositionChanged?.Invoke(this, SendCommand(value, "Config"));
			}
		}
	}

	[Savable]
	public int TiltROT
	{
		get => _tiltROT;
		set
		{
			// Same strict rule as PanROT: the speed must be below TiltMaxROT.
			if (value < TiltMaxROT)
			{
				Set(ref _tiltROT, value);
			}
		}
	}

	/// <summary>
	/// Degrees as the head's sub-units: 1 to 359 degrees map onto 8 to 954 on either axis.
	/// </summary>
	public int ConvertAngleToSubUnits(double angle, string axis) => (int)Math.Round(8 + (angle - 1) * (954 - 8) / (359 - 1));

	/// <summary>
	/// A value as a command field of the given width, zero-padded ("008").
	/// </summary>
	public string SendCommand(int value, int width) => value.ToString().PadLeft(width, '0');

	/// <summary>
	/// A position as the key's command carries it: in whole units.
	/// </summary>
	public double SendCommand(double value, string key) => Math.Round(value, MidpointRounding.AwayFromZero);

	/// <summary>
	/// A dropped link marks the head disconnected and stops listening for its replies; a link that
	/// comes back asks the head again while ShouldConnect is on.
	/// </summary>
	private void OnIsConnectedChanged(object sender, bool isConnected)
	{
		if (isConnected)
		{
			if (ShouldConnect)
			{
				Reconnect();
			}

			return;
		}

		lock (_lock)
		{
			_handlers.ForEach(h => Communicator.DataReceived -= h);
			_handlers.Clear();
		}

		_dispatcher.Invoke(() => PTConnected = false);
	}

	/// <summary>
	/// Asks the head again when it is not connected or has sent nothing for a whole interval.
	/// </summary>
	private void OnTimerTick(object sender, EventArgs e)
	{
		if (!PTConnected || DateTime.Now - _lastMessage >= _connectionTimer.Interval)
		{
			Reconnect();
		}
	}

	/// <summary>
	/// Asks the head for its config; it counts as connected when it answers. A link that is down is
	/// opened first only when ForceConnection is on.
	/// </summary>
	private async Task Reconnect()
	{
		if (!Communicator.IsConnected && ForceConnection)
		{
			await Communicator.ConnectAsync();
		}

		var answered = await SendRepeated("Config", "Config?", Communicator, null);
		_dispatcher.Invoke(() => PTConnected = answered);
	}

	/// <summary>
	/// Sends the message up to three times, waiting half a second each time, until a reply that
	/// starts with the key arrives; true when it did. The reply is handed to onReply.
	/// </summary>
	private async Task<bool> SendRepeated(string key, string message, SoldeNiaTools.Communicators.Interfaces.ICommunicator com, Action<string>? onReply = null)
	{
		if (com?.IsConnected != true)
		{
			return false;
		}

		var reply = new TaskCompletionSource<string>();
		EventHandler<string> handler = (_, data) =>
		{
			if (data.StartsWith(key, StringComparison.Ordinal))
			{
				reply.TrySetResult(data);
			}
		};
		lock (_lock)
		{
			_handlers.Add(handler);
		}

		com.DataReceived += handler;
		try
		{
			for (var i = 0; i < 3 && !reply.Task.IsCompleted; i++)
			{
				await com.SendAsync(message);
				await Task.WhenAny(reply.Task, Task.Delay(500));
			}
		}
		finally
		{
			com.DataReceived -= handler;
			lock (_lock)
			{
				_handlers.Remove(handler);
			}
		}

		if (!reply.Task.IsCompleted)
		{
			return false;
		}

		_lastMessage = DateTime.Now;
		onReply?.Invoke(reply.Task.Result);
		return true;
	}
}
