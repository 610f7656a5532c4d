/*
 * Drives a pan-tilt head through a PanTiltSettings object. WPF commands turn button presses into
 * short text commands, which are sent one character at a time over PanTilt.Communicator, and each
 * character waits for an echoed reply. Limit angles, speeds and the stop interval are written
 * through to PanTilt, with limits converted to sub-units. Positions and connection state flow back
 * from PanTilt events that the constructor subscribes to. A _Blocking flag makes sends wait for
 * one another, a half-second CanClick cooldown gates the move commands, and failed sends are
 * reported through Notify.
 */
using System;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Settings.Interfaces;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SoldeNiaTools.Messaging.Interfaces;
using SoldeNiaTools.Messaging.Models;
using System.Threading.Tasks;
using SoldeNiaTools.Communicators.DataTypes;

public sealed partial class PanTiltViewModel : ObservableObject, SoldeNiaTools.Messaging.Interfaces.INotifier
{
    /// <summary>
    /// Static, so every instance locks on this one object when it sets or clears its own _Blocking
    /// flag.
    /// </summary>
    private static readonly object _BlockingLock = new object();

    public event EventHandler<NotifyEventArgs> Notify;

    private readonly IDialogService _DialogService;

    /// <summary>
    /// True while SendCharacter is sending; any other call to it waits in 100 ms steps until the
    /// flag is cleared.
    /// </summary>
    private bool _Blocking;

    private PanTiltSettings _PanTilt;

    /// <summary>
    /// The backing value for TiltROT's change check only; TiltROT's getter reads PanTilt.TiltROT
    /// instead.
    /// </summary>
    public int TiltRotCache = 30;

    /// <summary>
    /// Used only for PanROT's change check; the getter returns PanTilt.PanROT.
    /// </summary>
    private int _PanROT = 30;

    [SoldeNiaTools.Settings.Savable]
    public bool CanControlLimits
    {
        get { return _CanControlLimits; }
        set { Set(nameof(CanControlLimits), ref _CanControlLimits, value); }
    }

    private bool _CanControlLimits = false;

    public bool IsPan
    {
        get { return _IsPan; }
        // Target changes only when IsPan actually changes to true. Setting false leaves Target
        // alone, and IsTilt is not cleared, so Target follows whichever flag was last set true.
        set { if (Set(nameof(IsPan), ref _IsPan, value) && value) { Target = "Pan"; } }
    }

    private bool _IsPan = true;

    public bool IsTilt
    {
        get { return _IsTilt; }
        set { if (Set(nameof(IsTilt), ref _IsTilt, value) && value) { Target = "Tilt"; } }
    }

    private bool _IsTilt = false;

    [SoldeNiaTools.Settings.Savable]
    public double PanMaxAngle
    {
        get { return _PanMaxAngle; }
        // Set returns true only on a real change, so the conversion to sub-units runs only then;
        // it writes through _PanTilt, which the constructor assigns first.
        set { if (Set(nameof(PanMaxAngle), ref _PanMaxAngle, value)) { _PanTilt.PanMaxSubAngle = _PanTilt.ConvertAngleToSubUnits(value, "Pan"); } }
    }

    private double _PanMaxAngle = 359;

    public int PanMaxROT
    {
        get { return _PanMaxROT; }
        // Private: it is changed only by PanROT, which copies PanTilt.PanMaxROT back here; the
        // setter then writes that same value to PanTilt again.
        private set
        {
            if (Set(nameof(PanMaxROT), ref _PanMaxROT, value))
            {
                PanTilt.PanMaxROT = value;
            }
        }
    }

    private int _PanMaxROT = 30;

    [SoldeNiaTools.Settings.Savable]
    public double PanMinAngle
    {
        get { return _PanMinAngle; }
        set { if (Set(nameof(PanMinAngle), ref _PanMinAngle, value)) { _PanTilt.PanMinSubAngle = _PanTilt.ConvertAngleToSubUnits(value, "Pan"); } }
    }

    private double _PanMinAngle = 1;

    public double PanPosition
    {
        get { return _PanPosition; }
        private set { Set(nameof(PanPosition), ref _PanPosition, value); }
    }

    private double _PanPosition = 180;

    public int PanROT
    {
        // The view reads what PanTilt holds, not _PanROT. Setting 30 twice makes the second Set
        // return false, so nothing reaches PanTilt.
        get { return PanTilt.PanROT; }
        set
        {
            if (Set(nameof(PanROT), ref _PanROT, value))
            {
                PanTilt.PanROT = value;
                // Reads the maximum back after the speed is stored, so bindings to PanMaxROT see
                // any value PanTilt now holds.
                PanMaxROT = PanTilt.PanMaxROT;
            }
        }
    }

