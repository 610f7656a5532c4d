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
}
