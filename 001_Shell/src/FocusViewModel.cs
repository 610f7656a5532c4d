using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;

using SoldeNiaTools.Communicators.Interfaces;

public sealed partial class FocusViewModel : ObservableObject
{
    private static double _maximumFocusDistance = 15, _focusStep = 0.1;
    private string _autoFocusState;
    private RelayCommand<string> _autoFocusCmd;
    private float _focusDistance = 15;
    private RelayCommand _focusFarCmd;
    private RelayCommand _focusNearCmd;
    private bool _isFocused, _isManualFocus;
    private RelayCommand<bool> _toggleFocusCmd;
    private readonly ICommunicator _communicator;

    /// <summary>
    /// Instantiates a new <see cref="FocusViewModel"/>
    /// </summary>
    /// <param name="communicator"></param>
    public FocusViewModel(ICommunicator communicator)
        => _communicator = communicator;

    /// <summary>
    /// Gets or sets the current focus distance of the Rayfin
    /// </summary>
    public float FocusDistance
    {
        // Rounding on read as well as on write keeps the value at two decimals even for the
        // unrounded initial field; setting 3.14159 stores 3.14.
        get => (float) System.Math.Round(_focusDistance, 2);
        set => Set(ref _focusDistance, (float) System.Math.Round(value, 2));
    }

    /// <summary>
    /// Gets the command that moves the focus far
    /// </summary>
    public RelayCommand FocusFarCmd => _focusFarCmd ?? (_focusFarCmd = new RelayCommand(FocusFar));

    /// <summary>
    /// Gets the command that moves the focus near
    /// </summary>
    public RelayCommand FocusNearCmd
        => _focusNearCmd ?? (_focusNearCmd = new RelayCommand(FocusNear));

    /// <summary>
    /// Gets or sets the current auto focus state
    /// </summary>
    public string AutoFocusState
    {
        get => _autoFocusState;
        set
        {
            // Set returns false for an unchanged value, so IsFocused is recomputed only on a real
            // change.
            if (Set(ref _autoFocusState, value))
            {
                // Manual focus always counts as focused; otherwise the state must contain
                // "completed" in any letter case, and a null state gives false.
                IsFocused = IsManualFocus || (value?.ToLower().Contains("completed") ?? false);
            }
        }
    }

    /// <summary>
    /// Triggers an auto focus event in the Rayfin
    /// </summary>
    public RelayCommand<string> AutoFocusCmd
        => _autoFocusCmd ?? (_autoFocusCmd = new RelayCommand<string>(AutoFocus));

    /// <summary>
    /// Gets or sets the state of the auto focus process
    /// </summary>
    public bool IsFocused
    {
        get => _isFocused;
        set => Set(ref _isFocused, value);
    }

    /// <summary>
    /// Toggles the focus mode
    /// </summary>
    public RelayCommand<bool> ToggleFocusCmd
        => _toggleFocusCmd ?? (_toggleFocusCmd = new RelayCommand<bool>(ToggleFocus));

    /// <summary>
    /// Gets or sets the state for changing the <see cref="FocusDistance"/>
    /// </summary>
    public bool IsManualFocus
    {
        get => _isManualFocus;
        set
        {
            // Runs only when the mode actually changes.
            if (Set(ref _isManualFocus, value))
            {
                // The same rule as in AutoFocusState, with the new mode.
                IsFocused = value || (AutoFocusState?.ToLower().Contains("completed") ?? false);
            }
        }
    }

    /// <summary>
    /// Far and near step the focus distance by the focus step, within 0 and the maximum, and send
    /// the new distance. As async void, any exception from SendAsync is not returned to the
    /// command that invoked it.
    /// </summary>
    private async void FocusFar()
    {
        FocusDistance = (float) System.Math.Min(FocusDistance + _focusStep, _maximumFocusDistance);
        await _communicator.SendAsync("/Device/{RayProductName}/Media/Operation.trans_zoom=" + FocusDistance.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    private async void FocusNear()
    {
        FocusDistance = (float) System.Math.Max(FocusDistance - _focusStep, 0);
        await _communicator.SendAsync("/Device/{RayProductName}/Media/Operation.trans_zoom=" + FocusDistance.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Clears the last state, so the camera's next "completed" counts as a change, then starts
    /// auto focus; a given argument goes along as its value.
    /// </summary>
    private async void AutoFocus(string arg)
    {
        AutoFocusState = null;
        await _communicator.SendAsync("/Device/{RayProductName}/Media/Operation.auto_focus" + (arg == null ? string.Empty : "=" + arg));
    }

    private async void ToggleFocus(bool isManual)
    {
        IsManualFocus = isManual;
        await _communicator.SendAsync("/Device/{RayProductName}/Media/Operation.focus_mode=" + (isManual ? "manual" : "auto"));
    }
}
