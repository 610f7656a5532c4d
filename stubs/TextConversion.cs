// Shared by the stand-ins that turn text into typed values and back (PropertySetter, SavableObject).
using System;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;

namespace SoldeNiaTools
{
    internal static class TextConversion
    {
        /// <summary>Text to a value of the type: strings as they are, enums by name or number, numbers and dates
        /// in invariant culture, bool also as 1/0, types with a static TryParse(string, out T) through it, others as JSON.</summary>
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
                if (type == typeof(bool) && (text == "1" || text == "0")) {
                    value = text == "1";
                    return true;
                }
                if (typeof(IConvertible).IsAssignableFrom(type)) {
                    try {
                        value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                    }
                    catch (FormatException) when (type.IsPrimitive && type != typeof(bool) && type != typeof(char)) {
                        // "12.0" for an integer property: parsed as a number first, then rounded.
                        value = Convert.ChangeType(double.Parse(text, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
                    }
                    return true;
                }
                var tryParse = type.GetMethod("TryParse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string), type.MakeByRefType() }, null);
                if (tryParse != null) {
                    var args = new object[] { text, null };
                    if (!(bool)tryParse.Invoke(null, args)) return false;
                    value = args[1];
                    return true;
                }
                value = JsonConvert.DeserializeObject(text, type);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException
                    || e is InvalidCastException || e is JsonException) {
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
                case Enum e: return e.ToString();
                case IConvertible c: return c.ToString(CultureInfo.InvariantCulture);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    var parsable = value.GetType().GetMethod("TryParse", BindingFlags.Public | BindingFlags.Static, null,
                        new[] { typeof(string), value.GetType().MakeByRefType() }, null) != null;
                    return parsable ? value.ToString() : JsonConvert.SerializeObject(value);
            }
        }
    }
}
