// Stand-in for the outside library's network video input: keeps the started/stopped state only.
using System;
using System.Threading.Tasks;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.SoldeNiaLive.Interfaces;
using SoldeNiaTools.SoldeNiaLive.Models;

namespace SoldeNiaTools.SoldeNiaLive.ViewModels
{
    public class EthernetInputVM : ILiveSource
    {
        public EthernetInputVM(int index, SoldeNiaFileClass fileClass, IDialogService dialogService, SoldeNiaLogger logger)
        {
        }

        public bool? IsStarted { get; private set; } = false;

        public Task StartAsync(Uri source)
        {
            IsStarted = true;
            return Task.CompletedTask;
        }

        public Task StopAsync()
        {
            IsStarted = false;
            return Task.CompletedTask;
        }
    }
}
