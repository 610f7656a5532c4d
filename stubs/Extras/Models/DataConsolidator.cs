// Stand-in for the outside library's data consolidator (used only as a property type).
namespace SoldeNiaTools.Extras.Models
{
    public class DataConsolidator
    {
    }
}
