// Stand-in for the outside library's zeroconf browser: the cameras of the camera stand-in folder are its resolved services.
using System.Collections.Generic;
using System.Linq;
using SoldeNiaTools.Droid;
using SoldeNiaTools.Interfaces;
using SoldeNiaTools.Models;
using SoldeNiaTools.Extras.Helpers;

namespace SoldeNiaTools.Zeroconf
{
    public class OnoBrowser : IZeroConfDetector
    {
        public IEnumerable<CameraInfo> Cameras => GetResolvedServices();

        public IEnumerable<CameraInfo> GetResolvedServices() =>
            CameraFolder.All().Select(ip => new CameraInfo { TCPAddress = new EthernetAddress(ip, 8888, string.Empty) }).ToList();
    }
}
