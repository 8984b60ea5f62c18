/*
 * Backs the application options dialog and its reset window. Settings come from two stores:
 * registry entries for auto-update and the organizer data path, and configuration settings in the
 * user configuration's "ApplicationOptions" section. The constructor resolves the services from
 * DesktopApplication.Resolver, then calls LoadSettings before CreateCommands. OK saves the
 * registry entries, commits and saves the configuration, publishes a Commit ConfigurationEvent and
 * updates the launch-agent registration. Cancel rolls the configuration back and publishes
 * Rollback. The reset window shares this instance. Its two flags choose what ResetAppOptions
 * clears, after which the settings are reloaded and ResetDoneEvent is published.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using Torrora.Common.Filesystem;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Constants;
using CalneVio.Common.Events;
using CalneVio.Common.Helpers;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.Native.LaunchAgent;
using CalneVio.Shell.Resources;
using CalneVio.Shell.Views;
using DialogResult=System.Windows.Forms.DialogResult;
using FolderBrowserDialog=System.Windows.Forms.FolderBrowserDialog;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Published with true once a reset from the reset window has finished, whether or not the
    /// reload succeeded.
    /// </summary>
    public class ResetDoneEvent : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// ViewModel for application options.
    /// </summary>
    public class ApplicationOptionsViewModel : ViewModelBase
    {
        #region Static Constants
        /// <summary>
        /// Kept as a string because the registry entry stores text. "True" converts to true.
        /// </summary>
        private const string AutoUpdateDefault = "True";
        private const bool CertSyncDefault = false;
        #endregion

        private readonly IRegionManager _regionManager;
        private readonly IRegion _toolsMenuRegion;

        private readonly ConfigurationEvent _configEvent;
        private readonly ConfigurationManager _configManager;
        private readonly ConfigurationService _configService;
        private readonly IUnityContainer _container;

        /// <summary>
        /// This flag and _resetDontShowMesseges are set from the reset window and decide what
        /// ResetAppOptions clears.
        /// </summary>
        private bool _resetAppSettings;

        private bool _resetDontShowMesseges;

        #region Private Variables

        /// <summary>
        /// Created by LoadSettings and replaced with a new entry each time settings are reloaded.
        /// </summary>
        private RegistryEntry _autoUpdateEnabledRegEntry;

        private IDevice _currentDevice;

        private RegistryEntry _organizerFilePathRegEntry;

        private ConfigurationSetting _showBluetoothConnectionPromptSetting;
        private ConfigurationSetting _certSyncEnabledSetting;
        private ConfigurationSetting _minimizeToTray;
        #endregion

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationOptionsViewModel"/> class.
        /// </summary>
        public ApplicationOptionsViewModel()
        {
            //Get the container and the required services
            _container = DesktopApplication.Resolver;
            // The configuration service is resolved first, because the configuration manager is
            // taken from it.
            _configService = _container.Resolve<ConfigurationService>();
            _configEvent = _container.Resolve<IEventAggregator>().GetEvent<ConfigurationEvent>();
            _configManager = _configService.ConfigurationManager;
            DeviceManager = _container.Resolve<IDeviceManager>();
            // Goes through the property setter, so a CurrentDevice change notification is raised
            // during construction.
            CurrentDevice = DeviceManager.CurrentDevice;

            _regionManager = _container.Resolve<IRegionManager>();
            // SetBluetoothMenuItem searches the views of this region for the Bluetooth menu item.
            _toolsMenuRegion = _regionManager.Regions["ToolsMenu"];

            //Load existing settings.
            LoadSettings();

            //Setup the command objects
            CreateCommands();
        }

        #endregion

        #region Public Properties

        private IDeviceManager DeviceManager { get; set; }

        /// <summary>
        /// Gets/sets the curernt device
        /// </summary>
        public IDevice CurrentDevice
        {
            get { return _currentDevice; }

            set
            {
                _currentDevice = value;
                OnPropertyChanged("CurrentDevice");
            }
        }

        /// <summary>
        /// A plain auto-property. LoadSettings raises its change notification by hand, and
        /// ApplySettings reads it to register or unregister the launch agent.
        /// </summary>
        public bool LaunchDesktopOnDeviceConnect { get; set; }

        /// <summary>
        /// AutoUpdateEnabled setting
        /// </summary>
        public bool AutoUpdateEnabled
        {
            // Without an entry this falls back to the default, which is true. Otherwise the stored
            // string goes through Convert.ToBoolean, which accepts "True" or "False" in any case
            // and throws FormatException on other text.
            get { return _autoUpdateEnabledRegEntry == null ? Convert.ToBoolean(AutoUpdateDefault) : Convert.ToBoolean(_autoUpdateEnabledRegEntry.GetValue<string>()); }
            set
            {
                // Writes are ignored until LoadSettings has created the entry. ApplySettings later
                // calls Save on this same entry.
                if (_autoUpdateEnabledRegEntry == null)
                {
                    return;
                }
                _autoUpdateEnabledRegEntry.SetValue(Convert.ToString(value));
                OnPropertyChanged("AutoUpdateEnabled");
            }
        }

        public bool KeepModemOnAfterApplicationExits { get; set; }

        /// <summary>
        /// The organizer file path
        /// </summary>
        public string OrganizerFilePath
        {
            // Unlike the other properties there is no null fallback, so this depends on
            // LoadSettings having run, which the constructor does.
            get { return _organizerFilePathRegEntry.GetValue<string>(); }

            // Set from ChangeOrganizerFilePath. The value is only written with the entry's
            // SetValue here; it is saved or deleted in ApplySettings.
            internal set
            {
                _organizerFilePathRegEntry.SetValue(value);
                OnPropertyChanged("OrganizerFilePath");
            }
        }

        /// <summary>
        /// Whether bluetooth connection prompt should show
        /// </summary>
        public bool PromptBluetoothConnection
        {
            // False when the setting was not loaded, otherwise the stored value, with true as its
            // default.
            get { return _showBluetoothConnectionPromptSetting != null && _showBluetoothConnectionPromptSetting.GetValue(true); }

            set
            {
                if (_showBluetoothConnectionPromptSetting == null)
                {
                    return;
                }
                _showBluetoothConnectionPromptSetting.SetValue(value);
                OnPropertyChanged("PromptBluetoothConnection");
            }
        }

        /// <summary>
        /// Whether Bluetooth is enabled or disabled
        /// </summary>
        public bool BluetoothEnabled
        {
            get
            {
                // Short-circuits, so the device manager is only asked whether Bluetooth is enabled
                // when it reports Bluetooth as supported.
                return IsBluetoothSupported && DeviceManager.GetCapabilityEnabled(DeviceManagerCapability.Bluetooth);
            }
            set
            {
                // When Bluetooth is unsupported the value is dropped, but the change notification
                // and the menu-item update still run with the requested value.
                if (IsBluetoothSupported)
                {
                    DeviceManager.SetCapabilityEnabled(DeviceManagerCapability.Bluetooth, value);
                }
                OnPropertyChanged("BluetoothEnabled");
                SetBluetoothMenuItem(value);
            }
        }

        public bool IsBluetoothSupported
        {
            get
            {
                return DeviceManager.IsCapabilitySupported(DeviceManagerCapability.Bluetooth);
            }
        }

        /// <summary>
        /// Use this to enable Calendar/Contacts Sync with GallaVia Calendar/Contacts
        /// </summary>
        public bool CertSyncEnabled
        {
            // False when the setting was not loaded, otherwise the stored value, with
            // CertSyncDefault (false) as its default.
            get { return _certSyncEnabledSetting != null && _certSyncEnabledSetting.GetValue(CertSyncDefault); }

            set
            {
                if (_certSyncEnabledSetting == null)
                {
                    return;
                }
                _certSyncEnabledSetting.SetValue(value);
                OnPropertyChanged("CertSyncEnabled");
            }
        }

        /// <summary>
        /// Use this to minimize the software when it exiting
        /// </summary>
        public bool MinimizeToTray
        {
            get { return _minimizeToTray != null && _minimizeToTray.GetValue(false); }

            set
            {
                if (_minimizeToTray == null)
                {
                    return;
                }
                _minimizeToTray.SetValue(value);
                OnPropertyChanged("MinimizeToTray");
            }
        }

        /// <summary>
        /// Use this to enable the reset button from reset options window.
        /// </summary>
        public bool EnableResetButton
        {
            // True when at least one reset checkbox is set. Both flag setters raise this
            // property's notification, so the button follows them.
            get
            {
                if (ResetAppSettings || ResetDontShowMesseges)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Use this to enable the reset button from reset options window.
        /// </summary>
        public bool ResetAppSettings
        {
            get { return _resetAppSettings; }

            // Only EnableResetButton is announced; this property's own change is not raised.
            set
            {
                _resetAppSettings = value;
                OnPropertyChanged("EnableResetButton");
            }
        }

        /// <summary>
        /// Use this to enable the reset button from reset options window.
        /// </summary>
        public bool ResetDontShowMesseges
        {
            get { return _resetDontShowMesseges; }

            set
            {
                _resetDontShowMesseges = value;
                OnPropertyChanged("EnableResetButton");
            }
        }
        #endregion

        #region Public Commands
        /// <summary>
        /// Command to change organizer file path
        /// </summary>
        public ICommand ChangeOrganizerFilePathCommand { get; private set; }

        /// <summary>
        /// Command to view organizer file folder
        /// </summary>
        public ICommand ViewOrganizerFolderCommand { get; private set; }

        /// <summary>
        /// Command to close the window confirming changes to options
        /// </summary>
        public ICommand OkCommand { get; private set; }

        /// <summary>
        /// Command to close the window cancelling changes to options
        /// </summary>
        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Command to reset desktop software options
        /// </summary>
        public ICommand ResetCommand { get; private set; }

        /// <summary>
        /// Opens the device manager's Bluetooth configuration, parented to the options window when
        /// one is open.
        /// </summary>
        public ICommand ManageBluetoothCommand { get; private set; }

        /// <summary>
        /// Command to Reset application settings.
        /// </summary>
        public ICommand ResetAppOptionsCommand { get; private set; }
        #endregion

        #region Private methods
        /// <summary>
        /// Loads the user settings from the user config file and populates the properties
        /// </summary>
        private void LoadSettings()
        {
            // Refresh to get any updates.
            _configService.LoadConfiguration();
            // Make sure there is a configuration sections for storing the settings this window
            ConfigurationSection applicationOptions = _configManager.LoadOrCreateConfigurationSection(_configManager.UserConfiguration, "ApplicationOptions");

            // The auto-update flag lives under the current user's hive with the default "True".
            _autoUpdateEnabledRegEntry = new RegistryEntry(
                    RegistryPaths.AutoUpdateSettingsPath,
                    "AutoUpdateEnabled",
                    AutoUpdateDefault,
                    "AutoUpdateEnabled",
                    Registry.CurrentUser);

            // The organizer path entry defaults to the ApplicationData folder as a string.
            // ApplySettings compares against this same string.
            _organizerFilePathRegEntry = new RegistryEntry(
                    "Software\\Research In Motion\\GallaVia\\",
                    "App Data Path",
                    Convert.ToString(ConstantFolders.ApplicationData),
                    "OrganizerFilePath",
                    Registry.CurrentUser);

            _configManager.LoadOrCreateConfigurationSection(_configManager.UserConfiguration, "Device");
            // These three settings are read from, or added to, the ApplicationOptions section with
            // defaults true, false and false.
            _showBluetoothConnectionPromptSetting = _configManager.LoadOrCreateConfigurationSetting(applicationOptions, "ShowBluetoothConnectionPrompt", true);
            _certSyncEnabledSetting = _configManager.LoadOrCreateConfigurationSetting(applicationOptions, "EnableCertSync", CertSyncDefault);
            _minimizeToTray = _configManager.LoadOrCreateConfigurationSetting(applicationOptions, "MinimizeToTray", false);
            // These notifications are raised after every entry exists, so bound controls re-read
            // all values. This also matters when ResetToDefaultSettings reloads.
            OnPropertyChanged("OrganizerFilePath");
            OnPropertyChanged("PromptBluetoothConnection");
            OnPropertyChanged("AutoUpdateEnabled");
            OnPropertyChanged("CertSyncEnabled");
            OnPropertyChanged("MinimizeToTray");
            
            // The flag reflects whether the current executable is already registered with the
            // launch agent.
            LaunchDesktopOnDeviceConnect = LaunchAgent.IsApplicationRegistered(System.Windows.Forms.Application.ExecutablePath);
            OnPropertyChanged("LaunchDesktopOnDeviceConnect");
        }

        /// <summary>
        /// Create the command objects exposed as properties for binding to UI
        /// </summary>
        private void CreateCommands()
        {
            //Create the commands
            OkCommand = new CommandBase(
                arg =>
                    {
                        // Each command ignores its parameter and calls one private method.
                        ApplySettings();
                    });
            CancelCommand = new CommandBase(
               arg =>
               {
                   CancelSettings();
               });
            ResetCommand = new CommandBase(
                arg =>
                {
                    ShowResetOptionsWindow();
                });
            ChangeOrganizerFilePathCommand = new CommandBase(
                arg =>
                    {
                        ChangeOrganizerFilePath();
                    });
            ViewOrganizerFolderCommand = new CommandBase(
                arg =>
                    {
                        // Passes the current organizer path and two localized strings to the
                        // helper that opens the folder.
                        ViewInExplorerHelper.ViewFolderPathInExplorer(new FolderPath(OrganizerFilePath), Language.OrganizerPath, Language.OrganizerFolderPathUnavailable);
                    });

            ManageBluetoothCommand = new CommandBase(
                arg =>
                    {
                        ManageBluetooth();
                    });

            ResetAppOptionsCommand = new CommandBase(
                arg =>
                {
                    ResetAppOptions();
                });
        }

        private void ApplySettings()
        {
            // When the path equals the default ApplicationData string, the registry value is
            // deleted instead of saved. string.Equals is ordinal, so a path that differs only in
            // letter case is saved.
            if (OrganizerFilePath.Equals(Convert.ToString(ConstantFolders.ApplicationData)))
            {
                _organizerFilePathRegEntry.Delete();
            }
            else
            {
                _organizerFilePathRegEntry.Save();
            }

            // The auto-update entry is saved on every OK, whether or not it changed.
            _autoUpdateEnabledRegEntry.Save();

            // Order: commit the configuration, save it to disk, publish Commit so other listeners
            // apply theirs, then run the save-defaults command.
            _configService.ConfigurationManager.Commit();
            _configService.SaveConfiguration();
            _configEvent.Publish(new ConfigurationActionEventArgs(ConfigurationAction.Commit));
            InternalCommands.SaveDefaultSettings.Execute(null);

            // The launch agent is registered with the "/launchagent" argument or unregistered on
            // every OK, even when the checkbox did not change.
            if (LaunchDesktopOnDeviceConnect)
            {
                LaunchAgent.RegisterApplication(System.Windows.Forms.Application.ExecutablePath, "/launchagent");
            }
            else
            {
                LaunchAgent.UnregisterApplication(System.Windows.Forms.Application.ExecutablePath);
            }
        }

        private void CancelSettings()
        {
            // Only the configuration manager is rolled back here; the two registry entries are not
            // referenced.
            _configService.ConfigurationManager.Rollback();
            _configEvent.Publish(new ConfigurationActionEventArgs(ConfigurationAction.Rollback));
            InternalCommands.CancelDefaultSettings.Execute(null);
        }

        private void ShowResetOptionsWindow()
        {
            // The reset window shares this view model, so what it binds to works on this
            // instance's reset flags.
            ResetApplicationOptions resetApplicationOptions = new ResetApplicationOptions
                {
                    DataContext = this,
                    Owner = Application.Current.MainWindow
                };
            resetApplicationOptions.ShowDialog();
        }

        private void ResetAppOptions()
        {
            // With nothing selected this returns before ResetToDefaultSettings, so no reload
            // happens and ResetDoneEvent is not published.
            if (!ResetAppSettings && !ResetDontShowMesseges)
            {
                return;
            }
            // An application-settings reset removes the ApplicationOptions section, deletes both
            // registry entries, resets all default settings and unregisters the launch agent if it
            // is registered.
            if (ResetAppSettings)
            {
                //1. Reset application settings.
                _configManager.UserConfiguration.RemoveSection("ApplicationOptions");

                //2. reset registry keys and default settings.
                _organizerFilePathRegEntry.Delete();
                // After deletion the getters use the defaults until LoadSettings creates new
                // entries.
                _autoUpdateEnabledRegEntry.Delete();
                InternalCommands.ResetToDefaultSettings.Execute(ResetToDefaultSection.AllSettings);

                // 3. Reset launch agent
                if (LaunchAgent.IsApplicationRegistered(System.Windows.Forms.Application.ExecutablePath))
                {
                    LaunchAgent.UnregisterApplication(System.Windows.Forms.Application.ExecutablePath);
                }
            }
            // A "don't show again" reset removes the Message section and resets only that group of
            // defaults.
            if (ResetDontShowMesseges)
            {
                _configManager.UserConfiguration.RemoveSection("Message");
                InternalCommands.ResetToDefaultSettings.Execute(ResetToDefaultSection.DontShowAgain);
            }

            // Both reset kinds end here, so the reload and the event happen once, even when both
            // are selected.
            ResetToDefaultSettings();
        }

        private void ResetToDefaultSettings()
        {
            try
            {
                // Saving and then LoadSettings recreates the ApplicationOptions section and the
                // registry entries with their defaults, and raises their change notifications.
                InternalCommands.ResetToDefaultSettings.Execute(ResetToDefaultSection.OpenWindowSettings);
                _configService.SaveConfiguration();
                LoadSettings();
            }
            catch (Exception ex)
            {
                // A failure in any of the three steps is only logged. The steps after it are
                // skipped, but the code below still runs.
                LogService.Logger.Error("Failed to Reset to default settings: ",ex);
            }
            // Clearing both flags disables the reset button again. This runs even when the reset
            // threw.
            ResetAppSettings = false;
            ResetDontShowMesseges = false;
            Common.DesktopApplication.Resolver.Resolve<IEventAggregator>().GetEvent<ResetDoneEvent>().Publish(true);
        }

        /// <summary>
        /// Command to handle selection of new organizer data path
        /// </summary>
        private void ChangeOrganizerFilePath()
        {
            var folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.Description = Language.ChangeFolder;
            // Starts the browser at the current path when it exists, otherwise at the default
            // ApplicationData folder.
            folderBrowserDialog.SelectedPath = Directory.Exists(OrganizerFilePath)
                                                   ? OrganizerFilePath
                                                   : Convert.ToString(ConstantFolders.ApplicationData);

            // Only OK changes the path, and the change is written by ApplySettings.
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                OrganizerFilePath = folderBrowserDialog.SelectedPath;
            }
        }

        private void ManageBluetooth()
        {
            // The owner starts as the main window. It is replaced by the handle of the last
            // ApplicationOptionsWindow found among the open windows, so the Bluetooth UI is
            // parented to the options dialog when one is open.
            IntPtr owner = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            foreach (Window window in Application.Current.Windows)
            {
                if (window.GetType() == typeof(ApplicationOptionsWindow))
                {
                    owner = new WindowInteropHelper(window).Handle;
                }
            }
            DeviceManager.ConfigureCapability(DeviceManagerCapability.Bluetooth, owner);
        }

        //Enable/Disable Bluetooth Add Bluetooth Device context menu 
        private void SetBluetoothMenuItem(bool value)
        {
            //Retrieve the tools context menu.
            foreach (object view in _toolsMenuRegion.Views)
            {
                //Search through the context menu items for the Add Bluetooth Device item.
                if (view is MenuItem)
                {
                    // Only views that are MenuItems with a non-null header are checked.
                    var menuItem = (MenuItem)view;
                    if (menuItem.Header != null)
                    {
                        // The match is on the header text equal to the localized "add Bluetooth
                        // device" string, compared with the culture-aware String.CompareTo. Every
                        // matching item is enabled or disabled.
                        if (menuItem.Header.ToString().CompareTo(Language.AddBluetoothDevice) == 0)
                        {
                            menuItem.IsEnabled = value;
                        }
                    }
                }
            }
        }
        #endregion
    }


}
