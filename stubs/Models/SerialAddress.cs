// Stand-in for the outside library's serial-port address: port name and baud rate.
using System.Globalization;

namespace SoldeNiaTools.Models
{
    public class SerialAddress : CommunicatorAddress
    {
        public SerialAddress(string portName, int baudRate = 9600)
            : base(portName)
        {
            PortName = portName;
            BaudRate = baudRate;
            this["BAUD_RATE"] = baudRate.ToString(CultureInfo.InvariantCulture);
        }

        public string PortName { get; }

        public int BaudRate { get; }
    }
}
