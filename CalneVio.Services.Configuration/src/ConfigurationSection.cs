using System.Collections.Generic;
using Torrora.Common.Utilities;

namespace CalneVio.Services.Configuration
{
    /// <summary>
    /// Configuration section contains both configuration subsections and configuration settings.
    /// </summary>
    public sealed class ConfigurationSection
    {
        /// <summary>
        /// The configuration settings of this section, by name.
        /// </summary>
        internal Dictionary<string, ConfigurationSetting> Settings;

        /// <summary>
        /// The configuration subsections of this section, by name.
        /// </summary>
        internal Dictionary<string, ConfigurationSection> Sections;

        /// <summary>
        /// Configuration manager, used to lock configuration sections for sync.
        /// </summary>
        private readonly ConfigurationManager _configurationManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationSection"/> class. 
        /// </summary>
        /// <param name="manager">The <see cref="ConfigurationManager"/> object.</param>
        /// <param name="name">The section name.</param>
        public ConfigurationSection(ConfigurationManager manager, string name)
        {
            // Every section shares the manager's single lock, so all sections and settings under
            // one manager are serialised together.
            _configurationManager = manager;

            Validate.ParamNotNull(name, "name");
            this.Name = name;

            this.Settings = new Dictionary<string, ConfigurationSetting>();
            this.Sections = new Dictionary<string, ConfigurationSection>();
        }

        /// <summary>
        /// Gets the section name.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        #region Public Methods

        /// <summary>
        /// Gets the configuration setting with the setting name.
        /// </summary>
        /// <param name="settingName">Setting name.</param>
        /// <returns>The configuration setting with the setting name.</returns>
        public ConfigurationSetting GetSetting(string settingName)
        {
            ConfigurationSetting result = null;
            // The lookup is done under the lock because Dictionary is not safe for concurrent
            // reads and writes.
            lock (_configurationManager.ConfigLock)
            {
                if (Settings.TryGetValue(settingName, out result))
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the configuration subsection with the section name.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <returns>The configuration subsection with the section name.</returns>
        public ConfigurationSection GetSection(string sectionName)
        {
            ConfigurationSection result = null;
            lock (_configurationManager.ConfigLock)
            {
                if (Sections.TryGetValue(sectionName, out result))
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds a configuration setting.
        /// </summary>
        /// <typeparam name="T">Type of the configuration setting.</typeparam>
        /// <param name="settingName">Setting name.</param>
        /// <param name="defaultValue">The default value of the configuration setting.</param>
        /// <returns>A new configuration setting.</returns>
        public ConfigurationSetting AddSetting<T>(string settingName, T defaultValue)
        {
            ConfigurationSetting result = null;
            lock (_configurationManager.ConfigLock)
            {
                result = new ConfigurationSetting(_configurationManager, settingName, defaultValue == null ? null : defaultValue.ToString());
                // The indexer replaces an existing setting with the same name, so adding a
                // duplicate discards the old setting and its uncommitted value.
                Settings[settingName] = result;
            }

            return result;
        }
        
        /// <summary>
        /// Adds a configuration subsection.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <returns>A new configuration subsection.</returns>
        public ConfigurationSection AddSection(string sectionName)
        {
            ConfigurationSection result = null;
            lock (_configurationManager.ConfigLock)
            {
                result = new ConfigurationSection(_configurationManager, sectionName);
                // The indexer replaces an existing subsection with the same name, so its settings
                // and children are lost.
                Sections[sectionName] = result;
            }

            return result;
        }

        /// <summary>
        /// Removes a configuration setting from this configuration section.
        /// </summary>
        /// <param name="settingName">Setting name to be removed.</param>
        public void RemoveSetting(string settingName)
        {
            lock (_configurationManager.ConfigLock)
            {
                Settings.Remove(settingName);
            }
        }

        /// <summary>
        /// Removes a configuration subsection from this configuration section.
        /// </summary>
        /// <param name="sectionName">Section name to be removed.</param>
        public void RemoveSection(string sectionName)
        {
            lock (_configurationManager.ConfigLock)
            {
                Sections.Remove(sectionName);
            }
        }

        /// <summary>
        /// Commits all configuration settings inside this configuration section.
        /// </summary>
        public void CommitSettings()
        {
            // The lock is reentrant, so calling GetSetting inside it on the same thread does not
            // deadlock.
            lock (_configurationManager.ConfigLock)
            {
                // Loop each configuration settings.
                foreach (string configurationName in Settings.Keys)
                {
                    ConfigurationSetting configurationSetting = GetSetting(configurationName);
                    if (configurationSetting != null)
                    {
                        configurationSetting.Commit();
                    }
                    else
                    {
                        LogService.Logger.ErrorFormat("Commit setting (name = {0}) failed.", configurationName); 
                    }
                }
            }
        }

        #endregion
    }
}