    public PanTiltSettings PanTilt
    {
        get { return _PanTilt; }
        private set { Set(nameof(PanTilt), ref _PanTilt, value); }
    }

    public bool PTConnected
    {
        get { return _PTConnected; }
        set { Set(nameof(PTConnected), ref _PTConnected, value); }
    }

    private bool _PTConnected = false;

    public int StopInterval
    {
        get { return _StopInterval; }
        set { if (Set(nameof(StopInterval), ref _StopInterval, value)) { PanTilt.StopInterval = value; } }
    }

    private int _StopInterval = 500;

    public string Target
    {
        get { return _Target; }
        set { Set(nameof(Target), ref _Target, value); }
    }

    private string _Target = "Pan";

    [SoldeNiaTools.Settings.Savable]
    public double TiltMaxAngle
    {
        get { return _TiltMaxAngle; }
        set { if (Set(nameof(TiltMaxAngle), ref _TiltMaxAngle, value)) { _PanTilt.TiltMaxSubAngle = _PanTilt.ConvertAngleToSubUnits(value, "Tilt"); } }
    }

    private double _TiltMaxAngle = 359; //max

    public int TiltMaxROT
    {
        get { return _TiltMaxROT; }
        private set
        {
            if (Set(nameof(TiltMaxROT), ref _TiltMaxROT, value))
            {
                PanTilt.TiltMaxROT = value;
            }
        }
    }

    private int _TiltMaxROT = 30;

    [SoldeNiaTools.Settings.Savable]
    public double TiltMinAngle
    {
        get { return _TiltMinAngle; }
        set { if (Set(nameof(TiltMinAngle), ref _TiltMinAngle, value)) { _PanTilt.TiltMinSubAngle = _PanTilt.ConvertAngleToSubUnits(value, "Tilt"); } }
    }

    private double _TiltMinAngle = 1; //min

    public double TiltPosition
    {
        get { return _TiltPosition; }
        set { Set(nameof(TiltPosition), ref _TiltPosition, value); }
    }

    private double _TiltPosition = 180;

    public int TiltROT
    {
        get { return PanTilt.TiltROT; }
        set
        {
            // The change is checked against TiltRotCache, while the getter reads PanTilt.TiltROT,
            // so the two can differ.
            if (Set(nameof(TiltROT), ref TiltRotCache, value))
            {
                PanTilt.TiltROT = value;
                // Pulls the maximum back from PanTilt, as PanROT does for the pan pair.
                TiltMaxROT = PanTilt.TiltMaxROT;
            }
        }
    }

    public bool CanClick
    {
        get { return _CanClick; }
        set { Set(nameof(CanClick), ref _CanClick, value); }
    }

    private bool _CanClick = true;

    public RelayCommand ConnectCmd
    {
        // Each command is created on first access and reused. Its CanExecute delegate decides
        // whether bound controls are enabled.
        get { return _ConnectCmd ?? (_ConnectCmd = new RelayCommand(() => Connect(), () => CanConnect())); }
    }

    private RelayCommand _ConnectCmd;

    public RelayCommand<int> GotoCmd
    {
        // The command parameter is the target angle in degrees; CanExecute ignores it and checks
        // only the connection.
        get { return _GotoCmd ?? (_GotoCmd = new RelayCommand<int>(pos => Goto(pos), c => IsPTConnected(c))); }
    }

    private RelayCommand<int> _GotoCmd;

    public RelayCommand PanLeftCmd
    {
        get { return _PanLeftCmd ?? (_PanLeftCmd = new RelayCommand(() => PanLeft(), () => CanPanLeft())); }
    }

    private RelayCommand _PanLeftCmd;

    public RelayCommand PanRightCmd
    {
        get { return _PanRightCmd ?? (_PanRightCmd = new RelayCommand(() => PanRight(), () => CanPanRight())); }
    }

    private RelayCommand _PanRightCmd;

    public RelayCommand ResetCmd
    {
        // There is no CanExecute, so reset stays available while disconnected; it changes only the
        // settings held here and in PanTilt.
        get { return _ResetCmd ?? (_ResetCmd = new RelayCommand(() => ResetPTSettings())); }
    }

    private RelayCommand _ResetCmd;

    public RelayCommand StopCmd
    {
        get { return _StopCmd ?? (_StopCmd = new RelayCommand(() => StopPT(), () => CanStop())); }
    }

    private RelayCommand _StopCmd;

