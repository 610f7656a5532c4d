// Stand-in for the outside library's shutter converter: an exposure in nanoseconds to a Fraction 1/x.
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
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var ns) || ns <= 0) return false;
            // 10 000 000 ns is 1/100 s.
            result = new Fraction(1, (long)Math.Round(NanosecondsPerSecond / ns));
            return true;
        }
    }
}
