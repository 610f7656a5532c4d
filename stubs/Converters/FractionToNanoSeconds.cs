// Stand-in for the outside library's shutter converter: an exposure in nanoseconds (or "n/d") to a Fraction 1/x.
using System;
using System.Globalization;
using SoldeNia.Core.Models;
using SoldeNiaTools.Interfaces;

namespace SoldeNiaTools.Converters
{
    public sealed class FractionToNanoSeconds : IConvert
    {
        private const double NanosecondsPerSecond = 1e9;

        public bool TryConvert(string value, out object result)
        {
            result = null;
            var parts = (value ?? string.Empty).Split('/');
            if (parts.Length == 2) {
                if (!long.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)
                        || !long.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var d) || d == 0) return false;
                result = new Fraction(n, d);
                return true;
            }
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var ns) || ns <= 0) return false;
            // 10 000 000 ns is 1/100 s.
            result = new Fraction(1, (long)Math.Round(NanosecondsPerSecond / ns));
            return true;
        }
    }
}
