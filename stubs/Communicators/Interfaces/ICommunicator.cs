// Stand-in for the outside library's communicator contract (TCP, UDP, serial links).
using System;
using System.Threading.Tasks;
using SoldeNiaTools.Communicators.DataTypes;
using SoldeNiaTools.Messaging.Interfaces;
using SoldeNiaTools.Models;

namespace SoldeNiaTools.Communicators.Interfaces
{
    public interface ICommunicator : IMiniCommunicator<CommunicatorAddress, CommunicationData, string>, INotifier
    {
        CommunicatorAddress Address { get; }

        event EventHandler<bool> IsSendingChanged;

        /// <summary>Raised once per received line.</summary>
        event EventHandler<string> DataReceived;

        Task ConnectAsync();

        Task DisconnectAsync();

        Task SendAsync(string data);

        Task SendAsync(CommunicationData data);

        /// <summary>Sends and awaits the next received line (empty on time-out).</summary>
        Task<string> SendSyncAsync(CommunicationData data);

        Task<string> RequestResponseAsync(string data);
    }
}
