// Stand-in for the outside library's UI-thread dispatcher: runs actions on the thread that created it (WindowsBase Dispatcher).
using System;
using System.Windows.Threading;
using SoldeNiaTools.Interfaces;

namespace SoldeNiaTools.Services
{
    public class WindowThreadDispatcher : IDispatcher
    {
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>Runs at once on the owning thread; from other threads it waits until that thread's dispatcher ran it.</summary>
        public void Invoke(Action action)
        {
            if (dispatcher.CheckAccess()) action();
            else dispatcher.Invoke(action);
        }
    }
}
