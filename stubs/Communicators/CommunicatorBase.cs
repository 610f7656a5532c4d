// Stand-in for the outside library's communicator base: shared part of the TCP, UDP and serial communicator stand-ins (events, connection state, received lines, request/reply pairing).
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using SoldeNiaTools.Communicators.DataTypes;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Extras.Communicators;
using SoldeNiaTools.Messaging.Models;
using SoldeNiaTools.Models;

namespace SoldeNiaTools.Communicators
{
    public abstract class CommunicatorBase : ICommunicator
    {
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim requestLock = new SemaphoreSlim(1, 1);
        private readonly object stateLock = new object();
        private TaskCompletionSource<string> pendingReply;
        private bool isConnected;

        protected CommunicatorBase(SerialAppender appender = null) => Appender = appender ?? new SerialAppender();

        public event EventHandler<bool> IsConnectedChanged;

        public event EventHandler<bool> IsSendingChanged;

        public event EventHandler<string> DataReceived;

        public event EventHandler<NotifyEventArgs> Notify;

        public CommunicatorAddress Address { get; protected set; }

        public bool IsConnected => isConnected;

        protected SerialAppender Appender { get; }

        /// <summary>Connects to the given address (after leaving the current link); true when connected.</summary>
        public async Task<bool> ConnectAsync(CommunicatorAddress address)
        {
            if (IsConnected) await DisconnectAsync();
            Address = address;
            await ConnectAsync();
            return IsConnected;
        }

        /// <summary>Connects to <see cref="Address"/>; a failure is told through Notify (Error) and leaves it disconnected.</summary>
        public async Task ConnectAsync()
        {
            if (IsConnected) return;
            try {
                await OpenAsync();
                SetConnected(true);
            }
            catch (Exception e) {
                Close();
                OnNotify("Could not connect to " + Address + ": " + e.Message, MessageTypes.Error);
            }
        }

        public Task DisconnectAsync()
        {
            Close();
            SetConnected(false);
            return Task.CompletedTask;
        }

        public Task SendAsync(string data) => SendAsync(new CommunicationData(data));

        /// <summary>Writes the framed payload; while disconnected nothing is sent (told through Notify as Debug).</summary>
        public async Task SendAsync(CommunicationData data)
        {
            if (!IsConnected) {
                OnNotify("Not connected, not sent: " + data?.Payload, MessageTypes.Debug);
                return;
            }
            await writeLock.WaitAsync();
            IsSendingChanged?.Invoke(this, true);
            try {
                await WriteAsync(Frame(data.Payload));
                await AfterWriteAsync();
            }
            catch (Exception e) {
                OnNotify("Sending failed: " + e.Message, MessageTypes.Error);
                Dropped();
            }
            finally {
                IsSendingChanged?.Invoke(this, false);
                writeLock.Release();
            }
        }

        /// <summary>Sends and returns the next received line; empty when disconnected or after the time-out. One request at a time.</summary>
        public async Task<string> SendSyncAsync(CommunicationData data)
        {
            await requestLock.WaitAsync();
            try {
                if (!IsConnected) return string.Empty;
                var reply = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                pendingReply = reply;
                await SendAsync(data);
                if (!IsConnected) return string.Empty;
                var first = await Task.WhenAny(reply.Task, Task.Delay(ReplyTimeout(data)));
                return first == reply.Task ? reply.Task.Result : string.Empty;
            }
            finally {
                pendingReply = null;
                requestLock.Release();
            }
        }

        public Task<string> RequestResponseAsync(string data) => SendSyncAsync(new CommunicationData(data));

        public override string ToString() => GetType().Name + " " + Address;

        /// <summary>Opens the link to <see cref="Address"/> and starts reading; throws on failure.</summary>
        protected abstract Task OpenAsync();

        /// <summary>Releases the link; safe to call when nothing is open.</summary>
        protected abstract void Close();

        protected abstract Task WriteAsync(string text);

        /// <summary>The text written for a payload: by default the payload as one line.</summary>
        protected virtual string Frame(string payload) => payload + "\n";

        protected virtual Task AfterWriteAsync() => Task.CompletedTask;

        protected virtual TimeSpan ReplyTimeout(CommunicationData data) => TimeSpan.FromMilliseconds(data.Timeout);

        /// <summary>Received text in any pieces: each completed line is handed on.</summary>
        protected void OnTextReceived(string text)
        {
            foreach (var line in Appender.Add(text)) OnLineReceived(line);
        }

        /// <summary>Completes a waiting request, then raises DataReceived.</summary>
        protected virtual void OnLineReceived(string line)
        {
            Interlocked.Exchange(ref pendingReply, null)?.TrySetResult(line);
            DataReceived?.Invoke(this, line);
        }

        /// <summary>The link ended from the other side or failed.</summary>
        protected void Dropped()
        {
            Close();
            SetConnected(false);
        }

        protected void OnNotify(string message, MessageTypes type) => Notify?.Invoke(this, new NotifyEventArgs(message, type));

        /// <summary>The EthernetAddress as an end point.</summary>
        protected IPEndPoint NetworkEndPoint()
            => Address is EthernetAddress ethernet ? new IPEndPoint(ethernet.Address, ethernet.Port)
                : throw new InvalidOperationException("No network address to connect to.");

        private void SetConnected(bool value)
        {
            lock (stateLock) {
                if (isConnected == value) return;
                isConnected = value;
            }
            IsConnectedChanged?.Invoke(this, value);
        }
    }
}
