/*
 * Keeps per-device backup records: the last backup time, the last migration backup file and a
 * BackupSettings object, all from the "BackupRestore" section under the device PIN. The
 * constructor only stores the device. LoadConfiguration must run before LastBackupTime or
 * BackupSettings are used, because it creates the settings they read. Each setter saves the
 * configuration immediately.
 */
using Microsoft.Practices.Unity;
using CalneVio.BackupRestore.Model;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using System;

namespace CalneVio.BackupRestore.ViewModel
{
    public class BackupRestoreConfigurationViewModel : ViewModelBase
    {
        private ConfigurationSetting _settingLastBackup;
        private ConfigurationSetting _lastMigrationBackupFile;
        private IDevice _device;

        public DateTime? LastBackupTime
        {
            get
            {
                // The value is stored as a long from DateTime.ToBinary, with 0 meaning no backup.
                // A DateTime whose binary form is 0, such as DateTime.MinValue with unspecified
                // kind, therefore reads back as null.
                var timeStamp = _settingLastBackup.GetValue(0L);
                
                if (timeStamp == 0) 
                    return null; 

                return DateTime.FromBinary(timeStamp); 
            }
            set 
            { 
                var ts = 0L; 
                
                // Assigning null stores 0, which the getter turns back into null.
                if (value.HasValue)
                    ts = value.Value.ToBinary(); 

                _settingLastBackup.SetValue(ts); 
                SaveConfiguration(); 
                OnPropertyChanged("LastBackupTime"); 
            }
        }
        public string LastMigrationBackupFile
        {
            get {
                // Before LoadConfiguration this setting is unassigned, so the getter returns null
                // and the setter does nothing.
                if (_lastMigrationBackupFile == null)
                {
                    return null;
                }
                return _lastMigrationBackupFile.GetValue((string)null);
            }
            set {
                if (_lastMigrationBackupFile == null)
                {
                    return;
                }
                _lastMigrationBackupFile.SetValue(value);
                SaveConfiguration();
                OnPropertyChanged("LastMigrationBackupFile");
            }
        }

        public BackupSettings BackupSettings { get; private set; }

        public BackupRestoreConfigurationViewModel(IDevice device)
        {
            _device = device;
        }

        public void LoadConfiguration()
        {
            ConfigurationService configurationService = BackupRestoreApplication.Resolver.Resolve<ConfigurationService>();

            ConfigurationManager configurationManager = configurationService.ConfigurationManager;

            ConfigurationSection deviceConfig = configurationManager.LoadOrCreateConfigurationSection(configurationManager.DeviceConfiguration, _device.PIN.ToString());

            ConfigurationSection backupRestoreConfig = configurationManager.LoadOrCreateConfigurationSection(deviceConfig, "BackupRestore");

            _settingLastBackup = configurationManager.LoadOrCreateConfigurationSetting(backupRestoreConfig, "LastBackupTime", 0L);
            _lastMigrationBackupFile = configurationManager.LoadOrCreateConfigurationSetting<string>(backupRestoreConfig, "LastMigrationBackupFile", null);

            // Only makes sure the "ManualBackup" subsection exists; the returned section is not
            // kept.
            configurationManager.LoadOrCreateConfigurationSection(backupRestoreConfig, "ManualBackup");

            BackupSettings = new BackupSettings(configurationService, backupRestoreConfig);
        }

        /// <summary>
        /// Resolves the configuration service on every call instead of keeping the reference
        /// obtained in LoadConfiguration.
        /// </summary>
        public void SaveConfiguration()
        {
            ConfigurationService configurationService = BackupRestoreApplication.Resolver.Resolve<ConfigurationService>();
            configurationService.SaveConfiguration();
        }
    }
}
