// Stand-in for the outside library's tag list panel: plain, constructed only.
using System.Collections.Generic;
using SoldeNiaTools.Interfaces;

namespace SoldeNia.Core.Desktop.ViewModels
{
    public class TagsVM
    {
        public TagsVM(ILoader<Dictionary<string, string>, string> tagLoader)
        {
        }
    }
}
