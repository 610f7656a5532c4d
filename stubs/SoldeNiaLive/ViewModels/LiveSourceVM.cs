// Stand-in for the outside library's live source panel: plain, constructed only.
using SoldeNiaTools.Interfaces;
using SoldeNiaTools.SoldeNiaLive.Models;

namespace SoldeNiaTools.SoldeNiaLive.ViewModels
{
    public class LiveSourceVM
    {
        public LiveSourceVM(SoldeNiaLiveSource source, int index, IDispatcher dispatcher)
        {
        }
    }
}
