/*
 * Backs the first-launch options window. The constructor sets itself as the window's DataContext,
 * reads four options from where they are stored, and writes them all back when the window closes.
 * Auto-update and Bluetooth are current-user registry entries, certificate sync is a setting in
 * the user configuration's ApplicationOptions section, and launch-on-connect is whether the launch
 * agent has this executable registered. The bound properties change only the in-memory entries,
 * and nothing is saved until the Closing handler calls ApplySettings.
 */
using System;
using System.ComponentModel;
using System.Windows;
using log4net;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using CalneVio.Common;
using CalneVio.Common.Events;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Configuration;
using CalneVio.Services.Native.LaunchAgent;
using CalneVio.Services.WindowState;
using Microsoft.Win32;

namespace CalneVio.Shell.ViewModel
{
    public class FirstLaunchOptionsViewModel : ViewModelBase
    {
        /// <summary>
        /// Kept in the registry as a string. The getter parses it with Convert.ToBoolean, and the
        /// setter writes Convert.ToString(bool), which is "True" or "False".
        /// </summary>
        private const string AutoUpdateDefault = "True";
        /// <summary>
        /// Kept in the registry as an integer: 0 reads as false and any nonzero value reads as
        /// true.
        /// </summary>
        private const int BluetoothDefault = 0;
        private const bool CertSyncDefault = false;
        
        private readonly ConfigurationService _configService;
        private readonly ConfigurationManager _configManager;
        private readonly ConfigurationEvent _configEvent;
        private readonly IUnityContainer _container;
        private RegistryEntry _autoUpdateEnabledRegEntry;
        private RegistryEntry _bluetoothEnabledRegEntry;
        private ConfigurationSetting _certSyncEnabledSetting;

        public FirstLaunchOptionsViewModel(Window window)
        {
            _container = DesktopApplication.Resolver;
            
            _configService = _container.Resolve<ConfigurationService>();
            _configManager = _configService.ConfigurationManager;
            _configEvent = _container.Resolve<IEventAggregator>().GetEvent<ConfigurationEvent>();

            window.DataContext = this;
            // Settings are applied on every close, however the window is closed, and the handler
            // never cancels the close.
            window.Closing += WindowClosing;

            // Must run after the service fields above are assigned, because LoadSettings uses
            // _configService and _configManager.
            LoadSettings();
        }
        
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            ApplySettings();
        }

        private void LoadSettings()
        {
            // Reloads the configuration first so the section and setting below are read from the
            // freshly loaded configuration.
            _configService.LoadConfiguration();

            // Comes from whether the launch agent currently has this executable registered, not
            // from a stored flag.
            LaunchDesktopOnDeviceConnect = LaunchAgent.IsApplicationRegistered(System.Windows.Forms.Application.ExecutablePath);
            _autoUpdateEnabledRegEntry = new RegistryEntry(CalneVio.Common.Constants.RegistryPaths.AutoUpdateSettingsPath, "AutoUpdateEnabled", AutoUpdateDefault, "AutoUpdateEnabled", Registry.CurrentUser);
            _bluetoothEnabledRegEntry = new RegistryEntry("Software\\ExampleVendor\\Device Manager\\Bluetooth", "Enabled", BluetoothDefault, "Enabled", Registry.CurrentUser);

            ConfigurationSection section = _configManager.LoadOrCreateConfigurationSection(_configManager.UserConfiguration, "ApplicationOptions");
            _certSyncEnabledSetting = _configManager.LoadOrCreateConfigurationSetting(section, "EnableCertSync", CertSyncDefault);

            // A silent-install setting of 1 turns certificate sync on, whatever the user
            // configuration held.
            if( _certSyncEnabledSetting != null && Torrora.Common.Utilities.RegistryManager.GetCertSyncSilentInstallSetting() == 1)
            {
                _certSyncEnabledSetting.SetValue<bool>(true);
            }

            // The fields above were assigned directly, and the launch property has no notification
            // of its own, so bindings are told to re-read all four properties.
            OnPropertyChanged("AutoUpdateEnabled");
            OnPropertyChanged("CertSyncEnabled");
            OnPropertyChanged("BluetoothEnabled");
            OnPropertyChanged("LaunchDesktopOnDeviceConnect");
        }

        private void ApplySettings()
        {
            // The registry entries and the configuration are written first, and ApplyChanges is
            // published only afterwards, so listeners see the saved values.
            _autoUpdateEnabledRegEntry.Save();
            _bluetoothEnabledRegEntry.Save();
            _configManager.Commit();

            _configService.SaveConfiguration();

            _configEvent.Publish(new ConfigurationActionEventArgs(ConfigurationAction.ApplyChanges));

            // Registers this executable with a /launchagent argument when the option is on and
            // removes the registration when it is off, so the registration matches the option on
            // every close.
            if (LaunchDesktopOnDeviceConnect)
            {
                LaunchAgent.RegisterApplication(System.Windows.Forms.Application.ExecutablePath, "/launchagent");
            }
            else
            {
                LaunchAgent.UnregisterApplication(System.Windows.Forms.Application.ExecutablePath);
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification; LoadSettings raises it by name.
        /// </summary>
        public bool LaunchDesktopOnDeviceConnect
        {
            get;
            set;
        }
        
        public bool AutoUpdateEnabled
        {
            get
            {
                // Reports the default "True" until LoadSettings creates the entry; after that, the
                // stored string has to parse as a Boolean.
                return _autoUpdateEnabledRegEntry == null ? Convert.ToBoolean(AutoUpdateDefault) : Convert.ToBoolean(_autoUpdateEnabledRegEntry.GetValue<string>());
            }

            set
            {
                // A set that comes before the entry exists is dropped, not stored.
                if (_autoUpdateEnabledRegEntry == null)
                {
                    return;
                }

                _autoUpdateEnabledRegEntry.SetValue<string>(Convert.ToString(value));

                OnPropertyChanged("AutoUpdateEnabled");
            }
        }

        public bool BluetoothEnabled
        {
            get
            {
                return _bluetoothEnabledRegEntry == null ? Convert.ToBoolean(BluetoothDefault) : Convert.ToBoolean(_bluetoothEnabledRegEntry.GetValue<int>());
            }

            set
            {
                if (_bluetoothEnabledRegEntry == null)
                {
                    return;
                }

                // Writes 1 for true and 0 for false, so a stored 2 reads as true but is saved back
                // as 1 only if the property is set.
                _bluetoothEnabledRegEntry.SetValue<int>(Convert.ToInt32(value));

                OnPropertyChanged("BluetoothEnabled");
            }
        }

        public bool CertSyncEnabled
        {
            get
            {
                // Gives false when the setting is missing, and passes CertSyncDefault as the
                // default to GetValue otherwise.
                return _certSyncEnabledSetting == null ? false : _certSyncEnabledSetting.GetValue<bool>(CertSyncDefault);
            }

            set
            {
                if (_certSyncEnabledSetting == null)
                {
                    return;
                }

                _certSyncEnabledSetting.SetValue<bool>(value);
                OnPropertyChanged("CertSyncEnabled");
            }
        }
    }
};
