using System;
using System.Linq;
using CalneVio.Services.Device;
using Torrora.Media.Device;
using CalneVio.Common;
using CalneVio.Common.Resources;
using Torrora.Media.Device.Support;
using Torrora.Common.Utilities;
using Torrora.Common.Filesystem;
using CalneVio.Services.FileSystem;
using Torrora.Common.Utilities.Events;
using CalneVio.Services.DeviceManager;

namespace Torrora.Media.Device
{
    /// <summary>
    ///  Type with setting name-value pair. 
    /// </summary>
    public class SettingField
    {
        private bool _isDeviceSetting;
        private LoadLocation _loadedFrom;
        private string _name;
        private Object _value;
        /// <summary>
        /// Construct name value pair and register load location. 
        /// </summary>
        /// <param name="name">Setting name</param>
        /// <param name="value">Setting value.</param>
        /// <param name="loadedFrom">Location where setting was loaded from.</param>
        public SettingField(string name, object value, LoadLocation loadedFrom)
        {
            _name = name;
            _value = value;
            _loadedFrom = loadedFrom;
            _isDeviceSetting = false;
        }

        /// <summary>
        /// Serialize name value pair.  
        /// </summary>
        /// <returns>String representation for name-value pair.</returns>
        public override string ToString()
        {
            // The stored file writes only the value, so this throws NullReferenceException when
            // Value is null.
            return this._value.ToString();
        }
        /// <summary>
        /// Compare name value pair for equality.  
        /// </summary>
        /// <param name="obj">Object to compare with this.</param>
        /// <returns>True if equal, flase otherwise.</returns>
        public override bool Equals(object obj)
        {
            SettingField field = obj as SettingField;
            // Equality looks only at Name, so two fields with the same name and different values
            // or sources compare equal.
            return field != null && this._name == field._name;
        }

        public override int GetHashCode()
        {
            // This hash is per instance, not per name, so equal fields can hash differently; do
            // not use SettingField as a hash key.
            return base.GetHashCode();
        }

        /// <summary>
        /// Construct name value pair and register load location. 
        /// </summary>
        /// <param name="name">Setting name</param>
        /// <param name="value">Setting value.</param>
        /// <param name="loadedFrom">Location where setting was loaded from.</param>
        public SettingField(string name, object value, LoadLocation loadedFrom, bool isDeviceSetting)
        {
            _isDeviceSetting = isDeviceSetting;
            _name = name;
            _value = value;
            _loadedFrom = loadedFrom;
        }

        /// <summary>
        ///  Determine the priority of settings when there are multiple sources.
        /// Only applies to device settings
        /// </summary>
        public bool IsDeviceSetting
        {
            get { return _isDeviceSetting; }
            set { _isDeviceSetting = value; }
        }


        /// <summary>
        ///  The name of the setting.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// The value of the setting.
        /// </summary>
        public Object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// The location where this setting was loaded from.
        /// </summary>
        public LoadLocation LoadedFrom
        {
            get { return _loadedFrom; }
            set { _loadedFrom = value; }
        }

    }
}