    public RelayCommand StopPanCmd
    {
        get { return _StopPanCmd ?? (_StopPanCmd = new RelayCommand(() => StopPan(), () => CanStopPan())); }
    }

    private RelayCommand _StopPanCmd;

    public RelayCommand StopTiltCmd
    {
        get { return _StopTiltCmd ?? (_StopTiltCmd = new RelayCommand(() => StopTilt(), () => CanStopTilt())); }
    }

    private RelayCommand _StopTiltCmd;

    public RelayCommand TiltDownCmd
    {
        get { return _TiltDownCmd ?? (_TiltDownCmd = new RelayCommand(() => TiltDown(), () => CanTiltDown())); }
    }

    private RelayCommand _TiltDownCmd;

    public RelayCommand TiltUpCmd
    {
        get { return _TiltUpCmd ?? (_TiltUpCmd = new RelayCommand(() => TiltUp(), () => CanTiltUp())); }
    }

    private RelayCommand _TiltUpCmd;

    public PanTiltViewModel(PanTiltSettings pt, ISettingsService settingsService, string contextString, IDialogService dialogService = null, IHelpService helpService = null, bool showInvertSettings = false)
    {
        // PanTilt must be set before any setter runs, because the limit setters write through
        // _PanTilt.
        PanTilt = pt;
        _DialogService = dialogService;
        pt.PanAngleChanged += Pt_PanAngleChanged;
        pt.TiltAngleChanged += Pt_TiltAngleChanged;
        pt.ConnectionChanged += Pt_ConnectionChanged;
        // Copies the current state, since the ConnectionChanged handler only reacts to changes
        // after this point.
        PTConnected = pt.PTConnected;
    }

    /// <summary>
    /// Started without being awaited. For 500 ms CanClick is false, which disables the four move
    /// commands; Goto and stop commands do not check CanClick.
    /// </summary>
    private async void ClickCooldown()
    {
        Log(ResourceStrings.Get(222079816));
        CanClick = false; // we don't want the user interfering
        await Task.Delay(500);
        CanClick = true; // resume
    }

    /// <summary>
    /// Same cooldown as ClickCooldown with a different log line; Move calls this one, Goto the
    /// other.
    /// </summary>
    private async void ButtonCooldown()
    {
        Log(ResourceStrings.Get(222079836));
        CanClick = false; // we don't want the user interfering
        await Task.Delay(500);
        CanClick = true; // resume
    }

    /// <summary>
    /// Because this is async void, callers can't await it; an exception thrown mid-send is told
    /// through Notify, and _Blocking is cleared either way.
    /// </summary>
    private async void SendCharacter(string commandText)
    {
        // Without a link it returns before touching _Blocking, and no notice is raised.
        if (!PanTilt.Communicator.IsConnected)
        {
            return;
        }

        // The wait uses Task.Delay, so the calling thread is free between checks.
        while (_Blocking)
        {
            await Task.Delay(100);
        }

        lock (_BlockingLock)
        {
            _Blocking = true;
        }

        try
        {
            foreach (char l in commandText)
            {
                // The character's code in lowercase hex, e.g. 'L' (0x4C) gives "4c", sent with a
                // string that ends in the raw character.
                string w = String.Format("{0:x}", l);
                int ii = 0;
                string respuesta;

                // Each character is resent while the reply differs from "#P" followed by that
                // character, up to 5 retries after the first try.
                while ((respuesta = await PanTilt.Communicator.SendSyncAsync(new CommunicationData(w, String.Format("#P2301616A{0}", l)))) != "#P" + l.ToString() && ii < 5)
                {
                    Console.WriteLine(ResourceStrings.Get(222079780));
                    // When started from a command on the WPF UI thread, the awaits resume there,
                    // so these sleeps pause that thread.
                    System.Threading.Thread.Sleep(100);
                    ii++;
                }

                // A reply that still differs after the last retry raises a notice, and the remaining
                // characters are not sent. The flag is still cleared below, so later sends are not
                // left waiting forever.
                if (respuesta != "#P" + l.ToString())
                {
                    OnNotify(ResourceStrings.Get(222079747) + commandText + ResourceStrings.Get(222080207), MessageTypes.Error);
                    break;
                }

                // A matching reply is logged, and the 100 ms pause runs before the next character.
                Console.WriteLine("Pan Tilt responde con: " + respuesta);
                System.Threading.Thread.Sleep(100);
            }
        }
        catch (Exception e)
        {
            // A send that throws, e.g. when the link drops, ends the command with an error notice.
            OnNotify(e.Message, MessageTypes.Error);
        }
        finally
        {
            lock (_BlockingLock)
            {
                _Blocking = false;
            }
        }

        // Reached after success, after an early break and after a caught exception alike.
        Console.WriteLine(ResourceStrings.Get(222080171));
    }

