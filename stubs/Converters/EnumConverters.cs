// Stand-in for the outside library's text-to-enum converters (video format, lens type, clock mode).
using System;
using SoldeNiaTools.Enums;
using SoldeNiaTools.Interfaces;

namespace SoldeNiaTools.Converters
{
    /// <summary>Reads an enum member by name (any case), by number, or by name with a leading "_" (e.g. "360p60").</summary>
    public abstract class StringToEnum<TEnum> : IConvert
        where TEnum : struct
    {
        public bool TryConvert(string value, out object result)
        {
            result = null;
            if (value == null) return false;
            value = value.Trim();
            if (!Enum.TryParse(value, true, out TEnum parsed) && !Enum.TryParse("_" + value, true, out parsed)) return false;
            result = parsed;
            return true;
        }
    }

    public sealed class StringToVideoFormat : StringToEnum<VideoFormat>
    {
    }

    public sealed class StringToLensType : StringToEnum<LensType>
    {
    }

    public sealed class StringToRayfinClockMode : StringToEnum<RayfinClockMode>
    {
    }
}
