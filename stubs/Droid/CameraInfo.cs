// Stand-in for the outside library's description of a found camera.
using SoldeNiaTools.Enums;
using SoldeNiaTools.Models;

namespace SoldeNiaTools.Droid
{
    public class CameraInfo
    {
        public string Name { get; set; } = string.Empty;

        /// <summary>The name to show: the given name, else the address.</summary>
        public string PreferredName => string.IsNullOrEmpty(Name) ? TCPAddress?["IP_ADDRESS"] ?? string.Empty : Name;

        public CameraType CameraType { get; set; }

        public EthernetAddress TCPAddress { get; set; }

        public override bool Equals(object obj) => obj is CameraInfo other && Equals(TCPAddress?.Address, other.TCPAddress?.Address) && Name == other.Name;

        public override int GetHashCode() => TCPAddress?.Address?.GetHashCode() ?? 0;

        public override string ToString() => PreferredName;
    }
}
