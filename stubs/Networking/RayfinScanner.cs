// Stand-in for the outside library's network scanner: lists the cameras of the camera stand-in folder, scanning nothing.
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using SoldeNiaTools.Extras.Helpers;

namespace SoldeNiaTools.Networking
{
    public static class RayfinScanner
    {
        public static Task<List<IPAddress>> GetRayfins() => Task.Run(CameraFolder.All);
    }
}
