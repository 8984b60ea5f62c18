using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;

namespace CalneVio.Services.Configuration
{
    /// <summary>
    /// Different configuration levels.
    /// </summary>
    public enum ConfigurationLevel
    {
        /// <summary>
        /// Device level configuration setting.
        /// </summary>
        Device,
        
        /// <summary>
        /// User level configuration setting.
        /// </summary>
        User,

        /// <summary>
        /// Machine level configuration setting.
        /// </summary>
        Machine,

        // The names callers of this version use for the three levels above (CalneVio.BackupRestore, CalneVio.Common, CalneVio.DataSync.Organizer, CalneVio.Media, Torrora.Media.Sync).
        File = Device,
        UserMachine = User,
        LocalUser = User,
        GlobalUserSettings = User,
        ConfigurationLevelUserAndComputer = User,
        Global = Machine,
        GlobalApplication = Machine,
        PerComputer = Machine,
        Local = Machine,
    }
    
    /// <summary>
    /// Class provides functionalities to manage configuration settings.
    /// Configuration settings may have different levels: Device, Machine, User.
    /// Upper level settings may override lower level settings. 
    /// </summary>
    public sealed class ConfigurationManager
    {
        /// <summary>
        /// Configuration lock.
        /// To prevent problems while saving / reloading and reading / writing configurations.
        /// </summary>
        internal readonly object ConfigLock;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationManager"/> class. 
        /// </summary>
        public ConfigurationManager()
        {
            // The lock object is created before Clear because the sections built there keep a
            // reference to this manager and lock on it.
            this.ConfigLock = new object();

            this.Clear();
        }

        /// <summary>
        /// Gets the configuration settings for machine.
        /// </summary>
        public ConfigurationSection MachineConfiguration
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the configuration settings for user.
        /// </summary>
        public ConfigurationSection UserConfiguration
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the configuration settings for device.
        /// </summary>
        public ConfigurationSection DeviceConfiguration
        {
            get;
            private set;
        }

        #region Public methods

        /// <summary>
        /// Clears all the configuration settings.
        /// </summary>
        public void Clear()
        {
            // Clear replaces the level sections with new objects, so callers still holding old
            // sections keep working on detached trees.
            this.MachineConfiguration = new ConfigurationSection(this, "Machine");
            this.UserConfiguration = new ConfigurationSection(this, "User");
            this.DeviceConfiguration = new ConfigurationSection(this, "Device");
        }

        /// <summary>
        /// Gets the configuration section.
        /// </summary>
        /// <param name="sectionPath">Section path, separated by "\" character.</param>
        /// <param name="levels">List of configuration levels.</param>
        /// <returns>The configuration section with the input section name & configuration level.</returns>
        public ConfigurationSection GetConfigurationSection(string sectionPath, params ConfigurationLevel[] levels)
        {
            Validate.ParamNotNullOrEmpty(sectionPath, "sectionPath");
            // The whole path is treated as sections; for example "A\B" looks up section B inside A
            // at each level.
            List<string> sections = new List<string>(sectionPath.Split('\\'));
            
            // Loop all the configuration levels.
            foreach (ConfigurationLevel level in levels)
            {
                // Get configuration section.
                ConfigurationSection section = GetSection(GetSection(level), sections);
                if (section != null)
                {
                    return section;
                }
            }

            // Configuration does not exist at all levels.
            return null;
        }

        /// <summary>
        /// Gets the configuration setting.
        /// </summary>
        /// <param name="configurationPath">Configuration path, separated by "\" character.</param>
        /// <param name="levels">List of configuration levels.</param>
        /// <returns>The <see cref="ConfigurationSetting"/> object.</returns>
        public ConfigurationSetting GetConfiguration(string configurationPath, params ConfigurationLevel[] levels)
        {
            Validate.ParamNotNullOrEmpty(configurationPath, "configurationPath");
            // The last path part is the setting name and all earlier parts are sections; for
            // example "A\B\C" means setting C in section A\B. A path with no separator looks for
            // the setting directly in the level section.
            string[] paths = configurationPath.Split('\\');
            string configurationName = null;
            List<string> sections = new List<string>();

            for (int i = 0; i < paths.Length; i++)
            {
                if (i == paths.Length - 1)
                {
                    configurationName = paths[i];
                }
                else
                {
                    sections.Add(paths[i]);
                }
            }

            // Split always returns at least one element, so this only guards the loop; a missing
            // setting still falls through to null.
            if (configurationName != null)
            {
                // Loop all the configuration levels.
                foreach (ConfigurationLevel level in levels)
                {
                    // Get the configuration section.
                    ConfigurationSection section = GetSection(GetSection(level), sections);
                    if (section != null)
                    {
                        // Get the configuration setting.
                        ConfigurationSetting setting = section.GetSetting(configurationName);
                        if (setting != null)
                        {
                            return setting;
                        }
                    }
                }
            }

            // Configuration does not exist at all levels.
            return null;
        }
        
        /// <summary>
        /// Gets the configuration setting.
        /// </summary>
        /// <typeparam name="T">The type to convert the configuration into. This could be <seealso cref="int"/>, <seealso cref="string" />, <seealso cref="bool" />, etc. </typeparam>
        /// <param name="configurationPath">Configuration path, separated by "\" character.</param>
        /// <param name="levels">List of configuration levels.</param>
        /// <returns>The configuration setting with the specified type.</returns>
        public T GetConfigurationValue<T>(string configurationPath, params ConfigurationLevel[] levels)
        {
            ConfigurationSetting setting = this.GetConfiguration(configurationPath, levels);
            if (setting != null)
            {
                // A missing setting yields default(T), the same result as a value that cannot be
                // converted.
                return setting.GetValue<T>();
            }

            return default(T);
        }
        
