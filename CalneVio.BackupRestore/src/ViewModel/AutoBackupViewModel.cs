/*
 * Exposes the automatic backup settings, on/off and frequency, for binding, and reads and writes
 * them straight through to the application's BackupRestoreConfiguration. A handler registered on
 * the global PolicyChangedCommand receives a PolicySet and records whether policy fixes the on/off
 * value. It forces any on/off value or frequency that the policy sets into the configuration, and
 * saves only when it forced something. EnableAutoBackupByPolicy and AllowBackupFrequencySelection
 * are computed from the stored policy value and the current setting, so they are re-announced
 * whenever either changes.
 */
using CalneVio.BackupRestore.Model;
using CalneVio.Common;
using CalneVio.Common.Policy;
using CalneVio.Common.ViewModel;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CalneVio.BackupRestore.Resources;

namespace CalneVio.BackupRestore.ViewModel
{
    public class AutoBackupViewModel : ViewModelBase
    {

        /// <summary>
        /// Taken from BackupRestoreApplication.BackupRestoreConfig; the properties below read and
        /// write it with no local cache.
        /// </summary>
        private BackupRestoreConfiguration _backupRestoreConfig;

        // TORRORA.Common.Policy.Success - True=Allow Automatic Backup; 
        //                              False=Disallow Automatic Backup; 
        //                              No value - Allow to set whatever they want
        private bool? _autoBackupEnabledPolicy;

        public AutoBackupViewModel()
        {
            _backupRestoreConfig = BackupRestoreApplication.BackupRestoreConfig;

            // Each execution of the policy command hands its argument to PolicyChangedHandler,
            // which ignores any argument that is not a PolicySet.
            CalneVio.Common.Policy.PolicyCommands.PolicyChangedCommand.RegisterCommand(new CommandBase(arg => PolicyChangedHandler(arg)));
        }

        private void PolicyChangedHandler(object arg)
        {
            PolicySet successSet = arg as PolicySet;
            if (successSet != null)
            {
                bool isConfigurationChgChanged = false;

                // A null result means the user may choose; the stored configuration value is then
                // left as it was, not reset.
                this._autoBackupEnabledPolicy = successSet.GetBoolValue(PolicyItem.BackupAutoEnabled);
                OnPropertyChanged("EnableAutoBackupByPolicy");
                OnPropertyChanged("AllowBackupFrequencySelection");
                if (_autoBackupEnabledPolicy.HasValue)  // Automatic backup
                {

                    _backupRestoreConfig.AutoBackupEnabled = _autoBackupEnabledPolicy.Value;
                    isConfigurationChgChanged = true;

                    OnPropertyChanged("AutoBackupEnabled");
                    OnPropertyChanged("AllowBackupFrequencySelection");
                }

                // Any day count maps onto one of four frequencies: above 28 is Monthly, exactly 1
                // is Daily, 14 or 15 is BiWeekly, and anything else falls back to Weekly. For
                // example 30 gives Monthly, while 28, 20, 7 or 0 give Weekly.
                int? frequencyNDays = successSet.GetValue<int>(PolicyItem.BackupAutoFrequencyNDays);
                if (frequencyNDays.HasValue)        // backup auto backup frequency in policy
                {
                    AutoBackupFrequency frequencySelect = AutoBackupFrequency.Weekly;

                    if (frequencyNDays.Value > 28)
                    {
                        frequencySelect = AutoBackupFrequency.Monthly;
                    }
                    else if (frequencyNDays.Value == 1)
                    {
                        frequencySelect = AutoBackupFrequency.Daily;
                    }
                    else if (frequencyNDays.Value == 14 || frequencyNDays.Value == 15)
                    {
                        frequencySelect = AutoBackupFrequency.BiWeekly;
                    }

                    _backupRestoreConfig.AutoBackupFreq = (int)frequencySelect;
                    isConfigurationChgChanged = true;

                    OnPropertyChanged("AutoBackupFreq");
                }

                // Only this handler saves; the user-facing setters below change the configuration
                // without calling SaveAutoBackup.
                if(isConfigurationChgChanged)
                {
                    _backupRestoreConfig.SaveAutoBackup();
                }
            }
        }

        public IEnumerable<string> AutoBackupFrequencies
        {
            get
            {
                yield return Desktop.BackupRestore.Resources.Language.Daily;
                yield return Desktop.BackupRestore.Resources.Language.Weekly;
                yield return Desktop.BackupRestore.Resources.Language.BiWeekly;
                yield return Desktop.BackupRestore.Resources.Language.Monthly;
            }
        }

        public int AutoBackupFreq
        {
            get
            {
                return _backupRestoreConfig.AutoBackupFreq;
            }

            set
            {
                _backupRestoreConfig.AutoBackupFreq = value;
                OnPropertyChanged("AutoBackupFreq");
            }
        }

        public bool AutoBackupEnabled
        {
            get
            {
                return _backupRestoreConfig.AutoBackupEnabled;
            }
             set
            {
                _backupRestoreConfig.AutoBackupEnabled = value;
                OnPropertyChanged("AutoBackupEnabled");
                OnPropertyChanged("AllowBackupFrequencySelection");
            }
        }

        /// <summary>
        /// Check the value from policy
        /// In the current policy implementation: 
        /// No value - Allow to set whatever they want
        /// Has value
		/// - True=Allow Automatic Backup
		/// - False=Disallow Automatic Backup
        /// </summary>
        public bool EnableAutoBackupByPolicy
        {
            get
            {
                // Any policy value locks the control, so both true and false return false here;
                // only a null policy value unlocks it.
                if (this._autoBackupEnabledPolicy != null && this._autoBackupEnabledPolicy.HasValue)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// True: Allow back up frequency selection
        /// False: Disallow backup frequency selection
        /// </summary>
        public bool AllowBackupFrequencySelection
        {
            get
            {
                // Example: if policy forces true, AutoBackupEnabled is true but
                // EnableAutoBackupByPolicy is false, so frequency selection stays locked.
                return this.AutoBackupEnabled && this.EnableAutoBackupByPolicy;
            }
        }
    }

}
