// Stand-in for the outside library's video input selection panel: plain, constructed only.
using SoldeNiaTools.Settings.Interfaces;
using SoldeNiaTools.SoldeNiaLive.Interfaces;

namespace SoldeNiaTools.ViewModels
{
    public class InputViewModel
    {
        public InputViewModel(ISettingsService settings, string id, IPreviewInput[] inputs)
        {
        }
    }
}
