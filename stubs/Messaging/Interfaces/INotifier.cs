// Stand-in for the outside library's notification source contract.
using System;
using SoldeNiaTools.Messaging.Models;

namespace SoldeNiaTools.Messaging.Interfaces
{
    public interface INotifier
    {
        event EventHandler<NotifyEventArgs> Notify;
    }
}
