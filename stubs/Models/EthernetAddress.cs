// Stand-in for the outside library's network address: IP and port, also readable as "IP_ADDRESS"/"PORT".
using System.Globalization;
using System.Net;

namespace SoldeNiaTools.Models
{
    public class EthernetAddress : CommunicatorAddress
    {
        public EthernetAddress(IPAddress address, int port, string name = "")
            : base(name)
        {
            Address = address;
            Port = port;
            this["IP_ADDRESS"] = address?.ToString() ?? string.Empty;
            this["PORT"] = port.ToString(CultureInfo.InvariantCulture);
        }

        public IPAddress Address { get; }

        public int Port { get; }

        public override string ToString() => Address + ":" + Port;
    }
}
