// Stand-in for the outside library's text-to-TimeSpan converter: a number is seconds, else "[d.]hh:mm:ss[.fff]".
using System;
using System.Globalization;
using SoldeNiaTools.Interfaces;

namespace SoldeNiaTools.Converters
{
    public sealed class StringToTimeSpan : IConvert
    {
        public bool TryConvert(string value, out object result)
        {
            result = null;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds)) {
                result = TimeSpan.FromSeconds(seconds);
                return true;
            }
            if (!TimeSpan.TryParse(value?.Trim(), CultureInfo.InvariantCulture, out var span)) return false;
            result = span;
            return true;
        }
    }
}
