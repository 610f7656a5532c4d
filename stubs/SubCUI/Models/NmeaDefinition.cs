// Stand-in for the outside library's NMEA sentence definition (used only as a list element).
namespace SoldeNiaTools.SubCUI.Models
{
    public class NmeaDefinition
    {
    }
}
