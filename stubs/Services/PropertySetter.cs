// Stand-in for the outside library's property setter: received "Name=Value" lines set same-named properties of the registered objects.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using SoldeNia.Standard.Attributes;
using SoldeNiaTools.Attributes;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Interfaces;

namespace SoldeNiaTools.Services
{
    public class PropertySetter
    {
        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> Settable = new ConcurrentDictionary<Type, PropertyInfo[]>();
        private readonly IDispatcher dispatcher;

        public PropertySetter(ICommunicator communicator, IDispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
            communicator.DataReceived += (sender, line) => Route(line);
        }

        /// <summary>The objects whose public properties (private setters included) received values go to.</summary>
        public ICollection<object> ReactiveObjects { get; } = new List<object>();

        /// <summary>Per object, a suffix its property names carry in the received text (e.g. "Baud1" for Baud).</summary>
        public IDictionary<object, string> AppendPropertyName { get; } = new Dictionary<object, string>();

        /// <summary>The name must not follow a letter, digit or '_' (whole-word match).</summary>
        public bool UseBoundary { get; set; }

        /// <summary>The name must start the line.</summary>
        public bool MatchBeginning { get; set; }

        /// <summary>The setter of the property, private ones included (also when declared on a base class).</summary>
        internal static MethodInfo SetterOf(PropertyInfo property)
            => property.GetSetMethod(true) ?? property.DeclaringType
                .GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)?.GetSetMethod(true);

        /// <summary>The text before the first '=' names the property, the rest of the line (trimmed) is its value: through the
        /// IConvert that the property's [Converter] or [PropertyConverter] names, else read as the property's type.
        /// Values that don't convert are skipped; all sets of one line run in one dispatcher call.</summary>
        private void Route(string line)
        {
            var at = line?.IndexOf('=') ?? -1;
            if (at <= 0) return;
            var name = line.Substring(0, at).TrimEnd();
            var text = line.Substring(at + 1).Trim();
            var sets = new List<Action>();
            foreach (var target in new List<object>(ReactiveObjects)) {
                if (target == null) continue;
                AppendPropertyName.TryGetValue(target, out var suffix);
                foreach (var property in Settable.GetOrAdd(target.GetType(), PropertiesOf)) {
                    if (!Matches(name, property.Name + suffix) || !TryConvert(property, text, out var value)) continue;
                    var setter = SetterOf(property);
                    sets.Add(() => setter.Invoke(target, new[] { value }));
                }
            }
            if (sets.Count == 0) return;
            Action setAll = () => sets.ForEach(Set);
            if (dispatcher == null) setAll();
            else dispatcher.Invoke(setAll);
        }

        private static void Set(Action set)
        {
            try {
                set();
            }
            catch (TargetInvocationException e) {
                // One failing setter does not keep the line from the other objects.
                Trace.WriteLine(e.InnerException);
            }
        }

        private static PropertyInfo[] PropertiesOf(Type type)
            => type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && SetterOf(p) != null).ToArray();

        private bool Matches(string received, string name)
        {
            if (MatchBeginning) return received == name;
            if (!received.EndsWith(name, StringComparison.Ordinal)) return false;
            var before = received.Length - name.Length - 1;
            return !UseBoundary || before < 0 || !(char.IsLetterOrDigit(received[before]) || received[before] == '_');
        }

        private static bool TryConvert(PropertyInfo property, string text, out object value)
        {
            value = null;
            var converterType = property.GetCustomAttribute<ConverterAttribute>(true)?.ConverterType
                ?? property.GetCustomAttribute<PropertyConverterAttribute>(true)?.ConverterType;
            if (converterType == null) return TextConversion.TryConvert(text, property.PropertyType, out value);

            return Activator.CreateInstance(converterType, true) is IConvert converter && converter.TryConvert(text, out value);
        }
    }
}
