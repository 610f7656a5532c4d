// Stand-in for the outside library's TCP client: text lines out and in over System.Net.Sockets.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SoldeNiaTools.Communicators;

namespace SoldeNiaTools.Extras.Communicators
{
    public class SoldeNiaObservableTCPClient : CommunicatorBase
    {
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(5);
        private TcpClient client;
        private StreamWriter writer;

        protected override async Task OpenAsync()
        {
            var endPoint = NetworkEndPoint();
            var tcp = new TcpClient();
            var connecting = tcp.ConnectAsync(endPoint.Address, endPoint.Port);
            if (await Task.WhenAny(connecting, Task.Delay(ConnectTimeout)) != connecting) {
                tcp.Close();
                throw new TimeoutException("No answer within " + ConnectTimeout.TotalSeconds + " s.");
            }
            await connecting;
            var stream = tcp.GetStream();
            client = tcp;
            writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
            _ = ReadAsync(tcp, new StreamReader(stream, Encoding.UTF8));
        }

        protected override void Close()
        {
            var tcp = client;
            client = null;
            writer = null;
            tcp?.Close();
        }

        protected override Task WriteAsync(string text) => writer.WriteAsync(text);

        private async Task ReadAsync(TcpClient tcp, StreamReader reader)
        {
            try {
                string line;
                while ((line = await reader.ReadLineAsync()) != null) OnLineReceived(line);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException) {
            }
            // Only a drop of the current link counts; a link closed by DisconnectAsync is already gone.
            if (client == tcp) Dropped();
        }
    }
}
