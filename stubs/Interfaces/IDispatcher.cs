// Stand-in for the outside library's UI-thread dispatcher contract.
using System;

namespace SoldeNiaTools.Interfaces
{
    public interface IDispatcher
    {
        void Invoke(Action action);
    }
}
