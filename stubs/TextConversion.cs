// Stand-in for the outside library's text conversion: shared part of the PropertySetter and SavableObject stand-ins, text to typed values and back.
using System;
using System.Globalization;
using System.Reflection;

namespace SoldeNiaTools
{
    internal static class TextConversion
    {
        /// <summary>Text to a value of the type: strings as they are, enums by name or number, numbers, bools and dates
        /// in invariant culture, types with a static TryParse(string, out T) through it; other types don't convert.</summary>
        public static bool TryConvert(string text, Type type, out object value)
        {
            value = null;
            if (type == typeof(string) || type == typeof(object)) {
                value = text;
                return true;
            }
            if (text == null) return !type.IsValueType;

            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null) {
                if (text.Trim().Length == 0 || text.Trim() == "null") return true;
                type = underlying;
            }
            text = text.Trim();
            try {
                if (type.IsEnum) {
                    value = Enum.Parse(type, text, true);
                    return true;
                }
                if (typeof(IConvertible).IsAssignableFrom(type)) {
                    value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                    return true;
                }
                var tryParse = type.GetMethod("TryParse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string), type.MakeByRefType() }, null);
                if (tryParse == null) return false;
                var args = new object[] { text, null };
                if (!(bool)tryParse.Invoke(null, args)) return false;
                value = args[1];
                return true;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException
                    || e is InvalidCastException) {
                value = null;
                return false;
            }
        }

        /// <summary>A value as text that <see cref="TryConvert"/> reads back.</summary>
        public static string ToText(object value)
        {
            switch (value) {
                case null: return string.Empty;
                case string s: return s;
                case IConvertible c: return c.ToString(CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }
    }
}
