// Stand-in for the outside library's user command set panel: plain, constructed only.
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Settings.Interfaces;

namespace SoldeNiaTools.SubCUI.ViewModels
{
    public class CommandSetVM
    {
        public CommandSetVM(ICommunicator communicator, ISettingsService settings, IDialogService dialogService, IHelpService helpService, int index)
        {
        }
    }
}
