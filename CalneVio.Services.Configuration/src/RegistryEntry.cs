using System.ComponentModel;
using Microsoft.Win32;

namespace CalneVio.Services.Configuration
{
    /// <summary>
    /// Story a registry entry along with all the data necessary
    /// to manipulate it.
    /// </summary>
    public class RegistryEntry
    {
        /// <summary>
        /// The name of the registry entry.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// The value of the registry entry.
        /// </summary>
        public object Value
        {
            get;
            private set;
        }

        /// <summary>
        /// The registry path, relative to the registry base key,
        /// of the key containing the registry entry.
        /// </summary>
        public string Path
        {
            get;
            private set;
        }

        /// <summary>
        /// The key which identifies where the value is stored.
        /// </summary>
        public string Key
        {
            get;
            private set;
        }

        /// <summary>
        /// The base key to which the registry entry is relative.
        /// </summary>
        public RegistryKey RegBaseKey
        {
            get;
            private set;
        }

        /// <summary>
        /// The default value that will be returned if there is no registry key/value.
        /// </summary>
        public object DefaultValue
        {
            get;
            private set;
        }

        /// <summary>
        /// The registry service.
        /// </summary>
        public RegistryService RegService;

        /// <summary>
        /// Creates an registry entry object with all the data necessary
        /// to manipulate it.
        /// </summary>
        /// <param name="path">
        /// The registry path, relative to the registry base key,
        /// of the key containing the registry entry.
        /// </param>
        /// <param name="key">The key which identifies the value to store.</param>
        /// <param name="defaultValue">The default value that will be returned if there is no registry key/value.</param>
        /// <param name="name">The name of the registry entry.</param>
        /// <param name="regBaseKey">The base key to which the registry entry is relative.</param>
        public RegistryEntry(string path, string key, object defaultValue, string name, RegistryKey regBaseKey)
        {
            this.Name = name;
            this.Path = path;
            this.Key = key;
            this.DefaultValue = defaultValue;

            this.RegService = new RegistryService();
            this.RegBaseKey = regBaseKey;
            // The registry is read once, at construction; later registry changes are not seen
            // through Value.
            this.Value = this.RegService.ReadEntryFromRegistry(this.Path, this.Key, this.RegBaseKey);

            // A missing subkey, a missing value and a read exception all end here, so the default
            // cannot tell them apart.
            if (this.Value == null)
            {
                this.Value = this.DefaultValue;
            }
        }

        /// <summary>
        /// Gets the registry value.
        /// </summary>
        /// <typeparam name="T">The data type.</typeparam>
        /// <returns>The registry value with the specified type.</returns>
        public T GetValue<T>()
        {
            // A null value returns default(T) even if a non-null default was given, because the
            // default was already applied in the constructor.
            if (this.Value == null)
            {
                return default(T);
            }

            var converter = TypeDescriptor.GetConverter(typeof(T));
            // An exact type match is returned as is, without going through the converter.
            if (typeof(T) == this.Value.GetType())
            {
                return (T)this.Value;
            }

            if (converter.CanConvertFrom(this.Value.GetType()))
            {
                // ConvertFrom uses the current culture here, unlike ConfigurationSetting, which
                // converts with the invariant culture.
                return (T)converter.ConvertFrom(this.Value);
            }

            return default(T);
        }

        /// <summary>
        /// Sets the registry value.
        /// </summary>
        /// <typeparam name="T">The data type.</typeparam>
        /// <param name="value">The new value.</param>
        public void SetValue<T>(T value)
        {
            // Only the in-memory value changes; nothing reaches the registry until Save is called.
            this.Value = value;
        }

        /// <summary>
        /// Saves the registry value.
        /// </summary>
        public void Save()
        {
            this.RegService.SaveEntryToRegistry(this.Path, this.Key, this.Value, this.RegBaseKey);
        }

        /// <summary>
        /// Deletes the registry value.
        /// </summary>
        public void Delete()
        {
            this.RegService.DeleteEntryFromRegistry(this.Path, this.Key, this.RegBaseKey);
        }
    }
}
