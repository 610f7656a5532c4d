// Stand-in for the outside library's data input/output list panel: plain, constructed only.
using SoldeNia.Core.Desktop.Services;

namespace SoldeNiaTools.SubCUI.ViewModels
{
    public class DataIOCollectionVM
    {
        public DataIOCollectionVM(DataRelayService relayService, int count)
        {
        }
    }
}
