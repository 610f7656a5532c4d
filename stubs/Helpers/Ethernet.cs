// Stand-in for the outside library's network checks, judged from this PC's own interface state: nothing is sent.
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace SoldeNiaTools.Helpers
{
    public static class Ethernet
    {
        /// <summary>True when a non-loopback interface is up with an IPv4 address; looks up to the given number of times, 100 ms apart.</summary>
        public static bool IsOnline(int attempts)
        {
            for (var i = 0; ; i++) {
                if (UpInterfaces().Any(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                        && n.GetIPProperties().UnicastAddresses.Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork))) return true;
                if (i + 1 >= attempts) return false;
                Thread.Sleep(100);
            }
        }

        /// <summary>True when the address is this PC's own: a loopback address, or one held by an interface that is up.
        /// No probe goes out, so the time-out is not needed.</summary>
        public static Task<bool> IsPresentAsync(IPAddress address, int timeoutMs)
            => Task.FromResult(address != null && (IPAddress.IsLoopback(address)
                || UpInterfaces().Any(n => n.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(address)))));

        private static NetworkInterface[] UpInterfaces()
            => NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up).ToArray();
    }
}
