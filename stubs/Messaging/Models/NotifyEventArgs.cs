// Stand-in for the outside library's notification message and its kinds.
using System;

namespace SoldeNiaTools.Messaging.Models
{
    public enum MessageTypes
    {
        Information,
        Debug,
        Warning,
        Error,
        DialogService,
    }

    public class NotifyEventArgs : EventArgs
    {
        public NotifyEventArgs(string message, MessageTypes messageType)
        {
            Message = message;
            MessageType = messageType;
        }

        public string Message { get; }

        public MessageTypes MessageType { get; }

        public override string ToString() => Message;
    }
}
