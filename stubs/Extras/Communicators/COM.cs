// Stand-in for the outside library's command texts: the adb ready query and the serial power-rail query (a format string).
namespace SoldeNiaTools.Extras.Communicators
{
    public static class COM
    {
        /// <summary>Adb shell query whose first line is "1" once the camera has booted.</summary>
        public const string CONFIRM = "getprop sys.boot_completed";

        /// <summary>Serial query for one power rail; {0} is the rail number.</summary>
        public const string GET_POWER_RAIL_STATUS = "PowerRail? {0}\r";
    }
}
