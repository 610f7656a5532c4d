/*
 * Compile-time constants for auxiliary devices: command texts, plus the VIS100P lamp, strobe and
 * exposure limits.
 */
namespace SoldeNiaRayfinControl.Resources
{
    /// <summary>
    /// Auxiliary-device command texts and the VIS100P lamp and strobe limits.
    /// </summary>
    public static class Resources
    {
        public const string ApplicationStatusCmd = "ApplicationStatus";
        public const string BaudRateChangedCmd = "Baud rate changed for ";
        public const string DeviceStatusCmd = "DeviceStatus";
        public const string DeviceVersionCmd = "DeviceVersion? ";
        /// <summary>
        /// This text ends in a carriage return, like Rs232GPIOConfigCmd, while the status and
        /// version texts do not.
        /// </summary>
        public const string RebootDeviceCmd = "RebootDevice\r";

        public const int DeviceVIS100PMaxLampBrightness = 10;
        public const int DeviceVIS100PMaxStrobeBrightness = 10;
        /// <summary>
        /// Exposure stops span −3 to +3, while the two brightness values give only a maximum.
        /// </summary>
        public const int DeviceVis100PMaxStrobeExposureStops = 3;
        public const int DeviceVis100PMinStrobeExposureStops = -3;
    }

    /// <summary>
    /// Serial configuration texts.
    /// </summary>
    public static class Strings
    {
        public const string Rs232GPIOConfigCmd = "Rs232GPIOConfig\r";
    }
}
