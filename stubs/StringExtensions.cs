// Stand-in for the outside library's string Format extension (current culture, as string.Format).
namespace SoldeNiaTools
{
    public static class StringExtensions
    {
        public static string Format(this string format, params object[] args) => string.Format(format, args);
    }
}
