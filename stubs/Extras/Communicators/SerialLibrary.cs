// Stand-in for the outside library's list of this PC's serial ports, one communicator per port.
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using SoldeNiaTools.Communicators.Interfaces;

namespace SoldeNiaTools.Extras.Communicators
{
    public class SerialLibrary
    {
        private readonly Dictionary<string, SoldeNiaObservableSerial> ports = new Dictionary<string, SoldeNiaObservableSerial>();

        public static SerialLibrary Instance { get; } = new SerialLibrary();

        public static IEnumerable<int> BaudRates { get; } = new[] { 9600, 19200, 38400, 57600, 115200 };

        /// <summary>The ports present now; a port keeps its communicator between reads.</summary>
        public IEnumerable<ICommunicator> AvailableSerial
        {
            get {
                lock (ports) {
                    return SerialPort.GetPortNames().Distinct().Select(name => {
                        if (!ports.TryGetValue(name, out var serial)) ports[name] = serial = new SoldeNiaObservableSerial(name);
                        return (ICommunicator)serial;
                    }).ToList();
                }
            }
        }
    }
}
