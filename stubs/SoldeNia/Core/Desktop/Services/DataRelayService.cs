// Stand-in for the outside library's data relay: passes each line the communicator receives on as a notification.
using System;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Messaging.Interfaces;
using SoldeNiaTools.Messaging.Models;

namespace SoldeNia.Core.Desktop.Services
{
    public class DataRelayService : INotifier
    {
        public DataRelayService(ICommunicator communicator)
        {
            communicator.DataReceived += (sender, line) => Notify?.Invoke(this, new NotifyEventArgs(line, MessageTypes.Information));
        }

        public event EventHandler<NotifyEventArgs> Notify;
    }
}
