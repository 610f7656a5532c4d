// Stand-in for the outside library's digital pan-tilt-zoom panel: plain, constructed only.
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Settings.Interfaces;

namespace SoldeNiaTools.SubCUI.ViewModels
{
    public class DigitalPtzVM
    {
        public DigitalPtzVM(ICommunicator communicator, ISettingsService settings, IDialogService dialogService, IHelpService helpService)
        {
        }
    }
}
