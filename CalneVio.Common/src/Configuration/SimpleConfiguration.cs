using System;
using Microsoft.Practices.Unity;
using CalneVio.Services.Configuration;

namespace CalneVio.Common.Configuration
{
    /// <summary>
    /// Provides a simple wrapper around the configuration service.
    /// </summary>
    public class SimpleConfiguration
    {
        #region Methods

        /// <summary>
        /// Commits a setting on the configuration service.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="configurationSection">The configuration section.</param>
        /// <param name="configurationLevel">The configuration level.</param>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="settingValue">The setting value.</param>
        public static void CommitSetting<T>(IUnityContainer container, string configurationSection,
                                            ConfigurationLevel configurationLevel, string settingName, T settingValue)
        {
            // settingValue doubles as the default when the setting does not exist yet. The setting
            // is then overwritten with the same value and committed. SaveConfiguration is not
            // called here.
            var setting = GetConfigurationSetting(container, configurationSection, configurationLevel, settingName, settingValue);

            setting.SetValue(settingValue);
            var configurationService = container.Resolve<ConfigurationService>();
            var configManager = configurationService.ConfigurationManager;
            configManager.Commit();
        }

        /// <summary>
        /// Commits the device setting.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="deviceSection">The device section.</param>
        /// <param name="pin">The pin.</param>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="settingValue">The setting value.</param>
        public static void CommitDeviceSetting<T>(IUnityContainer container, string deviceSection, string pin,
                                                  string settingName, T settingValue)
        {
            // Device settings live under a section named by the pin, with the device section
            // nested inside it.
            var setting = GetDeviceConfigurationSetting(container, deviceSection, pin, settingName, settingValue);

            setting.SetValue(settingValue);
            var configurationService = container.Resolve<ConfigurationService>();
            var configManager = configurationService.ConfigurationManager;
            configManager.Commit();
        }

        /// <summary>
        /// Sets a device setting without committing the configuration.
        /// </summary>
        public static void SetDeviceSetting<T>(IUnityContainer container, string deviceSection, string pin,
                                               string settingName, T settingValue)
        {
            var setting = GetDeviceConfigurationSetting(container, deviceSection, pin, settingName, settingValue);

            setting.SetValue(settingValue);
        }

        /// <summary>
        /// Saves the configuration.
        /// </summary>
        /// <param name="container">The container.</param>
        public static void SaveConfiguration(IUnityContainer container)
        {
            var configurationService = container.Resolve<ConfigurationService>();
            configurationService.SaveConfiguration();
        }

        /// <summary>
        /// Loads the configuration.
        /// </summary>
        /// <param name="container">The container.</param>
        public static void LoadConfiguration(IUnityContainer container)
        {
            var configurationService = container.Resolve<ConfigurationService>();
            configurationService.LoadConfiguration();
        }

        /// <summary>The setting, or the type's default when it is not set (the media feature module's optional settings, CalneVio.Media).</summary>
        public static T GetSetting<T>(IUnityContainer container, string sectionName, ConfigurationLevel configurationLevel, string settingName)
        {
            return GetSetting(container, sectionName, configurationLevel, settingName, default(T));
        }

        /// <summary>
        /// Gets the setting.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="configurationLevel">The configuration level.</param>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="fallbackValue">The fallback value.</param>
        /// <returns></returns>
        public static T GetSetting<T>(IUnityContainer container, string sectionName, ConfigurationLevel configurationLevel,
                                      string settingName, T fallbackValue)
        {
            // A missing setting is created with fallbackValue. The commit below persists it before
            // it is read.
            var setting = GetConfigurationSetting(container, sectionName, configurationLevel, settingName, fallbackValue);

            var configurationService = container.Resolve<ConfigurationService>();
            var configManager = configurationService.ConfigurationManager;
            configManager.Commit();

            try
            {
                // Any exception from the read, such as a stored value that does not convert to T,
                // replaces the stored value with fallbackValue and commits it. The bad value is
                // not kept.
                return setting.GetValue<T>();
            }
            catch (Exception)
            {
                setting.SetValue(fallbackValue);
                configManager.Commit();
                return fallbackValue;
            }
        }

        /// <summary>
        /// Gets the configuration setting.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="configurationLevel">The configuration level.</param>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="fallbackValue">The fallback value.</param>
        /// <returns></returns>
        public static ConfigurationSetting GetConfigurationSetting<T>(IUnityContainer container, string sectionName, ConfigurationLevel configurationLevel,
                                                                      string settingName, T fallbackValue)
        {
            var configurationService = container.Resolve<ConfigurationService>();
            var configManager = configurationService.ConfigurationManager;

            // configurationLevel selects which root the section is loaded from or created under.
            var configData = configManager.GetSection(configurationLevel);

            var appSection = configManager.LoadOrCreateConfigurationSection(configData, sectionName);
            return configManager.LoadOrCreateConfigurationSetting(appSection, settingName, fallbackValue);
        }

        /// <summary>The device setting with default(T) as its fallback (the media picture import's visibility settings).</summary>
        public static T GetDeviceSetting<T>(IUnityContainer container, string sectionName, string pin, string settingName)
        {
            return GetDeviceSetting(container, sectionName, pin, settingName, default(T));
        }

        /// <summary>
        /// Gets the device setting.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="pin">The pin.</param>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="fallbackValue">The fallback value.</param>
        /// <returns></returns>
        public static T GetDeviceSetting<T>(IUnityContainer container, string sectionName, string pin, string settingName,
                                            T fallbackValue)
        {
            var setting = GetDeviceConfigurationSetting(container, sectionName, pin, settingName, fallbackValue);

            var configurationService = container.Resolve<ConfigurationService>();
            var configManager = configurationService.ConfigurationManager;
            configManager.Commit();

            try
            {
                // Same recovery as GetSetting: a failed read overwrites the device setting with
                // fallbackValue and commits it.
                return setting.GetValue<T>();
            }
            catch (Exception)
            {
                setting.SetValue(fallbackValue);
                configManager.Commit();
                return fallbackValue;
            }
        }

        /// <summary>
        /// Gets the device configuration setting.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="deviceConfigurationSection">The device configuration section.</param>
        /// <param name="pin">The pin.</param>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="fallbackValue">The fallback value.</param>
        /// <returns></returns>
        public static ConfigurationSetting GetDeviceConfigurationSetting<T>(IUnityContainer container, string deviceConfigurationSection, 
                                                                            string pin, string settingName, T fallbackValue)
        {
            var configurationService = container.Resolve<ConfigurationService>();
            var configManager = configurationService.ConfigurationManager;

            // Created on demand, so asking for an unknown pin adds a new pin section under
            // DeviceConfiguration.
            var pinConfigSection = configManager.LoadOrCreateConfigurationSection(configManager.DeviceConfiguration, pin);
            var appSection = configManager.LoadOrCreateConfigurationSection(pinConfigSection, deviceConfigurationSection);
            return configManager.LoadOrCreateConfigurationSetting(appSection, settingName, fallbackValue);
        }
        #endregion
    }
}
