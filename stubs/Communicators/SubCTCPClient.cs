// Stand-in for the outside library's plain TCP client: a real connect, IsConnectedChanged on connect and on drop.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using SoldeNiaTools.Models;

namespace SoldeNiaTools.Communicators
{
    public class SubCTCPClient
    {
        public event EventHandler<bool> IsConnectedChanged;

        public async Task<bool> ConnectAsync(EthernetAddress address)
        {
            var client = new TcpClient(address.Address.AddressFamily);
            var connect = client.ConnectAsync(address.Address, address.Port);
            if (await Task.WhenAny(connect, Task.Delay(3000)) != connect || connect.Status != TaskStatus.RanToCompletion)
            {
                client.Close();
                return false;
            }

            IsConnectedChanged?.Invoke(this, true);
            _ = WatchAsync(client);
            return true;
        }

        /// <summary>Reads until the other side closes, then reports the drop.</summary>
        private async Task WatchAsync(TcpClient client)
        {
            var buffer = new byte[256];
            try
            {
                while (await client.GetStream().ReadAsync(buffer, 0, buffer.Length) > 0)
                {
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }

            client.Close();
            IsConnectedChanged?.Invoke(this, false);
        }
    }
}
