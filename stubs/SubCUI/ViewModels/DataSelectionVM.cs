// Stand-in for the outside library's data selection panel: plain, constructed only.
namespace SoldeNiaTools.SubCUI.ViewModels
{
    public class DataSelectionVM
    {
    }
}
