// Stand-in for the outside library's notification router: passes the notifiers' messages to MessageIOC's receivers.
using SoldeNiaTools.Messaging.Interfaces;

namespace SoldeNiaTools.Extras.Messaging.Services
{
    public class MessageRouter
    {
        public static MessageRouter Instance { get; } = new MessageRouter();

        public void Add(params INotifier[] notifiers)
        {
            foreach (var notifier in notifiers) notifier.Notify += MessageIOC.Instance.Deliver;
        }
    }
}
