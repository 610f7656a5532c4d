// Stand-in for the outside library's file/renderer source (a host program's object): plain, no state called.
using SoldeNiaTools.SoldeNiaLive.Interfaces;

namespace SoldeNiaTools.SoldeNiaLive.Models
{
    public class SoldeNiaFileClass : IFileClass
    {
    }
}
