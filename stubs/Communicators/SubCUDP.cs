// Stand-in for the outside library's UDP communicator: each send is one datagram to the address, each received datagram is read as lines.
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SoldeNiaTools.Communicators
{
    public class SubCUDP : CommunicatorBase
    {
        private UdpClient udp;

        protected override Task OpenAsync()
        {
            var endPoint = NetworkEndPoint();
            var client = new UdpClient(endPoint.AddressFamily);
            client.Connect(endPoint);
            udp = client;
            _ = ReadAsync(client);
            return Task.CompletedTask;
        }

        protected override void Close()
        {
            var client = udp;
            udp = null;
            client?.Close();
        }

        protected override string Frame(string payload) => payload;

        protected override Task WriteAsync(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return udp.SendAsync(bytes, bytes.Length);
        }

        private async Task ReadAsync(UdpClient client)
        {
            try {
                while (udp == client) {
                    var datagram = await client.ReceiveAsync();
                    // A datagram is a whole message: its last line needs no line end.
                    OnTextReceived(Encoding.UTF8.GetString(datagram.Buffer).TrimEnd('\r', '\n') + "\n");
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException) {
            }
            if (udp == client) Dropped();
        }
    }
}
