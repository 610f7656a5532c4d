// Stand-in for the outside library's container: MvvmLight's SimpleIoc plus CreateInstance.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SoldeNiaTools.Extras.IOC
{
    public class SimpleIoc : GalaSoft.MvvmLight.Ioc.SimpleIoc
    {
        private static readonly MethodInfo IsRegisteredMethod = typeof(GalaSoft.MvvmLight.Ioc.SimpleIoc).GetMethod(nameof(IsRegistered), Type.EmptyTypes);

        public static new SimpleIoc Default { get; } = new SimpleIoc();

        /// <summary>Builds a T (not registered): each constructor parameter takes the first unused given object of a fitting
        /// type, else the container's instance, else its default value. The constructor with the most parameters that can all
        /// be filled is used.</summary>
        public T CreateInstance<T>(params object[] args)
        {
            args = args ?? new object[0];
            foreach (var constructor in typeof(T).GetConstructors().OrderByDescending(c => c.GetParameters().Length)) {
                var unused = new List<object>(args);
                var values = new List<object>();
                foreach (var parameter in constructor.GetParameters()) {
                    var given = unused.FirstOrDefault(a => parameter.ParameterType.IsInstanceOfType(a));
                    if (given != null) {
                        unused.Remove(given);
                        values.Add(given);
                    }
                    else if ((bool)IsRegisteredMethod.MakeGenericMethod(parameter.ParameterType).Invoke(this, null)) {
                        values.Add(GetInstance(parameter.ParameterType));
                    }
                    else if (parameter.HasDefaultValue) {
                        values.Add(parameter.DefaultValue);
                    }
                    else {
                        break;
                    }
                }
                if (values.Count == constructor.GetParameters().Length) return (T)constructor.Invoke(values.ToArray());
            }
            throw new InvalidOperationException("No constructor of " + typeof(T).FullName + " can be filled from the given objects and the container.");
        }
    }
}
