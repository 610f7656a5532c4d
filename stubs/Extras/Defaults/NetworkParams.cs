// Stand-in for the outside library's network defaults and address keys.
namespace SoldeNiaTools.Extras.Defaults
{
    public static class NetworkParams
    {
        public const string DefaultGateway = "0.0.0.0";

        public static class Key
        {
            /// <summary>The EthernetAddress key of the IP address.</summary>
            public const string IPAddress = "IP_ADDRESS";
        }
    }
}
