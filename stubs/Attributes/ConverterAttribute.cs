// Stand-in for the outside library's [Converter]: names the IConvert class that turns received text into the property's value.
using System;

namespace SoldeNiaTools.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ConverterAttribute : Attribute
    {
        public ConverterAttribute(Type converterType) => ConverterType = converterType;

        public Type ConverterType { get; }
    }
}
