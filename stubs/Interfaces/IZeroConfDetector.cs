// Stand-in for the outside library's contract of a camera detector on the network.
using System.Collections.Generic;
using SoldeNiaTools.Droid;

namespace SoldeNiaTools.Interfaces
{
    public interface IZeroConfDetector
    {
        IEnumerable<CameraInfo> Cameras { get; }
    }
}
