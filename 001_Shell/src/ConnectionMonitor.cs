using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Messaging.Interfaces;
using SoldeNiaTools.Messaging.Models;

public sealed partial class ConnectionMonitor
{
    /// <summary>
    /// Only the primary communicator's connection changes are observed; the secondary is only
    /// stored.
    /// </summary>
    private ICommunicator _secondaryCommunicator;
    private ICommunicator _primaryCommunicator;

    public ConnectionMonitor(ICommunicator primaryCommunicator, ICommunicator secondaryCommunicator, INotifier notifier)
    {
        _primaryCommunicator = primaryCommunicator;
        _secondaryCommunicator = secondaryCommunicator;
        primaryCommunicator.IsConnectedChanged += OnConnectionChanged;
        notifier.Notify += OnNotify;
    }

    /// <summary>
    /// The primary link's state is reported over the secondary link, as a "Name=value" line.
    /// </summary>
    private void OnConnectionChanged(object sender, bool isConnected)
    {
        if (_secondaryCommunicator.IsConnected)
        {
            _secondaryCommunicator.SendAsync($"IsConnected={isConnected}");
        }
    }

    /// <summary>
    /// Relayed messages go out over the secondary link while it is open; otherwise they are
    /// dropped.
    /// </summary>
    private void OnNotify(object sender, NotifyEventArgs e)
    {
        if (_secondaryCommunicator.IsConnected)
        {
            _secondaryCommunicator.SendAsync(e.Message);
        }
    }
}
