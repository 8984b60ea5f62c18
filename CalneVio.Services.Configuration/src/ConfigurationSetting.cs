using System.ComponentModel;
using System.Globalization;
using Torrora.Common.Utilities;
using TypeConverter = System.ComponentModel.TypeConverter;

namespace CalneVio.Services.Configuration
{
    /// <summary>
    /// This class represents a configuration setting.
    /// </summary>
	public sealed class ConfigurationSetting
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationSetting"/> class. 
        /// </summary>
        /// <param name="manager"><see cref="ConfigurationManager"/> object.</param>
        /// <param name="name">Configuration setting name.</param>
        /// <param name="value">Configuration setting value.</param>
		public ConfigurationSetting(ConfigurationManager manager, string name, string value)
		{
		    _configurationManager = manager;
            
            Validate.ParamNotNullOrEmpty(name, "name");
            this.Name = name;

            // Both values start equal, so a new setting has no pending change.
            this.OriginalValue = value;
		    this.NewValue = value;
		}

        /// <summary>
        /// Gets the setting name.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Gets the original value.
        /// </summary>
        public string OriginalValue
        {
            get
            {
                // Reads and writes both take the manager lock, so Commit and Revert see a
                // consistent pair of values.
                lock (_configurationManager.ConfigLock)
                {
                    return _originalValue;
                }
            }
            private set
            {
                lock (_configurationManager.ConfigLock)
                {
                    _originalValue = value;
                }
            }
        }

        /// <summary>
        /// Gets the new value.
        /// </summary>
        public string NewValue
        {
            get
            {
                lock (_configurationManager.ConfigLock)
                {
                    return _newValue;
                }
            }
            private set
            {
                lock (_configurationManager.ConfigLock)
                {
                    _newValue = value;
                }
            }
        }
        
        #region Public methods
        
        /// <summary>
        /// Gets the configuration setting.
        /// </summary>
        /// <typeparam name="T">The type to convert the configuration into. This could be <seealso cref="int"/>, <seealso cref="string" />, <seealso cref="bool" />, etc. </typeparam>
        /// <returns>The configuration setting with the specified type.</returns>
        public T GetValue<T>()
        {
            // Only NewValue is read, so uncommitted changes are visible here.
            if (this.NewValue == null)
            {
                return default(T);
            }
        
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            if (converter.CanConvertFrom(this.NewValue.GetType()))
            {
                // The invariant culture keeps the stored text the same across machine locales; for
                // example 1.5 is always stored and read as "1.5".
                return (T)converter.ConvertFrom(null, CultureInfo.InvariantCulture, this.NewValue);
            }

            return default(T);
        }

        /// <summary>
        /// Gets the configuration setting.
        /// </summary>
        /// <typeparam name="T">The type to convert the configuration into. This could be <seealso cref="int"/>, <seealso cref="string" />, <seealso cref="bool" />, etc. </typeparam>
        /// <param name="defaultValue">The default value to use if fail in conversion from string to T.</param>
        /// <returns>The configuration setting with the specified type.</returns>
        public T GetValue<T>(T defaultValue)
        {
            // A failed conversion writes the default into both values, so a later save persists
            // the fallback.
            try
            {
                return this.GetValue<T>();
            }
            catch (System.Exception ex)
            {
                LogService.Logger.Error("Unable to get the value, fallback to the default value.", ex);
                // Fail, fallback to settting the default value.
                this.SetValue(defaultValue);
                this.Commit();
                return defaultValue;
            }
        }

        
        /// <summary>
        /// Sets the configuration setting.
        /// </summary>
        /// <typeparam name="T">The configuration type. This could be <seealso cref="int"/>, <seealso cref="string" />, <seealso cref="bool" />, etc. </typeparam>
        /// <param name="value">The configuration object. Internally it will be stored into a string.</param>
        public void SetValue<T>(T value)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            string stringValue = null;
            // When T has no converter to string, the value is stored as an empty string.
            if (converter.CanConvertTo(typeof(string)))
            {
                stringValue = converter.ConvertTo(null, CultureInfo.InvariantCulture, value, typeof(string)) as string;
            }

            // A null conversion result is stored as empty, so after SetValue NewValue is never
            // null.
            this.NewValue = stringValue ?? string.Empty;
        }

        /// <summary>
        /// Commits the configuration.
        /// </summary>
        public void Commit()
        {
            this.OriginalValue = this.NewValue;
        }

        /// <summary>
        /// Reverts the configuration.
        /// </summary>
        public void Revert()
        {
            this.NewValue = this.OriginalValue;
        }

        #endregion
        
        #region Internal data
        
        /// <summary>
        /// Configuration manager, used to lock configuration settings for sync.
        /// </summary>
        private readonly ConfigurationManager _configurationManager;

        /// <summary>
        /// The original value.
        /// </summary>
        /// <remarks>
        /// Does not modify this variable directly, use OriginalValue property to access it.
        /// </remarks>
        private string _originalValue;

        /// <summary>
        /// The new value.
        /// </summary>
        /// <remarks>
        /// Does not modify this variable directly, use NewValue property to access it.
        /// </remarks>
        private string _newValue;

        #endregion
    }
}
