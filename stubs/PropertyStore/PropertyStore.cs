// Stand-in for the maker's property-store library (namespace imported by the setup engine's DbMigrationProperty).
// A store is a folder holding PropertyStore.xml: <Properties><Property Name="..." Value="..."/></Properties>.
// Instances are kept by name for the process, as DbMigrationProperty expects; only the members it calls exist.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Haufe.Components.PropertyStore
{
    public static class PropertyStoreFactory
    {
        private static readonly Dictionary<string, PropertyStore> Instances = new Dictionary<string, PropertyStore>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Opens the store kept in <paramref name="folder"/> under the given instance name.</summary>
        public static PropertyStore CreateInstance(string instanceName, string folder)
        {
            lock (Instances)
            {
                if (Instances.ContainsKey(instanceName))
                    throw new InvalidOperationException("Property store instance '" + instanceName + "' is already open.");
                var store = new PropertyStore(folder);
                Instances[instanceName] = store;
                return store;
            }
        }

        public static PropertyStore GetInstance(string instanceName)
        {
            lock (Instances)
            {
                PropertyStore store;
                return Instances.TryGetValue(instanceName, out store) ? store : null;
            }
        }

        public static void CloseInstance(string instanceName)
        {
            lock (Instances)
            {
                Instances.Remove(instanceName);
            }
        }
    }

    public class PropertyStore
    {
        public const string FileName = "PropertyStore.xml";

        private readonly Dictionary<string, Property> _properties = new Dictionary<string, Property>(StringComparer.OrdinalIgnoreCase);

        internal PropertyStore(string folder)
        {
            if (!Directory.Exists(folder))
                throw new DirectoryNotFoundException("Property store folder not found: " + folder);
            var file = Path.Combine(folder, FileName);
            if (!File.Exists(file))
                return;
            foreach (var element in XDocument.Load(file).Root.Elements("Property"))
            {
                var name = (string)element.Attribute("Name");
                if (!string.IsNullOrEmpty(name))
                    _properties[name] = new Property((string)element.Attribute("Value"));
            }
        }

        /// <summary>Returns the named property, or null when the store does not hold it.</summary>
        public Property GetProperty(string name)
        {
            Property property;
            return _properties.TryGetValue(name, out property) ? property : null;
        }
    }

    public class Property
    {
        private readonly PropertyValue _value;

        internal Property(string value)
        {
            _value = new PropertyValue(value);
        }

        public PropertyValue GetValue()
        {
            return _value;
        }
    }

    public class PropertyValue
    {
        internal PropertyValue(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
