// Stand-in for the outside library's serial link to a microcontroller: framed sends, a pause after each, a reply time-out.
using System;
using System.Threading.Tasks;
using SoldeNiaTools.Communicators.DataTypes;

namespace SoldeNiaTools.Extras.Communicators
{
    public class SoldeNiaTeensySerial : SoldeNiaObservableSerial
    {
        /// <summary>The appender assembles the received pieces into lines.</summary>
        public SoldeNiaTeensySerial(SerialAppender appender)
            : base(appender)
        {
        }

        /// <summary>Written before each payload.</summary>
        public string Prepend { get; set; } = string.Empty;

        /// <summary>Applied to the whole framed text (Prepend + payload + Append) before it is written.</summary>
        public Func<string, string> Output { get; set; }

        public TimeSpan SleepAfterSend { get; set; }

        /// <summary>How long a request waits for its reply.</summary>
        public TimeSpan MasterTimeout { get; set; } = TimeSpan.FromSeconds(1);

        protected override string Frame(string payload)
        {
            var framed = Prepend + payload + Append;
            return Output == null ? framed : Output(framed);
        }

        protected override Task AfterWriteAsync() => SleepAfterSend > TimeSpan.Zero ? Task.Delay(SleepAfterSend) : Task.CompletedTask;

        protected override TimeSpan ReplyTimeout(CommunicationData data) => MasterTimeout;
    }
}
