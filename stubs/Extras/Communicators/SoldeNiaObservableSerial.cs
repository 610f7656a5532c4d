// Stand-in for the outside library's serial-port communicator (System.IO.Ports): text out with a suffix, lines in.
using System;
using System.IO;
using System.IO.Ports;
using System.Threading.Tasks;
using SoldeNiaTools.Communicators;
using SoldeNiaTools.Models;

namespace SoldeNiaTools.Extras.Communicators
{
    public class SoldeNiaObservableSerial : CommunicatorBase
    {
        private SerialPort port;

        public SoldeNiaObservableSerial(string portName)
        {
            PortName = portName;
            Address = new SerialAddress(portName, BaudRate);
        }

        protected SoldeNiaObservableSerial(SerialAppender appender)
            : base(appender)
        {
        }

        /// <summary>Used at the next connect.</summary>
        public string PortName { get; set; }

        /// <summary>Used at the next connect.</summary>
        public int BaudRate { get; set; } = 9600;

        /// <summary>Written after each payload.</summary>
        public string Append { get; set; } = "\n";

        protected override Task OpenAsync()
        {
            if (string.IsNullOrEmpty(PortName)) throw new InvalidOperationException("No serial port chosen.");
            Address = new SerialAddress(PortName, BaudRate);
            // A short read time-out lets the reader give way to writes (Mono blocks a write behind a pending read).
            var serial = new SerialPort(PortName, BaudRate) { ReadTimeout = 100 };
            serial.Open();
            port = serial;
            _ = ReadAsync(serial);
            return Task.CompletedTask;
        }

        protected override void Close()
        {
            var serial = port;
            port = null;
            serial?.Close();
        }

        protected override string Frame(string payload) => payload + Append;

        protected override async Task WriteAsync(string text)
        {
            var bytes = port.Encoding.GetBytes(text);
            await port.BaseStream.WriteAsync(bytes, 0, bytes.Length);
        }

        private async Task ReadAsync(SerialPort serial)
        {
            var buffer = new byte[1024];
            var decoder = serial.Encoding.GetDecoder();
            try {
                while (port == serial) {
                    int count;
                    try {
                        count = await Task.Run(() => serial.BaseStream.Read(buffer, 0, buffer.Length));
                    }
                    catch (TimeoutException) {
                        continue;
                    }
                    if (count <= 0) break;
                    var chars = new char[decoder.GetCharCount(buffer, 0, count)];
                    decoder.GetChars(buffer, 0, count, chars, 0);
                    OnTextReceived(new string(chars));
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException) {
            }
            if (port == serial) Dropped();
        }
    }
}
