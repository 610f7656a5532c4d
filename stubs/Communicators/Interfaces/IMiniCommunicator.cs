// Stand-in for the outside library's minimal communicator contract: connection state only.
using System;

namespace SoldeNiaTools.Communicators.Interfaces
{
    public interface IMiniCommunicator<TAddress, TData, TResponse>
    {
        bool IsConnected { get; }

        event EventHandler<bool> IsConnectedChanged;
    }
}