        /// <summary>
        /// Gets the configuration section for the input configuration level.
        /// </summary>
        /// <param name="level">The configuration level.</param>
        /// <returns>The configuration section for the input configuration level. Returns null if configuration level is invalid.</returns>
        public ConfigurationSection GetSection(ConfigurationLevel level)
        {
            switch (level)
            {
                case ConfigurationLevel.Device:
                    return DeviceConfiguration;
                case ConfigurationLevel.Machine:
                    return MachineConfiguration;
                case ConfigurationLevel.User:
                    return UserConfiguration;
                default:
                    // Only the three defined levels are mapped; a cast integer outside them throws
                    // here instead of returning null.
                    throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Loads or creates a configuration section.
        /// </summary>
        /// <param name="parentSection">The parent section.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <returns>A new <see cref="ConfigurationSection"/> object, or exist one if it already exists.</returns>
        public ConfigurationSection LoadOrCreateConfigurationSection(ConfigurationSection parentSection, string sectionName)
        {
            // The lookup and the add are separate locks, so two callers can both miss and the
            // later AddSection replaces the earlier section.
            ConfigurationSection configurationSection = parentSection.GetSection(sectionName);
            if (configurationSection == null)
            {
                configurationSection = parentSection.AddSection(sectionName);
            }

            return configurationSection;
        }

        /// <summary>
        /// Loads or creates a configuration setting.
        /// </summary>
        /// <typeparam name="T">The type of default value.</typeparam>
        /// <param name="section">The section.</param>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>A new <see cref="ConfigurationSetting"/> object, or exist one if it already exists.</returns>
        public ConfigurationSetting LoadOrCreateConfigurationSetting<T>(ConfigurationSection section, string settingName, T defaultValue)
        {
            ConfigurationSetting configurationSetting = section.GetSetting(settingName);
            // A stored setting with an empty or null committed value is replaced with a new one
            // built from the default, so an empty string can never persist through this call.
            if (configurationSetting == null || string.IsNullOrEmpty(configurationSetting.OriginalValue))
            {
                configurationSetting = section.AddSetting(settingName, defaultValue);
            }

            return configurationSetting;
        }
        
        /// <summary>
        /// Commits all configuration settings.
        /// </summary>
        public void Commit()
        {
            // Commit walks every level in enum order, Device, User then Machine, and copies each
            // NewValue into OriginalValue.
            lock (this.ConfigLock)
            {
                // Loop all the configuration levels.
                foreach (ConfigurationLevel level in Enum.GetValues(typeof(ConfigurationLevel)))
                {
                    // Get the configuration section.
                    ConfigurationSection section = this.GetSection(level);
                    // GetSection never returns null for a defined level, so this branch only logs
                    // in that case.
                    if (section == null)
                    {
                        LogService.Logger.ErrorFormat("Commit - Get configuration section ({0}) failed.", level);
                        continue;
                    }

                    // Commit configuration setting.
                    this.ActOnConfiguration(section, (setting) => setting.Commit());
                }
            }
        }

        /// <summary>
        /// Rollbacks all configuration settings.
        /// </summary>
        public void Rollback()
        {
            // Rollback copies OriginalValue back into NewValue for every setting at every level.
            lock (this.ConfigLock)
            {
                // Loop all the configuration levels.
                foreach (ConfigurationLevel level in Enum.GetValues(typeof(ConfigurationLevel)))
                {
                    // Get the configuration section.
                    ConfigurationSection section = this.GetSection(level);
                    if (section == null)
                    {
                        LogService.Logger.ErrorFormat("Rollback - Get configuration section ({0}) failed.", level);
                        continue;
                    }

                    // Rollback configuration setting.
                    this.ActOnConfiguration(section, (setting) => setting.Revert());
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Gets the configuration section.
        /// </summary>
        /// <param name="section">Start searching section.</param>
        /// <param name="sectionPath">Section path hierarchy.</param>
        /// <returns>The configuration section matched with the section path.</returns>
        private ConfigurationSection GetSection(ConfigurationSection section, IEnumerable<string> sectionPath)
        {
            ConfigurationSection result = section;
            foreach (string subSection in sectionPath)
            {
                // An empty path returns the starting section itself.
                result = result.GetSection(subSection);
                if (result == null)
                {
                    return null;
                }
            }
            
            return result;
        }

        /// <summary>
        /// Acts on configuration.
        /// </summary>
        /// <param name="section">Configuration section.</param>
        /// <param name="action">Configuration action.</param>
        private void ActOnConfiguration(ConfigurationSection section,Action<ConfigurationSetting> action)
        {
            // Loop on each setting in the configuration section.
            foreach (string key in section.Settings.Keys)
            {
                ConfigurationSetting setting = section.GetSetting(key);
                if (setting == null)
                {
                    // Log error.
                    LogService.Logger.ErrorFormat("Get configuration setting ({0}) failed.", key);
                    continue;
                }

                action(setting);
            }

            // Loop on each configuration section in the current configuration section.
            foreach (string subKey in section.Sections.Keys)
            {
                ConfigurationSection subSection = section.GetSection(subKey);
                if (subSection == null)
                {
                    // Log error.
                    LogService.Logger.ErrorFormat("Get configuration section ({0}) failed.", subKey);
                    continue;
                }

                // Recursively act on configuration section.
                this.ActOnConfiguration(subSection, action);
            }
        }

        #endregion
    }
}