    /// <summary>
    /// Only asks PanTilt to connect. PTConnected changes later through ConnectionChanged, and that
    /// is what disables ConnectCmd.
    /// </summary>
    private void Connect() => PanTilt.ShouldConnect = true;

    private bool CanConnect() => !PTConnected;

    /// <summary>
    /// Sends the Target axis ("Pan"/"Tilt") to a position in degrees: its initial and the
    /// position in sub-units ("P481"). The position is then reported through PanTilt.
    /// </summary>
    private void Goto(int position)
    {
        PanTilt.State = MotionState.GoingTo;
        // Substring(0, 1) gives "P" or "T" from Target. SendCharacter is not awaited, so the lines
        // below run before the send ends, even if it fails.
        SendCharacter(Target.Substring(0, 1) + PanTilt.SendCommand(PanTilt.ConvertAngleToSubUnits(position, Target), 3));
        if (Target == "Pan")
        {
            PanTilt.PanPosition = position;
        }
        else
        {
            PanTilt.TiltPosition = position;
        }

        ClickCooldown();
    }

    private bool IsPTConnected(int c) => PTConnected;

    /// <summary>
    /// A move runs at the axis speed until a stop: a letter for the direction and the speed
    /// ("L30").
    /// </summary>
    private void Move(MotionState state, string direction, int speed)
    {
        PanTilt.State = state;
        // The cooldown starts at once and runs alongside the send, not after it.
        SendCharacter(direction + PanTilt.SendCommand(speed, 2));
        ButtonCooldown();
    }

    private void PanLeft() => Move(MotionState.PanLeft, "L", PanROT);

    private bool CanPanLeft() => PTConnected && CanClick;

    private void PanRight() => Move(MotionState.PanRight, "R", PanROT);

    private bool CanPanRight() => PTConnected && CanClick;

    private void TiltDown() => Move(MotionState.TiltDown, "D", TiltROT);

    private bool CanTiltDown() => PTConnected && CanClick;

    private void TiltUp() => Move(MotionState.TiltUp, "U", TiltROT);

    private bool CanTiltUp() => PTConnected && CanClick;

    /// <summary>
    /// Stops are allowed during the click cooldown.
    /// </summary>
    private void StopPT()
    {
        PanTilt.State = MotionState.Stopped;
        // If another send is in progress, this stop waits for it to finish before its "S" goes
        // out.
        SendCharacter("S");
    }

    private bool CanStop() => PTConnected;

    private void StopPan()
    {
        // State is reset only while panning, so an ongoing tilt keeps its state; "SP" is sent in
        // every case.
        if (PanTilt.State == MotionState.PanLeft || PanTilt.State == MotionState.PanRight)
        {
            PanTilt.State = MotionState.Stopped;
        }

        SendCharacter("SP");
    }

    private bool CanStopPan() => PTConnected;

    private void StopTilt()
    {
        // The tilt counterpart of StopPan: an ongoing pan keeps its state, and "ST" is always
        // sent.
        if (PanTilt.State == MotionState.TiltUp || PanTilt.State == MotionState.TiltDown)
        {
            PanTilt.State = MotionState.Stopped;
        }

        SendCharacter("ST");
    }

    private bool CanStopTilt() => PTConnected;

    /// <summary>
    /// Back to the default limits (1 to 359 degrees on both axes), speeds and stop interval.
    /// </summary>
    private void ResetPTSettings()
    {
        // Each line goes through its setter, so only values that differ from the current ones are
        // converted and pushed to PanTilt.
        PanMaxAngle = 359;
        PanMinAngle = 1;
        TiltMaxAngle = 359;
        TiltMinAngle = 1;
        PanROT = 30;
        TiltROT = 30;
        StopInterval = 500;
    }

    /// <summary>
    /// Private setters raise PropertyChanged through Set, so views follow the reported position.
    /// </summary>
    private void Pt_PanAngleChanged(object sender, double angle) => PanPosition = angle;

    private void Pt_TiltAngleChanged(object sender, double angle) => TiltPosition = angle;

    private void Pt_ConnectionChanged(object sender, bool connected) => PTConnected = connected;

    private void Log(string message) => Console.WriteLine(message);

    /// <summary>
    /// With no subscribers the notice is dropped.
    /// </summary>
    private void OnNotify(string message, MessageTypes type) => Notify?.Invoke(this, new NotifyEventArgs(message, type));
}
