// Stand-in for the outside library's message receivers: who gets which kind of notification.
using System;
using System.Collections.Generic;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Messaging.Models;

namespace SoldeNiaTools.Extras.Messaging.Services
{
    public class MessageIOC
    {
        private readonly List<Tuple<MessageTypes, object, Predicate<NotifyEventArgs>>> receivers = new List<Tuple<MessageTypes, object, Predicate<NotifyEventArgs>>>();

        public static MessageIOC Instance { get; } = new MessageIOC();

        /// <summary>Registers a receiver (a dialog service) for one kind; a null filter takes all.</summary>
        public void Add(MessageTypes type, object receiver, Predicate<NotifyEventArgs> filter)
        {
            lock (receivers) receivers.Add(Tuple.Create(type, receiver, filter));
        }

        /// <summary>Hands the message to every receiver registered for its kind.</summary>
        public void Deliver(object sender, NotifyEventArgs e)
        {
            Tuple<MessageTypes, object, Predicate<NotifyEventArgs>>[] matching;
            lock (receivers) matching = receivers.FindAll(r => r.Item1 == e.MessageType && (r.Item3 == null || r.Item3(e))).ToArray();
            foreach (var r in matching) {
                if (r.Item2 is IDialogService dialog) dialog.Show(e.Message, sender?.ToString() ?? string.Empty);
            }
        }
    }
}
