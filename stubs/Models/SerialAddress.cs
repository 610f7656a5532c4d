// Stand-in for the outside library's serial-port address: port name and baud rate.
namespace SoldeNiaTools.Models
{
    public class SerialAddress : CommunicatorAddress
    {
        public SerialAddress(string portName, int baudRate)
            : base(portName)
        {
            PortName = portName;
            BaudRate = baudRate;
        }

        public string PortName { get; }

        public int BaudRate { get; }
    }
}
