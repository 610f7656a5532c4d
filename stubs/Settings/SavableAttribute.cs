// Stand-in for the outside library's [Savable]: marks a property that SavableObject keeps in the settings service.
using System;

namespace SoldeNiaTools.Settings
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SavableAttribute : Attribute
    {
    }
}
