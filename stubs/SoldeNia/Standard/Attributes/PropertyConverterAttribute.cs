// Stand-in for the outside library's [PropertyConverter]: names the IPropertyConverter class for the property's values.
using System;

namespace SoldeNia.Standard.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PropertyConverterAttribute : Attribute
    {
        public PropertyConverterAttribute(Type converterType) => ConverterType = converterType;

        public Type ConverterType { get; }
    }
}
