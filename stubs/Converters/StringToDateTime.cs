// Stand-in for the outside library's text-to-DateTime converter (invariant culture, ISO 8601 included).
using System;
using System.Globalization;
using SoldeNiaTools.Interfaces;

namespace SoldeNiaTools.Converters
{
    public sealed class StringToDateTime : IConvert
    {
        public bool TryConvert(string value, out object result)
        {
            result = null;
            if (!DateTime.TryParse(value?.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var time)) return false;
            result = time;
            return true;
        }
    }
}
