// Stand-in for the outside library's live video source (a host program's object): plain.
namespace SoldeNiaTools.SoldeNiaLive.Models
{
    public class SoldeNiaLiveSource
    {
    }
}
