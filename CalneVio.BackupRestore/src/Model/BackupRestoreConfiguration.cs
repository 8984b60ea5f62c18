namespace CalneVio.BackupRestore.Model
{
    using System;
    using Microsoft.Win32;
    using Torrora.Common.Filesystem;
    using CalneVio.Services.Configuration;
    using CalneVio.Services.Device;
    using CalneVio.Common;

    /// <summary>
    /// The definition of BackupRestoreConfiguration class
    /// </summary>
    internal class BackupRestoreConfiguration 
    {
        private readonly ConfigurationService _configurationService;
        private readonly ConfigurationManager _configurationManager;

        private ConfigurationSetting _backupTypeSetting;
        private ConfigurationSetting _backupContentSetting;
        private ConfigurationSetting _backupInternalMemorySetting;
        private ConfigurationSetting _backupEncryptionSetting;
        private ConfigurationSetting _backupOptionsShowManualSetting;
        private ConfigurationSetting _backupOptionsShowAutoSetting;
        private ConfigurationSetting _backupLastTimeSetting;
        private ConfigurationSetting _autoBackupSetting;
        private ConfigurationSetting _autoBackupFrequencySetting;

        private ConfigurationSetting _autoCloseBackupSetting;
        private ConfigurationSetting _autoCloseRestoreSetting;
        private ConfigurationSetting _autoCloseClearSetting;
        private ConfigurationSetting _noWarningForMemoryByBTSetting;

        private ConfigurationSetting _backupLocationSetting;
        
        /// <summary>
        /// Gets or sets the backup type, the categories will be saved.
        /// </summary>
        public BackupOptionsType Type { get; set; }

        /// <summary>
        /// Gets or sets the backup content, which reserved for future usage.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Gets or sets the internal memory record flag, if saved.
        /// </summary>
        public bool InternalMemory { get; set; }

        /// <summary>
        /// Gets or sets the encryption flag, if saved.
        /// </summary>
        public bool Encryption { get; set; }

        /// <summary>
        /// Gets or sets the showing manual backup in cllipboard flag, if saved.
        /// </summary>
        public bool ShowWhenManual { get; set; }

        /// <summary>
        /// Gets or sets the showing auto backup in cllipboard flag, if saved.
        /// </summary>
        public bool ShowWhenAuto { get; set; }

        /// <summary>
        /// Gets or sets the backup type cache, which is reserved for updating setting 
        /// when clicking the "Apply" button from Options page.
        /// </summary>
        private BackupOptionsType TypeCache { get; set; }

        /// <summary>
        /// Gets or sets the backup content cache, which is reserved for updating setting 
        /// when clicking the "Apply" button from Options page.
        /// </summary>
        private string ContentCache { get; set; }

        /// <summary>
        /// Gets or sets the internal memory record flag cache, which is reserved for 
        /// updating setting when clicking the "Apply" button from Options page.
        /// </summary>
        private bool InternalMemoryCache { get; set; }

        /// <summary>
        /// Gets or sets the encryption flag cache, which is reserved for updating 
        /// setting when clicking the "Apply" button from Options page.
        /// </summary>
        private bool EncryptionCache { get; set; }

        /// <summary>
        /// Gets or sets the showing manual backup in cllipboard flag cache, which is 
        /// reserved for updating setting when clicking the "Apply" button from Options page.
        /// </summary>
        private bool ShowWhenManualCache { get; set; }

        /// <summary>
        /// Gets or sets the showing auto backup in cllipboard flag cache, which is 
        /// reserved for updating setting when clicking the "Apply" button from Options page.
        /// </summary>
        private bool ShowWhenAutoCache { get; set; }

        /// <summary>
        /// Gets or sets the time at which the last backup happened.
        /// </summary>
        public DateTime? LastBackupTime { get; set; }

        /// <summary>
        /// Gets or sets the flag indicating whether auto-backup is enabled.
        /// </summary>
        public bool AutoBackupEnabled { get; set; }

        /// <summary>
        /// Gets or sets the frequency of an auto-backup (in days), if enabled.
        /// </summary>
        public int AutoBackupFreq { get; set; }

        /// <summary>
        /// Gets or sets the flag indiate whether auto-close backup is enabled.
        /// </summary>
        public bool AutoCloseBackup { get; set; }

        /// <summary>
        /// Gets or sets the flag indiate whether auto-close restore is enabled.
        /// </summary>
        public bool AutoCloseRestore { get; set; }

        /// <summary>
        /// Gets or sets the flag indiate whether auto-close clear is enabled.
        /// </summary>
        public bool AutoCloseClear { get; set; }

        /// <summary>
        /// Gets or sets the flag indiate whether no bluetooth warning is enabled.
        /// </summary>
        public bool NoInternalMemoryBluetoothWarning { get; set; }

        public string BackupLocation { get; set; }
        
        /// <summary>
        /// Gets or sets the backup location cache. When user input a invaild backup 
        /// location, reverts to this value.
        /// </summary>
        private string BackupLocationCache { get; set; }

        /// <summary>
        /// Creates a new instance of the BackupRestoreConfiguration class.
        /// </summary>
        public BackupRestoreConfiguration()
        {
            this._configurationService = BackupRestoreApplication.Resolver.Resolve<ConfigurationService>();
            this._configurationManager = this._configurationService.ConfigurationManager;
        }

        /// <summary>
        /// Saves the configuration.
        /// </summary>
        private void SaveConfiguration()
        {
            this._configurationService.ConfigurationManager.Commit();
            this._configurationService.SaveConfiguration();
        }

        /// <summary>
        /// Mirrors the backup folder into the current user's registry key, so the value there
        /// follows each load and save of the location.
        /// </summary>
        private void SetBackupLocationRegistry()
        {
            RegistryService registryService = new RegistryService();
            registryService.SaveEntryToRegistry("Software\\Research In Motion\\GallaVia\\BackupRestore", "FilePath", this.BackupLocation, Registry.CurrentUser);
        }

        /// <summary>
        /// Drops per-device setting handles and restores defaults, so the Save methods fail with
        /// false until LoadSettingsByDevice succeeds for a device.
        /// </summary>
        private void CleanSettingByDevice()
        {
            this._backupContentSetting = null;
            this._backupInternalMemorySetting = null;
            this._backupEncryptionSetting = null;
            this._backupOptionsShowManualSetting = null;
            this._backupOptionsShowAutoSetting = null;
            this._backupLastTimeSetting = null;
            this._autoBackupSetting = null;
            this._autoBackupFrequencySetting = null;

            this.Type = BackupOptionsType.Full;
            this.Content = null;
            this.InternalMemory = false;
            this.Encryption = false;
            this.ShowWhenManual = true;
            this.ShowWhenAuto = false;
            this.LastBackupTime = null;
            this.AutoBackupEnabled = false;
            this.AutoBackupFreq = 1;

            this.TypeCache = this.Type;
            this.ContentCache = this.Content;
            this.InternalMemoryCache = this.InternalMemory;
            this.EncryptionCache = this.Encryption;
            this.ShowWhenManualCache = this.ShowWhenManual;
            this.ShowWhenAutoCache = this.ShowWhenAuto;
        }

        /// <summary>
        /// Loads the gerneral configuration.
        /// </summary>
        public void LoadGeneralSettings()
        {
            this.LoadMessageSettings();

            this.LoadApplicationSettings();
        }

        public void LoadMessageSettings()
        {
            ConfigurationSection messageSection = this._configurationManager.LoadOrCreateConfigurationSection(this._configurationManager.UserConfiguration, "Message");

            this._autoCloseBackupSetting = this._configurationManager.LoadOrCreateConfigurationSetting<bool>(messageSection, "AutoCloseBackup", false);
            this._autoCloseRestoreSetting = this._configurationManager.LoadOrCreateConfigurationSetting<bool>(messageSection, "AutoCloseRestore", false);
            this._autoCloseClearSetting = this._configurationManager.LoadOrCreateConfigurationSetting<bool>(messageSection, "AutoCloseClear", false);
            this._noWarningForMemoryByBTSetting = this._configurationManager.LoadOrCreateConfigurationSetting<bool>(messageSection, "NoWarningForeMMCBackup", false);

            this.AutoCloseBackup = this._autoCloseBackupSetting.GetValue<bool>(false);
            this.AutoCloseRestore = this._autoCloseRestoreSetting.GetValue<bool>(false);
            this.AutoCloseClear = this._autoCloseClearSetting.GetValue<bool>(false);
            this.NoInternalMemoryBluetoothWarning = this._noWarningForMemoryByBTSetting.GetValue<bool>(false);
        }

        public void LoadApplicationSettings()
        {
            ConfigurationSection applicationSection = this._configurationManager.LoadOrCreateConfigurationSection(this._configurationManager.UserConfiguration, "ApplicationOptions");
            // A missing setting is created with the standard backup folder as its default.
            this._backupLocationSetting = this._configurationManager.LoadOrCreateConfigurationSetting<string>(applicationSection, "BackupFolderLocation", ((IFullPath)Constants.ConstantFolders.BackupRestore).OriginalPath);
            this.BackupLocation = this._backupLocationSetting.GetValue<string>(((IFullPath)Constants.ConstantFolders.BackupRestore).OriginalPath);
            this.BackupLocationCache = this.BackupLocation;

            this.SetBackupLocationRegistry();
        }

        /// <summary>
        /// Loads the configuration by a device.
        /// Only when a new device is plugged in, call this function.
        /// </summary>
        /// <param name="device">The new device object.</param>
        /// <returns>A flag indicating whether the settings is loaded successfully, or not.</returns>
        public bool LoadSettingsByDevice(IDevice device)
        {
            // Defaults are reset first, so a null device leaves the previous device's values
            // cleared rather than kept.
            this.CleanSettingByDevice();

            if (device == null)
            {
                LogService.Logger.Error("The device object is null");
                return false;
            }

            // Settings are stored per device, under a section named by the device PIN.
            ConfigurationSection deviceSection = this._configurationManager.LoadOrCreateConfigurationSection(this._configurationManager.DeviceConfiguration, device.PIN.ToString());
            ConfigurationSection backupRestoreSection = this._configurationManager.LoadOrCreateConfigurationSection(deviceSection, "BackupRestore");

            this._backupContentSetting = this._configurationManager.LoadOrCreateConfigurationSetting<string>(backupRestoreSection, "BackupContent", "");
            this._backupInternalMemorySetting = this._configurationManager.LoadOrCreateConfigurationSetting<bool>(backupRestoreSection, "BackupMemory", false);
            this._backupEncryptionSetting = this._configurationManager.LoadOrCreateConfigurationSetting<bool>(backupRestoreSection, "BackupEncryption", false);
            this._backupOptionsShowManualSetting = this._configurationManager.LoadOrCreateConfigurationSetting<bool>(backupRestoreSection, "BackupOptionsShowManual", true);
            this._backupOptionsShowAutoSetting = this._configurationManager.LoadOrCreateConfigurationSetting<bool>(backupRestoreSection, "BackupOptionsShowAuto", false);
            this._backupLastTimeSetting = this._configurationManager.LoadOrCreateConfigurationSetting<int>(backupRestoreSection, "BackupLastTime", 0);
            this._autoBackupSetting = this._configurationManager.LoadOrCreateConfigurationSetting<bool>(backupRestoreSection, "BackupEnabled", false);
            this._autoBackupFrequencySetting = this._configurationManager.LoadOrCreateConfigurationSetting<int>(backupRestoreSection, "BackupFrequency", 1);

            // The default backup type differs by device class, Full for Eagle devices and
            // Customize for all others; a stored value overrides either.
            if (device.DeviceClass == DeviceClassType.Eagle)
            {
                this._backupTypeSetting = this._configurationManager.LoadOrCreateConfigurationSetting<int>(backupRestoreSection, "BackupFull", (int)BackupOptionsType.Full);
                this.Type = (BackupOptionsType)this._backupTypeSetting.GetValue<int>((int)BackupOptionsType.Full);
            }
            else
            {
                this._backupTypeSetting = this._configurationManager.LoadOrCreateConfigurationSetting<int>(backupRestoreSection, "BackupFull", (int)BackupOptionsType.Customize);
                this.Type = (BackupOptionsType)this._backupTypeSetting.GetValue<int>((int)BackupOptionsType.Customize);
            }
            this.Content = this._backupContentSetting.GetValue<string>("");
            this.InternalMemory = this._backupInternalMemorySetting.GetValue<bool>(false);
            this.Encryption = this._backupEncryptionSetting.GetValue<bool>(false);
            this.ShowWhenManual = this._backupOptionsShowManualSetting.GetValue<bool>(true);
            this.ShowWhenAuto = this._backupOptionsShowAutoSetting.GetValue<bool>(false);

            // Zero means no backup has happened yet; any other value is a DateTime in ToBinary
            // form, as written by SaveBackupLastTime.
            long lastBackupTime = this._backupLastTimeSetting.GetValue<long>(0);
            if (lastBackupTime == 0)
            {
                this.LastBackupTime = null;
            }
            else
            {
                this.LastBackupTime = DateTime.FromBinary(lastBackupTime);
            }

            this.AutoBackupEnabled = this._autoBackupSetting.GetValue<bool>(false);
            this.AutoBackupFreq = this._autoBackupFrequencySetting.GetValue<int>(1);

            this.TypeCache = this.Type;
            this.ContentCache = this.Content;
            this.InternalMemoryCache = this.InternalMemory;
            this.EncryptionCache = this.Encryption;
            this.ShowWhenManualCache = this.ShowWhenManual;
            this.ShowWhenAutoCache = this.ShowWhenAuto;

            return true;
        }

        /// <summary>
        /// Reverts the settings by cachement. 
        /// When Options.view, clicking the "cancel" button from Options page, call this function.
        /// </summary>
        public void RevertSettings()
        {
            this.Type = this.TypeCache;
            this.Content = this.ContentCache;
            this.InternalMemory = this.InternalMemoryCache;
            this.Encryption = this.EncryptionCache;
            this.ShowWhenManual = this.ShowWhenManualCache;
            this.ShowWhenAuto = this.ShowWhenAutoCache;
        }

        /// <summary>
        /// Saves the settings. 
        /// When Options.view, clicking the "Apply" button from Options page, call this function.
        /// </summary>
        /// <returns>A flag indicating whether the settings is saved successfully, or not.</returns>
        public bool SaveSettings()
        {
            // Caches are updated before the null checks, so a failed save still makes the current
            // values what a later revert returns to.
            this.TypeCache = this.Type;
            this.ContentCache = this.Content;
            this.InternalMemoryCache = this.InternalMemory;
            this.EncryptionCache = this.Encryption;
            this.ShowWhenManualCache = this.ShowWhenManual;
            this.ShowWhenAutoCache = this.ShowWhenAuto;

            if (this._backupTypeSetting == null)
            {
                LogService.Logger.Error("The Backup type setting is null");
                return false;
            }
            this._backupTypeSetting.SetValue<int>((int)this.Type);

            if (this._backupContentSetting == null)
            {
                LogService.Logger.Error("The Backup connent setting is null");
                return false;
            }
            this._backupContentSetting.SetValue<string>(this.Content);

            if (this._backupInternalMemorySetting == null)
            {
                LogService.Logger.Error("The Backup internal memory setting is null");
                return false;
            }
            this._backupInternalMemorySetting.SetValue<bool>(this.InternalMemoryCache);

            if (this._backupEncryptionSetting == null)
            {
                LogService.Logger.Error("The Backup encryption setting is null");
                return false;
            }
            this._backupEncryptionSetting.SetValue<bool>(this.EncryptionCache);

            if (this._backupOptionsShowManualSetting == null)
            {
                LogService.Logger.Error("The Backup show manual setting is null");
                return false;
            }
            this._backupOptionsShowManualSetting.SetValue<bool>(this.ShowWhenManual);

            if (this._backupOptionsShowAutoSetting == null)
            {
                LogService.Logger.Error("The Backup show auto setting is null");
                return false;
            }
            this._backupOptionsShowAutoSetting.SetValue<bool>(this.ShowWhenAuto); 

            // Only reached when every per-device handle exists; an earlier failure leaves some
            // values set in memory but not committed.
            this.SaveConfiguration();

            return true;
        }

        /// <summary>
        /// Saves last backup time. 
        /// </summary>
        /// <returns>A flag indicating whether the last backup time is saved successfully, or not.</returns>
        public bool SaveBackupLastTime()
        {
            // A null last time is stored as zero, which the loader reads back as null.
            long lastTimeValue = 0;
            if (this.LastBackupTime != null)
            {
                lastTimeValue = this.LastBackupTime.Value.ToBinary();
            }

            if (this._backupLastTimeSetting == null)
            {
                LogService.Logger.Error("The Backup last time setting is null");
                return false;
            }
            this._backupLastTimeSetting.SetValue<long>(lastTimeValue);

            this.SaveConfiguration();

            return true;
        }

        /// <summary>
        /// Store auto close backup/restore/clear option.
        /// </summary>
        /// <returns>A flag indicating whether the auto close option is saved successfully, or not.</returns>
        public bool SaveAutoClose()
        {
            if (this._autoCloseBackupSetting == null)
            {
                LogService.Logger.Error("The auto close backup setting is null");
                return false;
            }
            this._autoCloseBackupSetting.SetValue<bool>(this.AutoCloseBackup);

            if (this._autoCloseRestoreSetting == null)
            {
                LogService.Logger.Error("The auto close retore setting is null");
                return false;
            }
            this._autoCloseRestoreSetting.SetValue<bool>(this.AutoCloseRestore);

            if (this._autoCloseClearSetting == null)
            {
                LogService.Logger.Error("The auto close clear setting is null");
                return false;
            }
            this._autoCloseClearSetting.SetValue<bool>(this.AutoCloseClear);

            this.SaveConfiguration();

            return true;
        }

        /// <summary>
        /// Save no warning for backup interanl memory by blue tooth. 
        /// </summary>
        /// <returns>A flag indicating whether the no warning for backup interanl memory by blue tooth is saved successfully, or not.</returns>
        public bool SaveNoWarningForMemory()
        {
            // Only ever switches the flag on; once set, further calls return true without writing.
            if (!this.NoInternalMemoryBluetoothWarning)
            {
                this.NoInternalMemoryBluetoothWarning = true;
                if (this._noWarningForMemoryByBTSetting == null)
                {
                    LogService.Logger.Error("The no warning for backup interanl memory by blue tooth setting is null");
                    return false;
                }

                this._noWarningForMemoryByBTSetting.SetValue<bool>(this.NoInternalMemoryBluetoothWarning);
                this.SaveConfiguration();
            }

            return true;
        }

        /// <summary>
        /// Revert the BackupLocation with the saved cache value. 
        /// </summary>
        public void RevertBackupLocation()
        {
            this.BackupLocation = this.BackupLocationCache;
        }

        /// <summary>
        /// Save the new BackupLocation to cache and configuration.
        /// </summary>
        /// <returns>A flag indicate the save result.</returns>
        public bool SaveBackupLocation()
        {
            // An unchanged location skips the configuration write and the registry update.
            if (String.Equals(this.BackupLocation, this.BackupLocationCache))
            {
                return true;
            }

            // The cache is updated before the null check, so a later revert will not return to the
            // previous location even if this save fails.
            this.BackupLocationCache = this.BackupLocation;
            if (this._backupLocationSetting == null)
            {
                LogService.Logger.Error("The backup location setting is null");
                return false;
            }
            this._backupLocationSetting.SetValue<string>(this.BackupLocation);

            this.SaveConfiguration();

            this.SetBackupLocationRegistry();

            return true;
        }

        /// <summary>
        /// Save the new auto-backup setting.
        /// </summary>
        /// <returns>A flag indicate the save result.</returns>
        public bool SaveAutoBackup()
        {
            if (this._autoBackupSetting == null)
            {
                LogService.Logger.Error("The auto backup setting is null");
                return false;
            }
            this._autoBackupSetting.SetValue<bool>(this.AutoBackupEnabled);

            if (this._autoBackupFrequencySetting == null)
            {
                LogService.Logger.Error("The auto backup frequency setting is null");
                return false;
            }
            this._autoBackupFrequencySetting.SetValue<int>(this.AutoBackupFreq);

            this.SaveConfiguration();

            return true;
        }
    }
}
