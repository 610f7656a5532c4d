/// <summary>
/// Temperatures in degrees Celsius at which the camera panel warns about overheating.
/// </summary>
public sealed class TemperatureThresholds
{
    private const float AmbientTempLimit = 50f;

    /// <summary>
    /// The CPU may run hotter than its surroundings.
    /// </summary>
    public float CpuTempLimit { get; } = 85f;

    public float GetAmbientTempLimit() => AmbientTempLimit;
}
