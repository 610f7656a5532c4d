// Stand-in for the outside library's main window model (size, title, exit hook): plain, constructed only.
using System;
using System.Windows;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Settings.Interfaces;

namespace SoldeNiaTools.ViewModels
{
    public class WindowViewModel
    {
        public WindowViewModel(ISettingsService settings, IDialogService dialogService, IHelpService helpService, Action<ExitEventHandler> onExit,
            ICommunicator communicator, int width, int height, string title)
        {
        }
    }
}
