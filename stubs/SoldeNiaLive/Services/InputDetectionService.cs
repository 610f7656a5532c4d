// Stand-in for the outside library's video-input detector: plain.
using SoldeNiaTools.SoldeNiaLive.Interfaces;

namespace SoldeNiaTools.SoldeNiaLive.Services
{
    public class InputDetectionService : IInputDetector
    {
    }
}
