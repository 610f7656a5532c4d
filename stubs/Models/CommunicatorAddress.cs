// Stand-in for the outside library's link address: named string values (e.g. "IP_ADDRESS").
using System.Collections.Generic;

namespace SoldeNiaTools.Models
{
    public class CommunicatorAddress : Dictionary<string, string>
    {
        public CommunicatorAddress(string name)
        {
            this["NAME"] = name ?? string.Empty;
        }

        public override string ToString() => this["NAME"];
    }
}
