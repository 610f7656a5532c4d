// Stand-in for the outside library's platform constants: video modes (key = "WxH") and quality names.
using System.Collections.Generic;

namespace SoldeNia.Core.Platform
{
    public static class SCConsts
    {
        public static readonly KeyValuePair<string, string> VideoMode640480 = new KeyValuePair<string, string>("640x480", "480p");
        public static readonly KeyValuePair<string, string> VideoMode720480 = new KeyValuePair<string, string>("720x480", "480p wide");
        public static readonly KeyValuePair<string, string> VideoMode1200720 = new KeyValuePair<string, string>("1280x720", "720p");
        public static readonly KeyValuePair<string, string> VideoMode1920_1080 = new KeyValuePair<string, string>("1920x1080", "1080p");
        public static readonly KeyValuePair<string, string> VideoMode3820_2180 = new KeyValuePair<string, string>("3840x2160", "4K");

        public const string High = "High";
        public const string Medium = "Medium";
        public const string Low = "Low";
    }
}
