/*
 * Exposes commands that each send a command string to the device through the communicator passed
 * to the constructor, plus two properties that raise change notifications for bindings. Each
 * command is built on first read and cached in its field, so every later read returns the same
 * instance. Only IMUZeroCmd depends on state, inserting the current IMUZero text into what it
 * sends. IsHorizontalOrientation is only stored here; none of these commands read or change it.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SoldeNiaTools.Communicators.Interfaces;

public sealed class ImuOrientationViewModel : ObservableObject
{
    private readonly ICommunicator _communicator;
    private RelayCommand _horizontalCmd;
    private string _imuZero;
    private RelayCommand _imuZeroCmd;
    /// <summary>
    /// Starts true, so horizontal shows as selected before the user picks anything.
    /// </summary>
    private bool _isHorizontalOrientation = true;
    private RelayCommand _resetIMUCmd;
    private RelayCommand _verticalCmd;

    public ImuOrientationViewModel(ICommunicator communicator)
    {
        _communicator = communicator;
    }

    /// <summary>
    ///     Horizontal orientation command
    /// </summary>
    public RelayCommand HorizontalCmd => _horizontalCmd ??= new RelayCommand(async () =>
    {
        await _communicator.SendAsync("RC=SoldeNiaHorizontal");
    });

    /// <summary>
    ///     Value used during IMU zeroing
    /// </summary>
    public string IMUZero
    {
        get => _imuZero;
        set => Set(ref _imuZero, value);
    }

    /// <summary>
    ///     Zero IMU command
    /// </summary>
    public RelayCommand IMUZeroCmd => _imuZeroCmd ??= new RelayCommand(async () =>
    {
        // IMUZero is inserted verbatim, with no parsing or checks; for "5" the text sent is
        // "rc=ShallowMountingAngle(5 + ShallowMountingAngle(-1))".
        await _communicator.SendAsync($"rc=ShallowMountingAngle({IMUZero} + ShallowMountingAngle(-1))");
    });

    /// <summary>
    ///     True if horizontal orientation selected
    /// </summary>
    public bool IsHorizontalOrientation
    {
        get => _isHorizontalOrientation;
        set => Set(ref _isHorizontalOrientation, value);
    }

    /// <summary>
    ///     Reset IMU command
    /// </summary>
    public RelayCommand ResetIMUCmd => _resetIMUCmd ??= new RelayCommand(async () =>
    {
        await _communicator.SendAsync("RC=SubCIMUReset");
    });

    /// <summary>
    ///     Vertical orientation command
    /// </summary>
    public RelayCommand VerticalCmd => _verticalCmd ??= new RelayCommand(async () =>
    {
        await _communicator.SendAsync("RC=SubCVXR");
    });
}
