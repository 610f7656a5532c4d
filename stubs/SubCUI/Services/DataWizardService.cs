// Stand-in for the outside library's data set-up wizard: plain, constructed only.
using SoldeNiaTools.SubCUI.ViewModels;

namespace SoldeNiaTools.SubCUI.Services
{
    public class DataWizardService
    {
        public DataWizardService(DataIOCollectionVM collection, DataSelectionVM selection, string name)
        {
        }
    }
}
