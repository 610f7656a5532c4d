// Stand-in for the outside library's message type: the text to send and its reply time-out (the name is not read).
namespace SoldeNiaTools.Communicators.DataTypes
{
    public class CommunicationData
    {
        public CommunicationData(string payload)
            : this(string.Empty, 1000, payload)
        {
        }

        public CommunicationData(string name, string payload)
            : this(name, 1000, payload)
        {
        }

        public CommunicationData(string name, int timeoutMs, string payload)
        {
            Timeout = timeoutMs;
            Payload = payload;
        }

        public int Timeout { get; }

        public string Payload { get; }

        public static explicit operator CommunicationData(string payload) => new CommunicationData(payload);
    }
}
