/*
 * Backs the backup page for one device. It validates the backup file name, stores the auto-backup
 * switch and frequency in a per-device configuration section, and enables or disables backup with
 * a reason string. The constructor resolves the configuration service, opens the section under the
 * device PIN and then "BackupRestore", and subscribes to the device's name-change event. When that
 * event is for this device, UpdateFileName rebuilds the default name, and the Filename setter
 * validates it. HandleDeviceStateUpdate turns a block flag and USB support into the enabled state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Practices.Unity;
using CalneVio.BackupRestore.Model;
using CalneVio.BackupRestore.Resources;
using CalneVio.BackupRestore.View;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;

namespace CalneVio.BackupRestore.ViewModel
{
    /*=============================================================================================*/
    public sealed class BackupOperationPageViewModel : ApplicationContentViewModel
    {
        private readonly IDevice _device;
        public BackupRestoreViewModel BackuprestoreViewModel { get; private set; }
        private bool _isBackupRestoreEnabled;
       
        private string _backupDisableReason;
        private string _filename;
        private readonly ConfigurationService _configurationService;
        private readonly ConfigurationManager _configurationManager;

        private BackupFilenameState _fileNameState;

        private readonly ConfigurationSetting _settingAuto;
        private readonly ConfigurationSetting _settingAutoFrequency;

        /// <summary>
        /// Holds the last value passed to HandleDeviceStateUpdate.
        /// </summary>
        private bool _lastBackupBlockState;

        public bool IsBackupRestoreEnabled
        {
            get
            {
                return _isBackupRestoreEnabled;
            }
            set
            {
                _isBackupRestoreEnabled = value;
                OnPropertyChanged("IsBackupRestoreEnabled");
                // BackupDisableReason is announced here as well, although HandleDeviceStateUpdate
                // assigns the reason text only after this flag.
                OnPropertyChanged("BackupDisableReason");
            }
        }

        public string BackupDisableReason
        {
            get
            {
                return _backupDisableReason;
            }

            set
            {
                if (_backupDisableReason == value)
                {
                    return;
                }

                _backupDisableReason = value;
                OnPropertyChanged("BackupDisableReason");
            }
        }

        public string Filename
        {
            get
            {
                return _filename;
            }
            set
            {
                _filename = value;
                OnPropertyChanged("Filename");

                // The state is reset to OK before the checks, so a name that was invalid earlier
                // is cleared. Each assignment therefore notifies FilenameState at least once, and
                // again when a check fails.
                FilenameState = BackupFilenameState.OK;

                if (string.IsNullOrEmpty(_filename))
                {
                    // Returning here also keeps the Contains loop below from running on a null
                    // name.
                    FilenameState = BackupFilenameState.NAME_REQUIRED;
                    return;
                }

                // Every invalid character is checked and the loop does not stop early, but one hit
                // is enough. For example, "a:b" contains ':', which Path.GetInvalidFileNameChars
                // returns on Windows, so the state ends as INVALID_CHAR.
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    if (_filename.Contains(new string(c, 1)))
                    {
                        FilenameState = BackupFilenameState.INVALID_CHAR;
                    }
                }
            }
        }

        public BackupFilenameState FilenameState
        {
            get
            {
                return _fileNameState;
            }
            set
            {
                _fileNameState = value;
                OnPropertyChanged("FilenameState");
                OnPropertyChanged("FileNameStateString");
            }
        }

        public string FileNameStateString
        {
            get
            {
                // A valid name has no message, so the view gets null for OK.
                switch (_fileNameState)
                {
                    case BackupFilenameState.INVALID_CHAR:
                        return Language.BackupNameBadCharactersError;
                    case BackupFilenameState.NAME_REQUIRED:
                        return Language.BackupEmptyNameError;
                    default:
                        return null;
                }
            }
        }

        public bool AutoBackup
        {
            get
            {
                return _settingAuto.GetValue(false);
            }
            set
            {
                // Each change is saved at once through the configuration service rather than
                // waiting for a later save.
                _settingAuto.SetValue(value);
                _configurationService.SaveConfiguration();
                OnPropertyChanged("AutoBackup");
            }
        }

        public IEnumerable<string> AutoBackupFrequencies
        {
            get
            {
                // The order of the yield statements is the order the view sees: Daily, Weekly,
                // BiWeekly, Monthly.
                yield return Language.Daily;
                yield return Language.Weekly;
                yield return Language.BiWeekly;
                yield return Language.Monthly;
            }
        }

        public int SelectedAutoBackupFrequency
        {
            get
            {
                // Falls back to 1 when no value is stored. This matches the default used when the
                // constructor creates the setting.
                return _settingAutoFrequency.GetValue(1);

            }
            set
            {
                _settingAutoFrequency.SetValue(value);
                _configurationService.SaveConfiguration();
            }
        }

        public BackupOperationPageViewModel(BackupRestoreViewModel backuprestoreViewModel)
        {
            BackuprestoreViewModel = backuprestoreViewModel;
            _device = BackuprestoreViewModel.DeviceViewModel.Device;
            _device.FriendlyNameChangeSaved += OnDeviceNameChanged;

            _configurationService = BackupRestoreApplication.Resolver.Resolve<ConfigurationService>();

            _configurationManager = _configurationService.ConfigurationManager;

            // Settings sit under the device PIN and then a "BackupRestore" section.
            // BackupRestoreConfigurationViewModel.LoadConfiguration opens the same path, so both
            // classes share one per-device store.
            ConfigurationSection deviceConfig = _configurationManager.LoadOrCreateConfigurationSection(_configurationManager.DeviceConfiguration, _device.PIN.ToString());
            ConfigurationSection sectionConfig = _configurationManager.LoadOrCreateConfigurationSection(deviceConfig, "BackupRestore");

            _settingAuto = _configurationManager.LoadOrCreateConfigurationSetting(sectionConfig, "Automatically", false);
            _settingAutoFrequency = _configurationManager.LoadOrCreateConfigurationSetting(sectionConfig, "BackupFrequency", 1);

            ViewSource = new BackupOperationPageView { DataContext = this };
        }

        private void OnDeviceNameChanged(object sender, EventArgs e)
        {
            // Events from another device, or from a sender that is not an IDevice, are logged and
            // ignored, so the file name never follows a different device.
            if (sender is IDevice)
            {
                var senderDevice = (IDevice)sender;
                if (!senderDevice.Equals(_device))
                {
                    LogService.Logger.ErrorFormat("The device name change event is not for current device ({0}).", _device);
                    return;
                }
            }
            else
            {
                LogService.Logger.Error("The device name change sender object is not valid.");
                return;
            }

            UpdateFileName();
        }

        public void UpdateFileName()
        {
            // Assigning through the Filename property rather than the field re-runs name
            // validation and raises the change notifications.
            Filename = BackupRestoreUtility.CreateBackupFileName(BackupRestoreApplication.MainViewModel.BackupLocation.BackupFilePath, _device.FriendlyName);
        }

        internal void HandleDeviceStateUpdate(bool isBackupBlocked)
        {
            _lastBackupBlockState = isBackupBlocked;

            // Blocking wins over the transport check: a blocked device without USB still shows
            // BackupBlockedMessage. A device without USB gets BackupRestoreDisableWhenWifiError.
            // Only an unblocked device with USB support is enabled, and its reason is cleared.
            if (_lastBackupBlockState)
            {
                IsBackupRestoreEnabled = false;
                BackupDisableReason = Language.BackupBlockedMessage;
            }
            else if (!_device.TransportSupported(TransportType.USB))
            {
                IsBackupRestoreEnabled = false;
                BackupDisableReason = Language.BackupRestoreDisableWhenWifiError;
            }
            else
            {
                IsBackupRestoreEnabled = true;
                BackupDisableReason = null;
            }
        }
    }
}
