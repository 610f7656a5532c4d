// Stand-in for the outside library's video preview panel: plain, constructed only.
using MPLATFORMLib;
using SoldeNiaTools.Interfaces;
using SoldeNiaTools.SoldeNiaLive.Interfaces;

namespace SoldeNiaTools.SoldeNiaLive.ViewModels
{
    public class PreviewVM
    {
        public PreviewVM(MPreviewClass preview, IPreviewInput[] inputs, IDispatcher dispatcher, int index)
        {
        }
    }
}
