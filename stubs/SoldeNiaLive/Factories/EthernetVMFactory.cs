// Stand-in for the outside library's factory of the network video input: registers its file source in the container.
using System.Globalization;
using SoldeNiaTools.Extras.IOC;
using SoldeNiaTools.SoldeNiaLive.Interfaces;
using SoldeNiaTools.SoldeNiaLive.Models;

namespace SoldeNiaTools.SoldeNiaLive.Factories
{
    public static class EthernetVMFactory
    {
        /// <summary>One file source per index, resolvable by class or interface; the first one is also the unkeyed default.</summary>
        public static void Create(int index, SimpleIoc ioc)
        {
            var fileClass = new SoldeNiaFileClass();
            if (!ioc.IsRegistered<SoldeNiaFileClass>()) {
                ioc.Register(() => fileClass);
                ioc.Register<IFileClass>(() => fileClass);
            }

            var key = index.ToString(CultureInfo.InvariantCulture);
            ioc.Register(() => fileClass, key);
            ioc.Register<IFileClass>(() => fileClass, key);
        }
    }
}
