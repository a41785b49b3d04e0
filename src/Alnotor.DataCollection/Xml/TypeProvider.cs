/*
 * Finds a type by simple name, searching every type of each added assembly in the order added; the
 * first match wins, so namespaces are ignored, and no match throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Alnotor.DataCollection.Xml
{
    public class TypeProvider
    {
        private List<Assembly> _assemblies = new List<Assembly>();

        public void AddAssembly(Assembly assembly)
        {
            _assemblies.Add(assembly);
        }

        internal Type GetType(string name)
        {
            foreach (Assembly assembly in _assemblies)
                foreach (Type type in assembly.GetTypes())
                    if (type.Name == name)
                        return type;
            throw new InvalidOperationException(string.Format("Не найден тип {0}.", name));
        }
    }
}
