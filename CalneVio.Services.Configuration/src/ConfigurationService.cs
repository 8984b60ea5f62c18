using System;
using System.IO;
using Torrora.Common.Filesystem.Native;
using Torrora.Common.Filesystem;

namespace CalneVio.Services.Configuration
{
    /// <summary>
    /// Provides functionality to work with the configuration.
    /// </summary>
    public class ConfigurationService
    {
        private const string SettingsFileName = "Settings.config";
        private const string LastKnownGoodSettingsFile = "Settings.config.backup";
        private readonly IFilePath _settingsPath;
        private readonly IFilePath _lastKnownGoodSettingsPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationService"/> class. 
        /// </summary>
        /// <param name="manager">The <see cref="ConfigurationManager"/> object.</param>
        /// <param name="settingsFolderPath">The settings folder path.</param>
        public ConfigurationService(ConfigurationManager manager, IFolderPath settingsFolderPath)
        {
            this.ConfigurationManager = manager;

            // The backup file lives in the same folder as the settings file, so a move between
            // them stays within one volume.
            _settingsPath = settingsFolderPath.Combine<IFilePath>(SettingsFileName);
            _lastKnownGoodSettingsPath = settingsFolderPath.Combine<IFilePath>(LastKnownGoodSettingsFile);
        }

        /// <summary>
        /// Gets the <see cref="ConfigurationManager"/> object.
        /// </summary>
        public ConfigurationManager ConfigurationManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Loads the configuration from the storage.
        /// </summary>
        public void LoadConfiguration()
        {
            // The main file is preferred; the backup is used only when the main file is missing.
            IFilePath path = _settingsPath.Exists ? _settingsPath : (_lastKnownGoodSettingsPath.Exists ? _lastKnownGoodSettingsPath : null);

            // Only does something when the file exists.
            if (path != null)
            {
                lock (this.ConfigurationManager.ConfigLock)
                {
                    LogService.Logger.InfoFormat("Lock - Loading configuration. Path: {0}.", path.OriginalPath);
                    Stream stream = null;
                    try
                    {
                        // OpenOrCreate with read access; the path was just checked to exist, so
                        // this normally opens the existing file.
                        stream = path.OpenFile(FileMode.OpenOrCreate, FileAccess.Read);
                    }
                    catch (Exception ex)
                    {
                        LogService.Logger.Error("Unable to open or create configuration file", ex);
                        throw;
                    }
        
                    // Whether the current settings.config is corrupted.
                    bool isSettingConfigCorrupted = false;
                    try
                    {
                        // Load the settings.
                        IConfigurationSerializer serializer = new XmlConfigurationSerializer(this.ConfigurationManager);
                        // The serializer clears the manager before parsing, so a load that fails
                        // partway can leave some settings missing.
                        serializer.LoadConfiguration(stream);
                    }
                    catch (Exception ex)
                    {
                        LogService.Logger.Error("Unable to load configuration, some settings may be lost", ex);

                        isSettingConfigCorrupted = true;
                    }

                    // The stream is closed before any move or delete, because the file cannot be
                    // replaced while it is still open.
                    stream.Dispose();

                    // Recover last known good settings if current one is damaged.
                    // The last known good settings is missing etc., all current settings file will remain intact.
                    if (path == _lastKnownGoodSettingsPath)
                    {
                        if (isSettingConfigCorrupted)
                        {
                           _lastKnownGoodSettingsPath.TryDelete();        
                        }
                        else
                        {
                            _lastKnownGoodSettingsPath.TryMove(_settingsPath, MoveFileFlags.ReplaceExisting | MoveFileFlags.WriteThrough);
                        }
                    }
                    else if (isSettingConfigCorrupted)
                    {
                        // Remove the damaged settings file and fall back to the backup when present.
                        _settingsPath.TryDelete();
                        if (!_settingsPath.Exists && _lastKnownGoodSettingsPath.Exists)
                        {
                            this.LoadConfiguration();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the configuration into the storage.
        /// </summary>
        public void SaveConfiguration()
        {
            try
            {
                lock (this.ConfigurationManager.ConfigLock)
                {
                    // Save current settings to backup settings to be "last known good" settings in case setting.config is corrupted.
                    LogService.Logger.InfoFormat("Lock - Saving configuration. Path: {0}.", _settingsPath.OriginalPath);
                    // The current file is moved to the backup before writing, so a write that
                    // fails partway still leaves the previous file as the last known good copy.
                    _settingsPath.TryMove(_lastKnownGoodSettingsPath, MoveFileFlags.ReplaceExisting | MoveFileFlags.WriteThrough);

                    // Open the configuration file to be used.
                    using (Stream stream = _settingsPath.OpenWrite())
                    {
                        IConfigurationSerializer serializer = new XmlConfigurationSerializer(this.ConfigurationManager);

                        serializer.SaveConfiguration(stream);
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("Unable to save configuration, some settings may be lost", ex);

                // The exception is rethrown after logging, so callers have to handle a failed
                // save.
                throw;
            }
        }
    }
}
