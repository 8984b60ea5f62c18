using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// Copies public property values from one object onto another (callers: the media libraries
    /// and view models, which rebuild an item and then carry the old item's state over).
    /// </summary>
    public static class ObjectUpdater
    {
        /// <summary>
        /// Copies every public readable property of source that destination has as a public
        /// writable property of a compatible type.
        /// </summary>
        public static void UpdatePublicProperties(object destination, object source)
        {
            Copy(destination.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance), destination, source);
        }

        /// <summary>As below, for two items of the type the properties come from (the media sources, Torrora.Media.Source).</summary>
        public static void UpdatePublicProperties<T>(Type type, T destination, T source)
        {
            UpdatePublicProperties(type, (object)destination, (object)source);
        }

        /// <summary>
        /// Copies the public properties that type declares (for an interface, also those of the
        /// interfaces it extends) from source to destination.
        /// </summary>
        public static void UpdatePublicProperties(Type type, object destination, object source)
        {
            IEnumerable<PropertyInfo> properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            if (type.IsInterface)
            {
                properties = properties.Concat(type.GetInterfaces().SelectMany(i => i.GetProperties()));
            }
            Copy(properties, destination, source);
        }

        private static void Copy(IEnumerable<PropertyInfo> properties, object destination, object source)
        {
            foreach (var property in properties)
            {
                if (!property.CanWrite || property.GetSetMethod() == null || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                var sourceProperty = property.DeclaringType.IsInstanceOfType(source)
                    ? property
                    : source.GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);
                if (sourceProperty == null || !sourceProperty.CanRead || sourceProperty.GetGetMethod() == null ||
                    sourceProperty.GetIndexParameters().Length > 0 || !property.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                {
                    continue;
                }
                property.SetValue(destination, sourceProperty.GetValue(source, null), null);
            }
        }
    }
}
