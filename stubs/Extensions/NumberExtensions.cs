// Stand-in for the outside library's numeric extensions: Nearest and Clamp.
using System;
using System.Collections.Generic;

namespace SoldeNiaTools.Extensions
{
    public static class NumberExtensions
    {
        /// <summary>The item closest to the value (the first of equally close ones); the value itself when there are none.</summary>
        public static long Nearest(this IEnumerable<long> items, long value)
        {
            var found = false;
            var best = value;
            foreach (var item in items) {
                if (!found || Math.Abs(item - value) < Math.Abs(best - value)) best = item;
                found = true;
            }
            return best;
        }

        /// <summary>The value held within min..max.</summary>
        public static T Clamp<T>(this T value, T min, T max)
            where T : IComparable<T>
            => value.CompareTo(min) < 0 ? min : value.CompareTo(max) > 0 ? max : value;
    }
}
