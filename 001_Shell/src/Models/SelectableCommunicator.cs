/*
 * Presents several links as one ICommunicator by forwarding every connect, disconnect and send to
 * the link at the current index, which starts at 0 until Select changes it. Each link's four
 * events are re-raised with this wrapper as the sender, so listeners never see which link produced
 * them. Select is the only place the index changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SoldeNiaTools.Communicators.DataTypes;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Messaging.Models;
using SoldeNiaTools.Models;

namespace SoldeNiaRayfinControl.Models
{
    /// <summary>
    /// One communicator over several links (TCP, serial, UDP): every call goes to the selected
    /// link, and only the selected link's events are passed on.
    /// </summary>
    public sealed class SelectableCommunicator : ICommunicator
    {
        /// <summary>
        /// The array is kept as given. Select does not check its index, so an index outside this
        /// array makes the next use of Selected throw.
        /// </summary>
        private readonly ICommunicator[] _communicators;
        private int _selectedIndex;

        public SelectableCommunicator(ICommunicator[] communicators)
        {
            _communicators = communicators;
            foreach (var item in communicators)
            {
                // The sender is compared with the link selected when the event fires, not when it
                // was subscribed, so after Select the old link's events stop passing on.
                item.IsConnectedChanged += (s, e) => { if (s == Selected) IsConnectedChanged?.Invoke(this, e); };
                item.IsSendingChanged += (s, e) => { if (s == Selected) IsSendingChanged?.Invoke(this, e); };
                item.DataReceived += (s, e) => { if (s == Selected) DataReceived?.Invoke(this, e); };
                item.Notify += (s, e) => { if (s == Selected) Notify?.Invoke(this, e); };
            }
        }

        public event EventHandler<bool> IsConnectedChanged;

        public event EventHandler<bool> IsSendingChanged;

        public event EventHandler<string> DataReceived;

        public event EventHandler<NotifyEventArgs> Notify;

        public IReadOnlyList<ICommunicator> Communicators => _communicators;

        private ICommunicator Selected => _communicators[_selectedIndex];

        public CommunicatorAddress Address => Selected.Address;

        public bool IsConnected => Selected.IsConnected;

        /// <summary>
        /// Makes the link at <paramref name="index"/> the selected one. When it is another link,
        /// IsConnectedChanged tells listeners the new link's state.
        /// </summary>
        public void Select(int index)
        {
            // The index is compared before it is stored. For example, with 0 selected, Select(1)
            // raises IsConnectedChanged with link 1's state, and a second Select(1) raises
            // nothing.
            var moved = index != _selectedIndex;
            _selectedIndex = index;
            if (moved)
            {
                // IsConnected already reads the newly selected link here, because the index was
                // stored first.
                IsConnectedChanged?.Invoke(this, IsConnected);
            }
        }

        /// <summary>
        /// Only the selected link connects. The other links keep whatever state they had.
        /// </summary>
        public Task ConnectAsync() => Selected.ConnectAsync();

        public Task DisconnectAsync() => Selected.DisconnectAsync();

        public Task SendAsync(string data) => Selected.SendAsync(data);

        public Task SendAsync(CommunicationData data) => Selected.SendAsync(data);

        public Task<string> SendSyncAsync(CommunicationData data) => Selected.SendSyncAsync(data);

        public Task<string> RequestResponseAsync(string data) => Selected.RequestResponseAsync(data);
    }
}
