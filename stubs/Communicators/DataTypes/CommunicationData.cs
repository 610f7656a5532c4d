// Stand-in for the outside library's message type: the text to send, with an optional name and reply time-out.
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
            Name = name;
            Timeout = timeoutMs;
            Payload = payload;
        }

        public string Name { get; }

        public int Timeout { get; }

        public string Payload { get; }

        public static explicit operator CommunicationData(string payload) => new CommunicationData(payload);

        public override string ToString() => Payload;
    }
}
