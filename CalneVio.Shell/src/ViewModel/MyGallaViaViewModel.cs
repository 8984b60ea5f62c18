/*
 * Drives the desktop side of a device workflow from one view model on the UI thread. It subscribes
 * to device connect, disconnect, attribute, transition and inoperative events, chooses and
 * persists the current device, logs it in, and answers each connection error code with a prompt, a
 * retry or a loader run. A private DeviceControllerState serialises this work and can be read and
 * written only on the dispatcher thread. Most entry points proceed only from Inactive, and each
 * return to Inactive either replays a deferred device transition or becomes Exiting.
 * ViewPromptManager shows the blocking dialogs and wizards, and DeviceLoadManager owns at most one
 * valid DeviceLoaderSession, which acquires the device, runs checks or updates off the UI thread
 * and hands results back through UIActionInvoke and UIActionBeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Constants;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Events;
using CalneVio.Common.Extensions;
using CalneVio.Common.Policy;
using CalneVio.Common.ViewModel;

using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.Device.Events;
using CalneVio.Services.Device.SoftwareLoading;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Logging;
using CalneVio.Services.PolicyManager;
using CalneVio.Services.Tasks;
using CalneVio.Shell.Model;
using CalneVio.Shell.Resources;
using CalneVio.Shell.Util;
using CalneVio.Shell.Views;

/***********************************************************************************************
 * The Main View Model is the main controlling entity for the device side of the GallaVia
 * Desktop Application.
 * 
 * This controller is 
 *    a) Responsible for responding to device connect, disconnect, transition and attribute
 *       change events, and for keeping the device menu up to date.
 *       
 *    b) Responsible for monitoring device status, logging in the current device and checking
 *       for device software updates.
 *       
 *    c) Responsible for launching dialogs, windows and wizards in response to varying events
 *       detected on application startup, user interface commands, or by detection of device
 *       attach and detach events.
 * 
 * =================================== IMPORTANT ==============================================
 * 
 * VIEW MODELS SHOULD CONSTRUCT THEIR INDIVIDUAL SCREEN/DIALOG VIEW OBJECTS - NO OTHER OBJECT
 * SHOULD BE PERMITTED TO DO THIS!
 * 
 * ************************************************************************************************/
namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Main view model controlling the current device.
    /// </summary>
    public class MyGallaViaViewModel : ApplicationContentViewModel, IDesktopDeviceManagement, IMainView
    {
        // Helper - this is the ICommand called from the policy service thread if the handleIncomingPolicy callback is received
        private ICommand PolicyChangedHandlerCommand;

        /// <summary>
        /// The constructor resolves these once by region name, and all later menu changes use them.
        /// DeviceMenuRegion holds both the fixed device commands and the per-device entries that
        /// UpdateDeviceMenu maintains.
        /// </summary>
        private IRegionManager RegionManager;
        private IRegion DeviceMenuRegion;
        private IRegion ToolsMenuRegion;
        private IRegion HelpMenuRegion;
        private IRegion HelpResourcesMenuRegion;
        
        #region Constructors/Destructors
        /// <summary>
        /// Wires everything in a fixed order: services and helpers, dispatcher delegates, command
        /// handlers, event subscriptions, container registrations, menu items, policy, and finally
        /// the choice of the starting device. The menu items must exist before CheckITPolicy runs,
        /// because it changes their visibility. ChangeCurrentDevice comes last so that the loader,
        /// prompt manager and menu are ready when the CurrentDevice setter, and possibly a login,
        /// use them.
        /// </summary>
        public MyGallaViaViewModel()
        { 
            Resolver = DesktopApplication.Resolver;

            _itPolicy = new ShellITPolicy();
            // Both helpers keep a back reference to this instance and read its private State,
            // policy cache and resolver directly.
            DeviceLoader = new DeviceLoadManager(this);
            PromptManager =  new ViewPromptManager(this);
            _policyManager = Resolver.Resolve<IPolicyManager>();

            // UIActionInvoke runs an action on this view model's dispatcher and waits for it to
            // finish, while UIActionBeginInvoke only queues it. Loader threads, device callbacks
            // and the policy handler use them to reach State, CurrentDevice and WPF objects. The
            // State and CurrentDevice accessors throw off the dispatcher thread.
            UIActionInvoke = ((uiAction) => Dispatcher.Invoke(new Action(() => uiAction()), new object[0]));
            UIActionBeginInvoke = ((uiAction) => Dispatcher.BeginInvoke(new Action(() => uiAction()), new object[0]));

            // Exit and dispose are global composite commands. Joining them lets
            // ApplicationExitingCommand stop the device manager and mark the exit, and lets
            // ApplicationDisposeCommand dispose the manager.
            CalneVio.Shell.Commands.ApplicationCommands.ApplicationExiting.RegisterCommand(new CommandBase((p) => ApplicationExitingCommand(null)));
            CalneVio.Shell.Commands.ApplicationCommands.ApplicationDispose.RegisterCommand(new CommandBase((p) => ApplicationDisposeCommand(null)));

            // Any exit request can be vetoed here while device work runs; see
            // OnQueryApplicationExit.
            var queryApplicationExitHandler = new DelegateCommand<InternalCommands.QueryApplicationExitData>(OnQueryApplicationExit);
            InternalCommands.QueryApplicationExit.RegisterCommand(queryApplicationExitHandler);

            // Other modules report a finished sync through this global command, and UpdateSyncTime
            // then stamps and stores the time for the current device.
            CalneVio.Common.Commands.ApplicationCommands.UpdateSyncTimeCommand.RegisterCommand(new CommandBase((p) => UpdateSyncTime()));

            // Each command pairs an Execute method with a CanExecute method. Most CanExecute
            // methods depend on DesktopInactive, so WPF disables them while the controller is
            // busy, and InvalidateRequerySuggested is called after device and session changes to
            // refresh them.
            RunLoaderCommand = new CommandBase((p) => ExecuteLoaderCommand(),
                                               (p) => CanExecuteLoaderCommand());

            ConnectCurrentDeviceCommand = new CommandBase((p) => ExecuteConnectCurrentDeviceCommand(),
                                               (p) => CanExecuteConnectCurrentDeviceCommand());
            
            LaunchDeviceSwitchWizardCommand = new CommandBase((p) => ExecuteLaunchDeviceSwitchWizardCommand(),
                                               (p) => CanExecuteLaunchDeviceSwitchWizardCommand());
            
            LaunchAddBluetoothCommand = new CommandBase((p) => ExecuteLaunchAddBluetoothCommand(),
                                               (p) => CanExecuteLaunchAddBluetoothCommand());
            
            ForgetDeviceCommand = new CommandBase((p) => ExecuteForgetDeviceCommand(),
                                               (p) => CanExecuteForgetDeviceCommand());
            
            DeviceSupportCommand = new CommandBase((p) => ExecuteDeviceSupport(),
                                               (p) => CanExecuteDeviceSupport());

            // Policy changes can arrive off the UI thread, so this handler only queues
            // CheckITPolicy on the dispatcher.
            PolicyChangedHandlerCommand = new CommandBase((p) => ExecutePolicyChangedHandler());
            CalneVio.Common.Policy.PolicyCommands.PolicyChangedCommand.RegisterCommand(PolicyChangedHandlerCommand);

            // Setup the command that will be invoked when the user clicks on the device name in the menu
            ShowSummaryViewCommand = new MainNavigationCommand(new CommandViewModel(CalneVio.Shell.Resources.Language.ApplicationName,
                                                                                    new CommandBase((p) => Resolver.Resolve<MainWindowViewModel>().Content = this),
                                                                                    "/CalneVio;Component/Resources/gallavia_squircle_24x24.png"), 
                                                               MainNavigationGroup.Device, 
                                                               10);
            
            // Register for device connection events 
            // Device Manager notifies us when a device becomes operative and available for login to the DeviceManagementService
            IEventAggregator eventAggregator = Resolver.Resolve<IEventAggregator>();
            // Every device event is delivered on the UI thread, so the handlers may read and
            // change State and CurrentDevice, whose accessors throw on any other thread.
            eventAggregator.GetEvent<DeviceConnectedEvent>().Subscribe(DeviceConnectedEventHandler, ThreadOption.UIThread);
            eventAggregator.GetEvent<DeviceDisconnectedEvent>().Subscribe(DeviceDisconnectedEventHandler, ThreadOption.UIThread);
            eventAggregator.GetEvent<DeviceAttributesChangedEvent>().Subscribe(DeviceAttributesChangedEventHandler, ThreadOption.UIThread);

            eventAggregator.GetEvent<ApplicationInitializedEvent>().Subscribe(ApplicationInitializedHandler, ThreadOption.UIThread);
            eventAggregator.GetEvent<DeviceManagerStartedEvent>().Subscribe(DeviceManagerStartedEventHandler, ThreadOption.UIThread);
            eventAggregator.GetEvent<DeviceTransitionEvent>().Subscribe(DeviceTransitionEventHandler, ThreadOption.UIThread);
            eventAggregator.GetEvent<DeviceInoperativeUpdateEvent>().Subscribe(DeviceInoperativeUpdateEventHandler, ThreadOption.UIThread);

            // The concrete manager type is needed for enumerating known devices, for capability
            // checks and for start, stop and forget calls. The known-device loop below runs only
            // when this cast succeeds.
            InternalDeviceManager = Resolver.Resolve<IDeviceManager>() as CalneVio.Services.DeviceManager.DeviceManager;
            // Registering this instance under three keys as a container-controlled singleton lets
            // wizards and other views resolve this same controller as IDesktopDeviceManagement,
            // IMainView or the concrete type.
            Resolver.RegisterInstance<IDesktopDeviceManagement>(this, new ContainerControlledLifetimeManager());
            Resolver.RegisterInstance<IMainView>(this, new ContainerControlledLifetimeManager());
            Resolver.RegisterInstance<MyGallaViaViewModel>(this, new ContainerControlledLifetimeManager());

            RegionManager = Resolver.Resolve<IRegionManager>();
            // The four menu regions and the status region are looked up by these names. The names
            // must match the regions that the shell registers.
            DeviceMenuRegion = RegionManager.Regions["DeviceMenu"];
            ToolsMenuRegion = RegionManager.Regions["ToolsMenu"];
            HelpMenuRegion = RegionManager.Regions["HelpMenu"];
            HelpResourcesMenuRegion = RegionManager.Regions["SupportResources"];

            // Register the status bar device status view
            RegionManager.Regions["CurrentDeviceStatus"].Add(new DeviceStatusView(this));

            // Fixed device-menu entries use priorities 83 to 87, below the per-device entries that
            // start at 120. Each SeparatedMenuItem places its separator one slot above its item,
            // so the two can be shown and hidden together.
            menuItemUpdateDeviceSoftware = new SeparatedMenuItem(Language.UpdateSoftware, RunLoaderCommand);
            DeviceMenuRegion.Add(menuItemUpdateDeviceSoftware.AttachedSeparator, 83);
            DeviceMenuRegion.Add(menuItemUpdateDeviceSoftware.MenuItem, 84);

            menuItemSwitchWizard = new SeparatedMenuItem(Language.DeviceSwitchWizard, LaunchDeviceSwitchWizardCommand);
            DeviceMenuRegion.Add(menuItemSwitchWizard.AttachedSeparator, 85);
            DeviceMenuRegion.Add(menuItemSwitchWizard.MenuItem, 86);
            
            menuItemForgetDevice = CreateMenuItem(Language.MenuItemForgetDevice, ForgetDeviceCommand);
            DeviceMenuRegion.Add(menuItemForgetDevice, 87);

            // This separator is added to the device menu only when the first device becomes known
            // and removed when the last one goes (see AddNewDevice and RemoveDevice).
            deviceSeparator = new Separator();

            HelpResourcesMenuRegion.Add(CreateMenuItem(Language.SupportToolsMenuItem, DeviceSupportCommand));
           
            // Ensures that the Device and Message user sections exist and loads the PIN of the
            // remembered current device. A stored 0, which is also the default, means that no
            // device was remembered.
            ConfigurationManager config = Resolver.Resolve<ConfigurationService>().ConfigurationManager;
            ConfigurationSection configSection = config.LoadOrCreateConfigurationSection(config.UserConfiguration, "Device");
            config.LoadOrCreateConfigurationSection(config.UserConfiguration, "Message");
            _currentDeviceSetting = config.LoadOrCreateConfigurationSetting(configSection, "CurrentDevice",(int)0);
            uint defaultPIN = _currentDeviceSetting.GetValue<uint>(0);
            IDevice defaultDevice = null;
            
            if (InternalDeviceManager != null)
            {
                IEnumerable<IDevice> devices = InternalDeviceManager.KnownDevices;
                foreach (IDevice device in devices)
                {
                    // Every known device goes into the device menu, whether or not it becomes the
                    // default.
                    AddNewDevice(device);

                    // If we don't have a current device yet, or if this device matches the PIN
                    // number specified as the default in the user section of the configuration file,
                    // we will use this device as the default. Otherwise, we keep the first new
                    // device as the default.
                    //
                    if (defaultDevice == null || defaultPIN != defaultDevice.PIN)
                    {
                        // Worked example: with stored PIN 0, the first device is taken and its PIN
                        // is copied into defaultPIN, so the outer test fails for every later
                        // device and the first one stays. With stored PIN P and devices X, Y (PIN
                        // P), Z, X first becomes the fallback in the last branch. defaultPIN stays
                        // P, so the loop keeps testing, Y then replaces X on the PIN match, and Z
                        // is skipped.
                        if (defaultPIN == 0 && defaultDevice == null)
                        {
                            defaultDevice = device;
                            defaultPIN = device.PIN;
                        }
                        else if (defaultPIN == device.PIN)
                        {
                            defaultDevice = device;
                        }
                        else if (defaultDevice == null)
                        {
                            defaultDevice = device;
                        }
                    }
                }
            }

            // Here we apply the IT policy to the menu.
            CheckITPolicy();

            // Passing null when no device is known still runs the setter path, which clears the
            // summary text and the status bar. A non-null device is logged in at once if it is
            // attached and the state is Inactive.
            ChangeCurrentDevice(defaultDevice);
            // Arms the single-shot timer for the next local midnight.
            SetupRefreshAtMidnightTimer();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Vetoes only non-interactive exits, and only while the desktop is busy, meaning the state
        /// is not Inactive or the current device reports IsBusy. An interactive exit is never
        /// cancelled here.
        /// </summary>
        private void OnQueryApplicationExit(InternalCommands.QueryApplicationExitData e)
        {
            // Cancel a non-interactive app exit while device operations are active
            if (!e.IsInteractive && !DesktopInactive)
            {
                LogService.Logger.InfoFormat("Cancel Application exit due to active device operations");
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Creates and wires the timer on the first call only, and re-arms it on every call.
        /// Example: at 22:30 the span to tomorrow 00:00 is 1.5 hours, which gives an Interval of
        /// 5,400,000 ms.
        /// </summary>
        private void SetupRefreshAtMidnightTimer()
        {
            if (_midnightTimer == null)
            {
                _midnightTimer = new System.Timers.Timer();

                // System.Timers.Timer raises Elapsed on a thread-pool thread when no synchronizing
                // object is set. The handler refreshes LastSyncTime bindings, executes the
                // midnight refresh command and schedules the next midnight.
                _midnightTimer.Elapsed += (sender, e) => 
                    {
                        OnPropertyChanged("LastSyncTime");
                        InternalCommands.RefreshAtMidnight.Execute(null);
                        SetupRefreshAtMidnightTimer();
                    };
            }

            TimeSpan span = DateTime.Today.AddDays(1) - DateTime.Now;
            _midnightTimer.Interval = span.TotalMilliseconds;
            // AutoReset is off because the span changes every time. The elapsed handler re-arms
            // the timer with a freshly computed span.
            _midnightTimer.AutoReset = false;
            _midnightTimer.Start();
        }

        /// <summary>
        /// Stamps DateTime.Now as the last sync of the current device, stores it as ticks in the
        /// device's configuration section, commits the setting and saves the whole configuration.
        /// With no current device nothing is written and LastSyncTime is unchanged.
        /// </summary>
        public void UpdateSyncTime()
        {
            ConfigurationSetting lastSyncSetting = GetLastSyncTimeSetting();

            // current device null; cancelled reload
            if (lastSyncSetting == null)
            {
                return;
            }

            LastSyncTime = DateTime.Now;
            lastSyncSetting.SetValue(LastSyncTime.Value.Ticks);            
            lastSyncSetting.Commit();

            ConfigurationService service = Resolver.Resolve<ConfigurationService>();
            service.SaveConfiguration();
        }

        /// <summary>
        /// Called by the CurrentDevice setter after every device change. A device that never synced
        /// reads the stored default, DateTime.MinValue.Ticks, so LastSyncTime becomes
        /// DateTime.MinValue rather than null. Null is used only when there is no current device.
        /// </summary>
        private void LoadLastSyncTime()
        {
            ConfigurationSetting lastSyncSetting = GetLastSyncTimeSetting();
            if (lastSyncSetting == null)
            {
                LastSyncTime = null;
                return;
            }

            LastSyncTime = new DateTime(lastSyncSetting.GetValue<long>(0));
        }
        
        /// <summary>
        /// Per-device settings live in a DeviceConfiguration section named after the device PIN in
        /// decimal. The LastSyncTime setting is created on first access with DateTime.MinValue
        /// ticks. Because this reads CurrentDevice, callers must be on the UI thread.
        /// </summary>
        private ConfigurationSetting GetLastSyncTimeSetting()
        {
            IDevice device = CurrentDevice;
            if (device == null)
            {
                return null;
            }
                        
            ConfigurationManager manager = Resolver.Resolve<ConfigurationManager>();
            ConfigurationSection deviceSection = manager.LoadOrCreateConfigurationSection(manager.DeviceConfiguration, device.PIN.ToString());			
            return manager.LoadOrCreateConfigurationSetting<long>(deviceSection, "LastSyncTime", DateTime.MinValue.Ticks);
        }

        /// <summary>
        /// The current device may raise this on another thread, so the work is queued to the
        /// dispatcher. The sender check runs inside the queued action because the current device
        /// can change between the event and its handling, and updates from a device that is no
        /// longer current are dropped.
        /// </summary>
        private void OnCurrentDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UIActionBeginInvoke(() => 
            {
                if (!sender.Equals(CurrentDevice))
                {
                    return;
                }
                
                if (e.PropertyName == "FriendlyName")
                {
                    // A rename must refresh both the navigation item text and every binding on
                    // CurrentDevice.
                    ShowSummaryViewCommand.ItemText = CurrentDevice.FriendlyName;
                    OnPropertyChanged("CurrentDevice");
                } 

                // ShowPhoneNumber depends on the number's length and prefix, so any change to the
                // number re-evaluates it.
                if (e.PropertyName == "PhoneNumber")
                {
                    OnPropertyChanged("ShowPhoneNumber");
                }
            });
        }

        /// <summary>
        /// Shows a sync button in the status bar only while the device is online and clears the bar
        /// otherwise. Callers must ensure that CurrentDevice is not null.
        /// </summary>
        private void SetStatusBarContent()
        {
            if (CurrentDevice.IsOnline)
            {
                StatusBarContent = new [] { new SyncApplyViewModel(CalneVio.Common.Commands.ApplicationCommands.SyncAllCommand, SyncApplyType.Sync) };
            }
            else
            {
                StatusBarContent = null;
            }
        }

        /// <summary>
        /// Maps a transport to the packed resource path of the large transport icon. Any transport
        /// other than Bluetooth or USB gets an empty string, and TransportModeImage passes that on
        /// unchanged.
        /// </summary>
        public string GetTransportModeImage(TransportType type) 
        {
            switch (type)
            {
            case TransportType.Bluetooth:
                return "/CalneVio;Component/Resources/bluetooth.png";
            case TransportType.USB:
                return "/CalneVio;Component/Resources/usb.png";
            default:
                return string.Empty;
            }
        }


        /// <summary>
        /// Switches the current device and, when setupDevice is true, tries to log it in.
        /// Reselecting the same non-null device has no effect, but null is always processed. The
        /// device manager is told first. If it throws, an error dialog is shown and the current
        /// device, its stored PIN and the menu check marks stay as they were.
        /// </summary>
        private void InternalChangeCurrentDevice(IDevice newDevice, bool setupDevice)
        {
            LogService.Logger.InfoFormat("[InternalChangeCurrentDevice] CurrentDevice: {0} NewDevice: {1}", GetDeviceLogId(CurrentDevice), GetDeviceLogId(newDevice));
            LogService.Logger.InfoFormat("[InternalChangeCurrentDevice] Device state. {0}.", GetDeviceLogState(newDevice));

            if (newDevice != null && newDevice.Equals(_currentDevice))
            {
                return;
            }

            try
            {
                InternalDeviceManager.SetCurrentDevice(newDevice);
            }
            catch (Exception ex)
            {
                LogService.Logger.Error(string.Format("SetCurrentDevice failed. Device: {0}", GetDeviceLogId(newDevice)), ex);
                MessageDialogBox.ShowMessage(CalneVio.Common.Resources.Language.ProductName, Language.SetCurrentDeviceFailedHeader, Language.SetCurrentDeviceFailedMessage, MessageBoxImage.Hand, MessageBoxButton.OK);
                return;
            }

            // The setter moves the subscriptions, menu check mark and loader target before the PIN
            // of the new device, or 0 for none, is committed for the next start.
            CurrentDevice = newDevice;

            _currentDeviceSetting.SetValue<uint>(CurrentDevice != null ? CurrentDevice.PIN : 0);
            _currentDeviceSetting.Commit();

            // The forget-device path passes false so that clearing the current device does not
            // trigger a login.
            if (!setupDevice)
            {
                return;
            }
            
            // Logins start only from Inactive. A null or detached device still stays current, but
            // it is not logged in.
            if (State != DeviceControllerState.Inactive)
            {
                LogService.Logger.InfoFormat("[ChangeCurrentDevice] Ignore due to state.  State: {0}", State);
                return;
            }

            if (newDevice == null || !newDevice.IsAttached)
            {
                LogService.Logger.InfoFormat("[ChangeCurrentDevice] Device state. Exiting.");
                return;
            }
            
            LoginCurrentDevice("ChangeCurrentDevice");
        }

        /// <summary>
        /// Used by menus, events and wizards. It always asks for setup, which means a login attempt
        /// when the state and attach status allow one.
        /// </summary>
        protected void ChangeCurrentDevice(IDevice newDevice)
        {
            InternalChangeCurrentDevice(newDevice, true);
        }

        /// <summary>
        /// Starts a login of the current device and handles its asynchronous outcome. The context
        /// string only labels log entries. Nothing happens unless the state is Inactive and the
        /// device is set, attached, and neither online nor connected.
        /// </summary>
        public void LoginCurrentDevice(string context)
        {
            LogService.Logger.InfoFormat("ConnectCurrentDevice [{0}] {1}", context, GetDeviceLogId(CurrentDevice));

            if (State != DeviceControllerState.Inactive)
            {
                LogService.Logger.InfoFormat("[ConnectCurrentDevice] Current state invalid. State: {0}", State);
                return;
            }

            if (CurrentDevice == null)
            {
                LogService.Logger.ErrorFormat("[ConnectCurrentDevice] no current device set");
                return;
            }

            if (CurrentDevice.IsOnline || CurrentDevice.IsConnected)
            {
                LogService.Logger.ErrorFormat("[ConnectCurrentDevice [{0}] {1} CurrentDevice already connected.", context, GetDeviceLogState(CurrentDevice));
                return;
            }

            if (!CurrentDevice.IsAttached)
            {
                LogService.Logger.ErrorFormat("[ConnectCurrentDevice [{0}] {1} Device not attached.", context, GetDeviceLogState(CurrentDevice));
                return;
            }

            // A device flagged IsImageReloadOnlyPeripheral is never logged in. The user is asked,
            // and an Update answer starts a dead-device software reload instead.
            if (CurrentDevice.IsImageReloadOnlyPeripheral)
            {
                PromptResult? result = PromptManager.PromptPeripheralDetected(CurrentDevice);
                if (result == null)
                {
                    // Device has been disconnected or is no longer running in Appload mode.
                    return;
                }

                if (result == PromptResult.Update && result != null)
                {
                    DeviceLoader.UpdateDeadDeviceSoftware(CurrentDevice);
                }

                return;
            }

            // The new-device wizard is offered only once per device, which a per-device
            // configuration flag tracks. A device without USB transport first gets a one-time
            // USB-required prompt. If it still has no USB transport afterwards, the wizard is
            // skipped for this login, so the wizard only starts for a USB-capable device.
            bool runNewDeviceWizard = !PromptManager.HasRunNewDeviceWizard(CurrentDevice);
            if (runNewDeviceWizard && !CurrentDevice.TransportSupported(TransportType.USB))
            {
                if (!PromptManager.HasDisplayedNewDeviceWizardUsbRequired(CurrentDevice))
                {
                    PromptResult? result = PromptManager.PromptNewDeviceUsbRequired(CurrentDevice);
                    LogService.Logger.InfoFormat("PromptNewDeviceUsbRequired Result: {0}", result);

                    // Device has been disconnected or is no longer running in Appload mode.
                    //
                    if (result == null && !CurrentDevice.IsAttached)
                    {
                        return;
                    }
                }
                
                if (!CurrentDevice.TransportSupported(TransportType.USB))
                {
                    runNewDeviceWizard = false;
                }
            }
            // From here until the callback runs, State is Connecting, which blocks other logins,
            // loader sessions, device switches and forget.
            State = DeviceControllerState.Connecting;
            
            // The flag passed to RequestConnection is true only when the wizard will not run. The
            // callback may arrive on another thread, so its body is queued to the dispatcher,
            // where the state is reset to Inactive before anything else. That reset can also queue
            // a deferred device transition, which runs after this body.
            CurrentDevice.RequestConnection(!runNewDeviceWizard, delegate(IDevice device, DeviceConnectionException dce)
            {
                UIActionBeginInvoke(() => 
                {
                    State = DeviceControllerState.Inactive;

                    // Process Connected
                    if (dce == null)
                    {
                        if (!runNewDeviceWizard)
                        {
                            // Without the wizard, a successful login leads straight to a
                            // background software update check and enables manual update. With the
                            // wizard, LaunchNewDeviceWizard takes device management control and
                            // drives setup instead.
                            CurrentDevice.DeviceUpdateChecked = true;
                            DeviceLoader.CheckForDeviceSoftwareUpdate(CurrentDevice);
                            DeviceLoader.ManualDeviceUpdateEnabled = true;
                        }
                        else
                        {
                            PromptManager.LaunchNewDeviceWizard(CurrentDevice);
                        }

                        return;
                    }

                    // Process Connection Failure
                    LogService.Logger.Error(string.Format("RequestConnection failed. Device: {0}", device), dce);
                
                    // Ignore login attempts following active cancellation.
                    if (dce.ErrorCode == DeviceConnectionErrorCode.Cancelled)
                    {
                        // Cancelled and LoginCancelled failures, and failures of a device that has
                        // since been detached, end silently without any prompt.
                        return;
                    }

                    // User dismissed new device wizard.
                    if (!device.IsAttached)
                    {
                        return;
                    }

                    // App can cancel active login requests following a current device switch
                    if (dce.ErrorCode == DeviceConnectionErrorCode.LoginCancelled)
                    {
                        return;
                    }                    
                                        
                    if (dce.ErrorCode == DeviceConnectionErrorCode.DeviceSetupRequired)
                    {
                        // DeviceSetupRequired shows a setup prompt and goes no further. Its answer
                        // is not used.
                        PromptManager.PromptDeviceSetupRequired(device);
                        return;
                    }

                    // Update Required after Application Launch
                    if (dce.ErrorCode == DeviceConnectionErrorCode.GallaViaDeviceCharacteristicsUpdated)
                    {
                        // After the characteristics update dialog, an unknown device ends with an
                        // error message. A known device that is still attached is logged in again,
                        // which runs this same method with the refreshed characteristics.
                        PromptManager.PromptDeviceCharacteristicsUpdate(CurrentDevice);

                        if (!CurrentDevice.Characteristics.IsKnownDevice)
                        {
                            MessageDialogBox.ShowMessage(CalneVio.Common.Resources.Language.ProductName, Language.CurrentDeviceUnknownHeader, Language.CurrentDeviceUnknownMessage, MessageBoxImage.Hand, MessageBoxButton.OK);
                            return;
                        }

                        if (!CurrentDevice.IsAttached)
                        {
                            return;
                        }
                        
                        LoginCurrentDevice("Post Characteristics Update");
                        return;
                    }

                    if (dce.ErrorCode == DeviceConnectionErrorCode.DesktopSoftwareUpdateRequired)
                    {
                        // DesktopUpdateRequired lets the user start the desktop update check.
                        // NewDesktopSoftwareRequired shows the same dialog with the second flag
                        // set and ignores the answer.
                        PromptResult? result = PromptManager.PromptDesktopUpdateRequired(device, false);
                        LogService.Logger.InfoFormat("PromptDesktopUpdateRequired Result: {0}", result);

                        if (result == null)
                        {
                            return;
                        }

                        if (result == PromptResult.Update && result != null)
                        {
                            CalneVio.Common.Commands.ApplicationCommands.CheckForUpdatesCommand.Execute("");
                        }

                        return;
                    }

                    if (dce.ErrorCode == DeviceConnectionErrorCode.NewDesktopSoftwareRequired)
                    {
                        PromptResult? result = PromptManager.PromptDesktopUpdateRequired(device, true);
                        LogService.Logger.InfoFormat("PromptNewDesktopSoftwareRequired Result: {0}", result);

                        return;
                    }

                    // Device Requiring Application Reload
                    PromptResult? deviceLoginFailedResult = PromptManager.PromptDeviceConnectionFailed(CurrentDevice);
                    // Any other failure opens the connection-failed dialog. Update leads to a
                    // recovery warning and, if the user confirms, a dead-device reload. Retry
                    // calls LoginCurrentDevice again, which is allowed because the state is
                    // already back to Inactive. Any other answer ends the attempt.
                    LogService.Logger.InfoFormat("DeadDeviceHandlerViewModel Result: {0}", deviceLoginFailedResult);

                    if (deviceLoginFailedResult == null)
                    {
                        // User has cancelled without launching an Application loader.
                        // OR Device has been disconnected, is no longer running in Appload mode.
                        return;
                    }

                    if (deviceLoginFailedResult == PromptResult.Update && deviceLoginFailedResult != null)
                    {
                        deviceLoginFailedResult = PromptManager.PromptBrickedDeviceRecoveryWarning(CurrentDevice);
                        if (deviceLoginFailedResult == PromptResult.Update && deviceLoginFailedResult != null)
                        {
                            DeviceLoader.UpdateDeadDeviceSoftware(device);
                        }
                        // else User cancelled recovery operation

                        return;
                    }

                    // Retry Login
                    if (deviceLoginFailedResult == PromptResult.Retry && deviceLoginFailedResult != null)
                    {
                        // Each retry is a new, complete login with its own callback, so repeated
                        // failures can keep offering this dialog until the user stops.
                        LoginCurrentDevice("RetryDeviceConnection");
                    }
                });
            });
        }

        /// <summary>
        /// Forwards to the loader, which acts only when the device is its target and no valid
        /// session is running.
        /// </summary>
        public void UpdateDeviceUpdateNotifySubscription(IDevice device, bool subscribed, string emailAddress)
        {
            DeviceLoader.UpdateDeviceUpdateNotifySubscription(device, subscribed, emailAddress);
        }

        /// <summary>
        /// Points the shared sync-all command at the current device, puts the device name on the
        /// navigation item, and asks WPF to requery every command's CanExecute. A null device
        /// clears the sync target but leaves the item text as it was.
        /// </summary>
        private void UpdateCommonDesktopApplication()
        {
            IDevice device = CurrentDevice;

            // sync all button on desktop (statusbar), menu/App with current device
            CalneVio.Common.Commands.ApplicationCommands.SyncAllCommand.Device = device;

            if (device != null)
            {
                ShowSummaryViewCommand.ItemText = device.FriendlyName;
            }

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Applies the current IT policy set, and does nothing when no set is available. Unset
        /// values fall back to defaults: device switch and device update allowed, forced desktop
        /// update not disabled. Each value is compared with the cached ShellITPolicy, and the UI
        /// changes only on a difference. Example: ShellDisableForceUpdate true gives
        /// desktopUpdateEnabled false, which differs from the cached true, so the help item headed
        /// Language.CheckForUpdates is hidden.
        /// </summary>
        private void CheckITPolicy()
        {
            IPolicySet set = _policyManager.GetPolicySet();
            if (set == null)
            {
                return;
            }

            // Application Loader Policies
            bool deviceSwitchEnabled = ShellITPolicy.ToBool(set.GetBoolValue(PolicyItem.ShellAllowDeviceSwitch), true);

            // Desktop Policies
            bool forceUpdateDisabled = ShellITPolicy.ToBool(set.GetBoolValue(PolicyItem.ShellDisableForceUpdate), false);
            bool desktopUpdateEnabled = !forceUpdateDisabled;

            bool deviceUpdateEnabled = ShellITPolicy.ToBool(set.GetBoolValue(PolicyItem.AppLoaderAllowDeviceSoftwareUpdate), true);

            if (_itPolicy.DeviceSwitchEnabled != deviceSwitchEnabled)
            {
                LogService.Logger.InfoFormat("Update device switch it policy.  Enabled: {0}", deviceSwitchEnabled);

                _itPolicy.DeviceSwitchEnabled = deviceSwitchEnabled;
                // The item and its attached separator always change visibility together.
                menuItemSwitchWizard.MenuItem.Visibility = _itPolicy.DeviceSwitchEnabled ? Visibility.Visible : Visibility.Collapsed;
                menuItemSwitchWizard.AttachedSeparator.Visibility = _itPolicy.DeviceSwitchEnabled ? Visibility.Visible : Visibility.Collapsed;
            }

            if (_itPolicy.DeviceUpdateEnabled != deviceUpdateEnabled)
            {
                LogService.Logger.InfoFormat("Update application loader it policy.  Enabled: {0}", deviceUpdateEnabled);

                _itPolicy.DeviceUpdateEnabled = deviceUpdateEnabled;
                menuItemUpdateDeviceSoftware.MenuItem.Visibility = _itPolicy.DeviceUpdateEnabled ? Visibility.Visible : Visibility.Collapsed;
                menuItemUpdateDeviceSoftware.AttachedSeparator.Visibility = _itPolicy.DeviceUpdateEnabled ? Visibility.Visible : Visibility.Collapsed;

                // Turning device updates off also withdraws any update already found. The
                // DeviceUpdateAvailable setter then disables manual update as well.
                if (!_itPolicy.DeviceUpdateEnabled)
                {
                    DeviceLoader.DeviceUpdateAvailable = false;
                    DeviceLoader.DeviceUpdateVersion = null;
                }
            }

            if (_itPolicy.DesktopUpdateEnabled != desktopUpdateEnabled)
            {
                LogService.Logger.InfoFormat("Update desktop update it policy.  Enabled: {0}", desktopUpdateEnabled);

                _itPolicy.DesktopUpdateEnabled = desktopUpdateEnabled;

                ShowMenuItem(HelpMenuRegion, Language.CheckForUpdates, _itPolicy.DesktopUpdateEnabled);
            }

            // An administrator message is shown once per distinct text. The text is remembered
            // after display, so refreshes with the same text do not prompt again, while a new
            // non-empty text does.
            string message = set.GetValue(PolicyItem.ShellPromptMessage);
            if (!string.IsNullOrEmpty(message) && message != _itPolicy.LastITAdminPrompt)
            {
                PromptManager.PromptITPolicyMessage(message);
                _itPolicy.LastITAdminPrompt = message;
            }
        }
        #endregion
        #region Internal Classes

        /// <summary>
        /// The loader is public so views can bind to its availability, version and manual-update
        /// properties.
        /// </summary>
        private ViewPromptManager PromptManager { get; set; }
        public DeviceLoadManager DeviceLoader { get; set; }
        
        /// <summary>
        /// Unity container that resolves services, configuration, dialogs and the event aggregator
        /// for this class and its helpers.
        /// </summary>
        private IUnityContainer Resolver { get; set; }

        /// <summary>
        /// Set by ApplicationExitingCommand. Once it is true, the State setter turns every later
        /// change to Inactive into Exiting.
        /// </summary>
        private bool _isExiting;
        private System.Timers.Timer _midnightTimer;

        // References
        private readonly IPolicyManager _policyManager;
        /// <summary>
        /// User-level setting that holds the PIN of the current device. It is written on every
        /// device change and read once at startup.
        /// </summary>
        private readonly ConfigurationSetting _currentDeviceSetting;
        /// <summary>
        /// Last applied IT policy values. CheckITPolicy compares fresh policy sets against it, and
        /// the loader, the sessions and the wizards read it.
        /// </summary>
        private readonly ShellITPolicy _itPolicy;

        #region State Tracking

        // State
        private CalneVio.Services.DeviceManager.IDeviceTransitionEventData _pendingDeviceTransition;
        /// <summary>
        /// Backing field of State. The State accessors touch it only on the dispatcher thread,
        /// apart from the initial default, Inactive.
        /// </summary>
        private DeviceControllerState _state;

        /// <summary>
        /// Controller states. Inactive is the state that logins, loader sessions, forget and device
        /// management control require before they start. Every other state marks one operation in
        /// progress, and Exiting replaces Inactive once the application is exiting.
        /// </summary>
        private enum DeviceControllerState
        {
            Inactive,
            Connecting,
            UpdatingDevice,
            WaitingForUserInput,
            ControlAcquired,
            ForgettingDevice,
            Exiting
        }
        
        /// <summary>
        /// Assigned in the constructor. They wrap Dispatcher.Invoke and Dispatcher.BeginInvoke.
        /// </summary>
        private Action<Action> UIActionInvoke { get; set; }
        private Action<Action> UIActionBeginInvoke { get; set; }
        
        /// <summary>
        /// Both accessors throw InvalidOperationException off the dispatcher thread. Setting the
        /// value it already has does nothing, so the Inactive side effects below run only on a real
        /// change.
        /// </summary>
        private DeviceControllerState State
        {
            /////////////////////////////
            // Design issue
            // When view is running in a separate thread it can enclose Contollor function call in Dispatcher.invoke or Dispatcher.beginInvoke
            // An exception race condition is introduce when switching device using a device switch wizard because the wizard thread is a running state
            // and a new view is construced then maps to the controller's LoginCurrentDevice
            //
            // solution
            // 1. a wrapper to invoke { action } if view is running on a differnet thread
            // 2. when wizard acquires the control, set app state as control acquired, reject new view construction.
            ///////////////////////////
            get
            {
                if (Thread.CurrentThread.ManagedThreadId != (Dispatcher.Thread.ManagedThreadId))
                {
                    throw new InvalidOperationException("Attempting to get DeviceController State from non ui thread");
                }

                return _state;
            }

            set
            {
                if (Thread.CurrentThread.ManagedThreadId != (Dispatcher.Thread.ManagedThreadId))
                {
                    throw new InvalidOperationException("Attempting to set DeviceController State from non ui thread");
                }

                if (_state == value)
                {
                    return;
                }

                LogService.Logger.DebugFormat("State transition. {0} -> {1}", _state, value);

                _state = value;
                // Returning to Inactive ends an operation. During exit the state is rewritten to
                // Exiting so that nothing new starts. Otherwise a transition deferred by
                // DeviceTransitionEventHandler is queued, and the pending field is cleared inside
                // the queued action just before the transition is handled.
                if (_state == DeviceControllerState.Inactive)
                {
                    if (_isExiting)
                    {
                        LogService.Logger.InfoFormat("Setting state to exiting");
                        _state = DeviceControllerState.Exiting;
                    }
                    else if (PendingDeviceTransition != null)
                    {
                        UIActionBeginInvoke(() => 
                        {
                            CalneVio.Services.DeviceManager.IDeviceTransitionEventData eventData = PendingDeviceTransition;
                            PendingDeviceTransition = null;
                            DeviceTransitionEventHandler(eventData);
                        });
                    }
                }
            }
        }
        #endregion
        
        /// <summary>
        /// Fixed name that does not depend on the current device.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return "MyGallaViaViewModel";
            }
        } 

        private CalneVio.Services.DeviceManager.DeviceManager InternalDeviceManager { get; set; }
        #endregion
        
        /// <summary>
        /// Holds at most one deferred transition, so a newer one overwrites an older one that was
        /// never handled. Every set and clear is logged.
        /// </summary>
        private CalneVio.Services.DeviceManager.IDeviceTransitionEventData PendingDeviceTransition
        {
            get
            {
                return _pendingDeviceTransition;
            }

            set
            {
                if (value != null)
                {
                    LogService.Logger.InfoFormat("Setting pending device transition. Original: {0} New: {1}", value.OriginalDevice, value.NewDevice);
                }
                else
                {
                    LogService.Logger.InfoFormat("Clearing device transition");
                }

                _pendingDeviceTransition = value;
            }
        }

        /// <summary>
        /// Backing fields. _knownDevices keeps insertion order, and UpdateDeviceMenu derives from
        /// it which devices appear in the menu.
        /// </summary>
        IDevice _currentDevice;
        DateTime? _lastSyncTime;
        readonly List<IDevice> _knownDevices = new List<IDevice>(); // list of all known devices
        /// <summary>
        /// Menu elements created once in the constructor and kept so that policy and loader state
        /// can change their visibility later.
        /// </summary>
        Separator deviceSeparator;
        MenuItem menuItemForgetDevice;
        SeparatedMenuItem menuItemSwitchWizard;
        SeparatedMenuItem menuItemUpdateDeviceSoftware;

        #region Public Properties

        /// <summary>
        /// Both accessors throw off the dispatcher thread. The setter ignores a repeat of the same
        /// non-null device. Otherwise it moves the PropertyChanged subscription and the menu check
        /// mark from the old device to the new one, refreshes the summary text and status bar,
        /// reloads the last sync time, and resets the loader, which invalidates any running
        /// session.
        /// </summary>
        public IDevice CurrentDevice
        {
            get
            {
                if (Thread.CurrentThread.ManagedThreadId != (Dispatcher.Thread.ManagedThreadId))
                {
                    throw new InvalidOperationException("Attempting to get CurrentDevice from non ui thread");
                }
                return _currentDevice;
            }

            set
            {
                if (Thread.CurrentThread.ManagedThreadId != (Dispatcher.Thread.ManagedThreadId))
                {
                    throw new InvalidOperationException("Attempting to set CurrentDevice from non ui thread");
                }
                if (_currentDevice != null)
                {
                    if (_currentDevice.Equals(value))
                    {
                        return;
                    } 
                    else
                    {
                        // The old device must stop reporting here, or its renames would reach the
                        // handler. The handler also rechecks the sender.
                        _currentDevice.PropertyChanged -= OnCurrentDevicePropertyChanged;
                        MenuItem prevSelected = null;
                        prevSelected = findDeviceMenuItem(_currentDevice);
                        if (prevSelected != null)
                        {
                            prevSelected.IsChecked = false;
                        }
                    }
                }
                
                _currentDevice = value;
                                
                // Update app loader connect command state
                UpdateCommonDesktopApplication();

                if (_currentDevice != null)
                {
                    _currentDevice.PropertyChanged += OnCurrentDevicePropertyChanged;
                    ShowSummaryViewCommand.ItemText = _currentDevice.FriendlyName;
                    MenuItem cur = findDeviceMenuItem(_currentDevice);
                    if (cur != null)
                    {
                        cur.IsChecked = true;
                    }
                    SetStatusBarContent();
                }
                else
                {
                    ShowSummaryViewCommand.ItemText = null;
                    StatusBarContent = null;
                }

                // Must follow the field assignment, because it reads the new device's PIN section.
                LoadLastSyncTime();
                
                // The loader gets the new device as its only accepted target, and any update state
                // found for the old device is dropped.
                DeviceLoader.UpdateDevice(CurrentDevice);

                // Every property derived from the current device is re-raised so that bindings
                // pick up the new device.
                OnPropertyChanged("CurrentDevice");
                OnPropertyChanged("ShowNoKnownDevices");
                OnPropertyChanged("ShowSummaryScreen");
                OnPropertyChanged("TransportModeImage");
                OnPropertyChanged("ShowPhoneNumber");
            }
        }
        #endregion

        #region Helper Properties and Functions
        
        /// <summary>
        /// True when no controller operation runs and either there is no current device or it is
        /// not busy. Most CanExecute methods and the exit veto depend on it.
        /// </summary>
        private bool DesktopInactive
        {
            get
            {
                return (State == DeviceControllerState.Inactive &&
                        (CurrentDevice == null || (CurrentDevice != null && !CurrentDevice.IsBusy)));
            }
        }

        /// <summary>
        /// Empty when there is no current device. Otherwise it follows the device's default
        /// transport and is re-raised whenever the transport changes.
        /// </summary>
        public string TransportModeImage
        {
            get
            {
                if (CurrentDevice == null)
                {
                    return string.Empty;
                }
                
                return GetTransportModeImage(CurrentDevice.DefaultTransport);
            }
        }

        /// <summary>
        /// Each device menu item gets its own command that captures its device. The command is
        /// enabled only while DesktopInactive is true.
        /// </summary>
        private ICommand CreateSelectDeviceCommand(IDevice device)
        {
            return new CommandBase((p) => ChangeCurrentDevice(device), 
                                   (p) => DesktopInactive);
        }

        /// <summary>
        /// Always the inverse of ShowSummaryScreen, so it is true only when there is no current
        /// device.
        /// </summary>
        public bool ShowNoKnownDevices
        {
            get
            {
                if (ShowSummaryScreen)
                {
                    return false;
                }

                return true;
            }
        }

        public bool ShowSummaryScreen
        {
            get
            {
                if (CurrentDevice != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Shows the number only when it has at least nine characters and does not start with 000.
        /// Examples: 12345678 is hidden as too short, 0001234567 is hidden for its prefix, and
        /// 123456789 is shown.
        /// </summary>
        public bool ShowPhoneNumber
        {
            get
            {
                if (CurrentDevice == null)
                {
                    return false;
                }

                string phoneNumber = CurrentDevice.PhoneNumber;
                if (string.IsNullOrEmpty(phoneNumber) || 
                    phoneNumber.Length < 9 || 
                    phoneNumber.Substring(0,3) == "000")
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The setter always raises a notification, even when the value is unchanged.
        /// </summary>
        public DateTime? LastSyncTime
        {
            get { return _lastSyncTime; }
            set
            {
                _lastSyncTime = value;
                OnPropertyChanged("LastSyncTime");
            }
        }

        #endregion

        #region Commands

        #region Load Command

        public ICommand RunLoaderCommand { get; private set; }

        /// <summary>
        /// Starts a manual update of the current device. DeviceLoadManager rejects it unless the
        /// device is its target, no session is valid, policy allows updates and the default
        /// transport is USB.
        /// </summary>
        private void ExecuteLoaderCommand()
        {
            DeviceLoader.UpdateDeviceSoftware(CurrentDevice);
        }

        /// <summary>
        /// Sets the visibility of the update menu item and its separator as a side effect, so each
        /// WPF requery shows or hides them according to IT policy and LoaderEnabled. While the
        /// desktop is busy it returns false without changing visibility.
        /// </summary>
        private bool CanExecuteLoaderCommand()
        {
            if (!DesktopInactive)
            {
                return false;
            }

            if (menuItemUpdateDeviceSoftware == null)
            {
                return false;
            }

            bool show = (_itPolicy.DeviceUpdateEnabled && DeviceLoader.LoaderEnabled);
            menuItemUpdateDeviceSoftware.MenuItem.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            menuItemUpdateDeviceSoftware.AttachedSeparator.Visibility = show ? Visibility.Visible : Visibility.Collapsed;

            return show;
        }
        #endregion

        #region Connect Command

        /// <summary>
        /// ConnectCurrentDeviceCommand
        /// </summary>
        public ICommand ConnectCurrentDeviceCommand { get; private set; }

        private void ExecuteConnectCurrentDeviceCommand()
        {
            LoginCurrentDevice("ConnectCurrentDeviceCommand");
        }

        /// <summary>
        /// Enabled for an attached current device that is not yet connected. LoginCurrentDevice
        /// still rechecks the state and the online status.
        /// </summary>
        private bool CanExecuteConnectCurrentDeviceCommand()
        {
            return (CurrentDevice != null && !CurrentDevice.IsConnected && CurrentDevice.IsAttached);
        }
        #endregion
        
        #region Switch Device Command

        public ICommand LaunchDeviceSwitchWizardCommand { get; private set; }

        /// <summary>
        /// The prompt manager checks the device-switch policy again, so a direct execute does
        /// nothing when switching is disabled.
        /// </summary>
        private void ExecuteLaunchDeviceSwitchWizardCommand()
        {
            PromptManager.LaunchDeviceSwitchWizard();
        }

        private bool CanExecuteLaunchDeviceSwitchWizardCommand()
        {            
            return DesktopInactive;
        }
        #endregion
        
        #region Add Bluetooth Command

        public ICommand LaunchAddBluetoothCommand { get; private set; }

        /// <summary>
        /// Passes the main window's native handle to the device manager's Bluetooth configuration.
        /// The command is enabled only while the manager reports that capability enabled.
        /// </summary>
        private void ExecuteLaunchAddBluetoothCommand()
        {
            InternalDeviceManager.ConfigureCapability(DeviceManagerCapability.BluetoothConnectivity, new WindowInteropHelper(Application.Current.MainWindow).Handle);
        }

        private bool CanExecuteLaunchAddBluetoothCommand()
        {
            return InternalDeviceManager.GetCapabilityEnabled(DeviceManagerCapability.BluetoothConnectivity);
        }
        #endregion

        #region ForgetDevice Command

        public ICommand ForgetDeviceCommand { get; private set; }
        /// <summary>
        /// Removes the current device after the user confirms. ForgettingDevice is held while the
        /// dialog is open, so other operations wait. A confirmed forget clears the current device
        /// without a login, drops the device from the menu, the device manager, the known list and
        /// the policy history, and deletes its PIN-named configuration section.
        /// </summary>
        private void ExecuteForgetDeviceCommand()
        {
            if (_currentDevice == null)
            {
                LogService.Logger.InfoFormat("[ForgetCurrentDevice] Current device is null.");
                return;
            }

            if (State != DeviceControllerState.Inactive)
            {
                LogService.Logger.ErrorFormat("[ForgetCurrentDevice] Current Invalid state.");
                return;
            }
            
            // Cancel restores Inactive right away. The confirmed path restores it only after all
            // cleanup.
            State = DeviceControllerState.ForgettingDevice;
            
            LogService.Logger.InfoFormat("[ForgetCurrentDevice] Forget device {0}.", _currentDevice);
            DialogButton[] buttons = new []{ new DialogButton(Language.Forget, MessageBoxResult.OK), 
                                            new DialogButton(Language.Cancel, MessageBoxResult.Cancel) };

            if ((MessageBoxResult)MessageDialogBox.ShowMessage(CalneVio.Common.Resources.Language.ProductName, string.Format(Language.ForgetDeviceHeader,_currentDevice.FriendlyName),
                                                                                  Language.ForgetDevicePrompt, MessageBoxImage.Question, buttons) == MessageBoxResult.Cancel)
            {
                LogService.Logger.InfoFormat("[ForgetCurrentDevice] Forget device cancelled.");
                State = DeviceControllerState.Inactive;
                return;
            }
            
            // Kept because InternalChangeCurrentDevice(null, false) clears _currentDevice.
            IDevice device = _currentDevice;
            
            InternalChangeCurrentDevice(null, false);
            RemoveDevice(device);

            IDevice defaultDevice = null;
            List<object> tmpmenues = new List<object>(DeviceMenuRegion.Views);

            foreach (object mi in tmpmenues)
            {
                MenuItem item = mi as MenuItem;
                if (item == null)
                    continue;

                IDevice curDevice = item.DataContext as IDevice;
                if (curDevice == null)
                    continue;

                defaultDevice = curDevice;
            }
            
            InternalDeviceManager.ForgetDevice(device);

            _knownDevices.Remove(device);
            
            InternalCommands.ForgetDeviceCommand.Execute(device);

            // Preconfigured policy settings applied to this device are forgotten too, so they can
            // be applied again if the device returns.
            _policyManager.ResetPreconfiguredSettingsHistory(device);

            // Remove the device specific settings
            ConfigurationService configurationService = Resolver.Resolve<ConfigurationService>();
            // Per-device data such as last sync time, cached update version and wizard flags live
            // in this PIN-named section, and all of it goes together.
            configurationService.ConfigurationManager.DeviceConfiguration.RemoveSection(device.PIN.ToString());
            configurationService.SaveConfiguration();

            // Inactive must come first, because a change with setup logs in only from Inactive.
            State = DeviceControllerState.Inactive;
            InternalChangeCurrentDevice(defaultDevice, true);
        }

        private bool CanExecuteForgetDeviceCommand()
        {
            return DesktopInactive && CurrentDevice != null && !CurrentDevice.IsBusy;
        }
        #endregion
        
        #region Device Support Command

        public ICommand DeviceSupportCommand { get; private set; }

        /// <summary>
        /// Shows the support tools window while holding device management control. If control
        /// cannot be acquired because the state is not Inactive, nothing is shown. Releasing
        /// control afterwards with no new device tries to log the current device in again.
        /// </summary>
        internal void ExecuteDeviceSupport()
        {
            try
            {
                AcquireDeviceManagementControl();
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("ExecuteDeviceSupport-AcquireDeviceManagementControl failed.", ex);
                return;
            }

            var viewModel = new DeviceSupportViewModel();
            var view = new DeviceSupportView(viewModel);
            view.ShowModalWindow();

            ReleaseDeviceManagementControl(null);
        }

        /// <summary>
        /// Enabled while idle with no current device, or with an idle current device of the one
        /// device class this allows.
        /// </summary>
        internal bool CanExecuteDeviceSupport()
        {
            // Support tools are allowed with no device at all, or with an idle GallaVia-class
            // device.
            return DesktopInactive && (CurrentDevice == null || (!CurrentDevice.IsBusy && CurrentDevice.DeviceClass == CalneVio.Services.Device.DeviceClassType.GallaVia));
        }
        #endregion
        
        #region Application Exit Command

        /// <summary>
        /// Marks the application as exiting. From Inactive the state moves straight to Exiting. If
        /// an operation is running, the State setter turns its final return to Inactive into
        /// Exiting.
        /// </summary>
        protected void ApplicationExitingCommand(VoidType data)
        {    
            LogService.Logger.InfoFormat("Desktop Exiting.  State: {0}", State);
            _isExiting = true;

            if (State == DeviceControllerState.Inactive)
            {
                State = DeviceControllerState.Exiting;
            }

            // Stopping the manager comes before clearing the loader target. Clearing the target
            // invalidates any session, which waits for a running check task to end.
            InternalDeviceManager.Stop();

            DeviceLoader.UpdateDevice(null);
        }
        #endregion

        #region Application Dispose Command
        
        /// <summary>
        /// Disposes the concrete device manager through IDisposable.
        /// </summary>
        protected void ApplicationDisposeCommand(VoidType data)
        {
            ((IDisposable)InternalDeviceManager).Dispose();
        }
        #endregion

        #region Update Policy Command

        private void ExecutePolicyChangedHandler()
        {
            // Queued, because the policy command may fire on the policy service thread.
            UIActionBeginInvoke(() => CheckITPolicy());
        }
        #endregion

        #region Device (Menu) Command

        /// <summary>
        /// Gets the Device Menu Command
        /// </summary>
        public MainNavigationCommand ShowSummaryViewCommand { get; private set; }
        #endregion
        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles attribute changes of any known device. The prompt manager first closes dialogs
        /// that the change answers, and its false result, given when a USB-required dialog for this
        /// device was closed, ends handling.
        /// </summary>
        private void DeviceAttributesChangedEventHandler(CalneVio.Services.Device.Events.IDeviceAttributeChangedEventData data)
        {
            LogService.Logger.InfoFormat("[DeviceAttributesChangedEventHandler] DeviceState: {0}.", GetDeviceLogState(data.Device));

            if (!PromptManager.HandleDeviceTransportUpdate(data.Device))
            {
                return;
            }

            // If we're not the current device, something has changed on an inactive device which
            // may or may not result in the device being connected. In this case we just need to
            // ensure we're tracking the changes and whether we should display device detected
            // messages to the user
            if (!data.Device.Equals(CurrentDevice))
            {
                // A transport change on another device is treated like a new connection. It is
                // ignored while busy or when the device lacks USB. It becomes an automatic switch
                // when there is no attached current device, and a switch prompt otherwise.
                if (data.ChangedAttribute == DeviceAttributeChangeItem.Transport)
                {
                    if (!DesktopInactive)
                    {
                        LogService.Logger.InfoFormat("DeviceAttributesChangedEventHandler.  Ignore due to State: {0} Device:{1}", State, GetDeviceLogState(CurrentDevice));
                        return;
                    }

                    if (!data.Device.TransportSupported(TransportType.USB))
                    {
                        return;
                    }

                    if (CurrentDevice == null || !CurrentDevice.IsAttached)
                    {
                        ChangeCurrentDevice(data.Device);
                        return;
                    }

                    LogService.Logger.InfoFormat("Current device not busy.  Prompt user to switch");
                    PromptResult? result = PromptManager.PromptDeviceDetected(data.Device);
                    if (result == null)
                    {
                        // Device or CurrentDevice has been disconnected.
                        return;
                    }

                    if (result == PromptResult.Yes && result != null)
                    {
                        ChangeCurrentDevice(data.Device);
                    }

                    return;
                } 
            }

            // A) We can receive a device transport changed event only if the current device
            // restarts in appload mode and connects back to the application.
            if (data.Device.Equals(CurrentDevice))
            {
                LogService.Logger.InfoFormat("[DeviceAttributesChangedEventHandler] DeviceState: {0}.", GetDeviceLogState(data.Device));

                // For the current device: a transport change refreshes the commands and the
                // transport icon and, when idle, logs in a USB-capable offline device. A
                // PropertyManager change re-raises CurrentDevice. A State change refreshes the
                // status bar and, if the device went offline, clears its update-check flag and
                // manual update.
                if (data.ChangedAttribute == DeviceAttributeChangeItem.Transport)
                {
                    UpdateCommonDesktopApplication();
                    OnPropertyChanged("TransportModeImage");

                    if (State != DeviceControllerState.Inactive)
                    {
                        LogService.Logger.InfoFormat("DeviceAttributesChangedEventHandler.  Ignore due to state: {0}", State);
                        return;
                    }

                    if (!CurrentDevice.TransportSupported(TransportType.USB))
                    {
                        return;
                    }

                    if (!CurrentDevice.IsOnline)
                    {
                        LoginCurrentDevice("DeviceAttributesChangedEventHandler-Transport");
                    }
                }
                else if (data.ChangedAttribute == DeviceAttributeChangeItem.PropertyManager)
                {
                    OnPropertyChanged("CurrentDevice");
                }
                else if (data.ChangedAttribute == DeviceAttributeChangeItem.State)
                {
                    SetStatusBarContent();
                    UpdateCommonDesktopApplication();
                    
                    // When our device goes inoperative or offline, prevent exposure of desktop software update menu.
                    if (!CurrentDevice.IsOnline)
                    {
                        CurrentDevice.DeviceUpdateChecked = false;
                        DeviceLoader.ManualDeviceUpdateEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the device to the menu and lets the prompt manager close detection dialogs that
        /// this connection answers. It then decides whether to log in, switch or ask. Nothing more
        /// happens while the state is not Inactive or an attached current device is busy.
        /// </summary>
        private void DeviceConnectedEventHandler(IDevice device)
        {
            LogService.Logger.InfoFormat("DeviceConnectedEventHandler.  Device: {0} Transport: {1}", GetDeviceLogId(device), device.DefaultTransport);

            // AddNewDevice can modify the known devices list (data bind update from constructor)
            // handle other stuff separately, remove access to device manager notified list
            AddNewDevice(device);

            if (device.Equals(CurrentDevice))
            {
                UpdateCommonDesktopApplication();
                OnPropertyChanged("TransportModeImage");
            }
            
            PromptManager.HandleDeviceConnected(device);

            if (State != DeviceControllerState.Inactive)
            {
                LogService.Logger.InfoFormat("DeviceConnectedEventHandler.  Ignore due to state: {0}", State);
                return;
            }

            if (CurrentDevice != null && CurrentDevice.IsAttached && CurrentDevice.IsBusy)
            {
                LogService.Logger.InfoFormat("DeviceConnectedEventHandler.  Ignore due to device state: {0}", CurrentDevice);
                return;
            }
            
            // A Bluetooth connection is confirmed with its own prompt when the
            // ShowBluetoothConnectionPrompt option, default true, is on. Any answer other than No
            // also counts as consent to switch, so detectedByBluetooth suppresses the second
            // switch prompt below.
            bool detectedByBluetooth = false;
            
            ConfigurationManager config = Resolver.Resolve<ConfigurationService>().ConfigurationManager;
            ConfigurationSection configSection = config.LoadOrCreateConfigurationSection(config.UserConfiguration, "ApplicationOptions");
            ConfigurationSetting bluetoothConnectionSetting = config.LoadOrCreateConfigurationSetting(configSection, "ShowBluetoothConnectionPrompt", true);
            
            if (device.DefaultTransport == TransportType.Bluetooth && 
                bluetoothConnectionSetting.GetValue<bool>(true))
            {
                detectedByBluetooth = true;

                PromptResult? result = PromptManager.PromptBluetoothDeviceDetected(device);
                if (result == null)
                {
                    // Device has been disconnected.
                    return;
                }

                LogService.Logger.InfoFormat("PromptBluetoothDeviceDetected Result: {0}", result);
                
                if (result == PromptResult.No && result != null)
                {
                    LogService.Logger.InfoFormat("User refused bluetooth connection.");
                    return;
                }
            } 
            
            // A reconnecting current device is simply logged in. A missing or detached current
            // device is replaced without asking.
            if (device.Equals(CurrentDevice))
            {
                LoginCurrentDevice("DeviceConnectedEventHandler");
                return;
            }

            if (CurrentDevice == null || !CurrentDevice.IsAttached)
            {
                LogService.Logger.InfoFormat("Current Device not attached.  Automatically switching to newly connected device");
                ChangeCurrentDevice(device);
                return;
            }

            // Prompt to change.
            if (!detectedByBluetooth)
            {
                LogService.Logger.InfoFormat("Current device not busy.  Prompt user to switch");
                PromptResult? result = PromptManager.PromptDeviceDetected(device);
                if (result == null)
                {
                    // Device or CurrentDevice has been disconnected.
                    return;
                }

                if (result == PromptResult.No && result != null)
                {
                    LogService.Logger.InfoFormat("User refused inactive device change");
                    return;
                }
            }

            // Reached after a non-Bluetooth switch prompt that was not refused, or after a
            // Bluetooth prompt that was accepted.
            ChangeCurrentDevice(device);
        }

        /// <summary>
        /// The device menu is refreshed for every disconnect, because attached devices are listed
        /// before detached ones. Configuration dialogs are cancelled, wizard windows closed, and
        /// commands and the transport icon refreshed only for the current device.
        /// </summary>
        private void DeviceDisconnectedEventHandler(IDevice device)
        {
            // Update Device Switch Menu.
            UpdateDeviceMenu();

            // Only the current device needs its dialogs and wizards dismissed.
            if (!device.Equals(CurrentDevice))
            {
                return;
            }

            PromptManager.HandleDeviceDisconnected(device);

            UpdateCommonDesktopApplication();
            OnPropertyChanged("TransportModeImage");
        }

        /// <summary>
        /// Handles a device that has been replaced by another device object. For the current device
        /// the switch happens at once when idle. Otherwise it is stored and replayed by the State
        /// setter on the next return to Inactive. The switch runs before the removal, so the check
        /// mark and subscriptions leave the original device first.
        /// </summary>
        private void DeviceTransitionEventHandler(CalneVio.Services.DeviceManager.IDeviceTransitionEventData eventData)
        {
            if (eventData.OriginalDevice.Equals(CurrentDevice))
            {
                if (State == DeviceControllerState.Inactive)
                {
                    ChangeCurrentDevice(eventData.NewDevice);
                    RemoveDevice(eventData.OriginalDevice);
                }
                else
                {
                    PendingDeviceTransition = eventData;
                }
            }
            else 
            {
                // A transition of any other device only drops the original from the known list and
                // the menu.
                RemoveDevice(eventData.OriginalDevice);
            }
        }

        /// <summary>
        /// Ignored for other devices and while an operation is running.
        /// </summary>
        private void DeviceInoperativeUpdateEventHandler(IDevice device)
        {
            // Retry the login of the current device once it reports an inoperative update.
            if (!device.Equals(CurrentDevice) || (State != DeviceControllerState.Inactive))
            {
                return;
            }

            LoginCurrentDevice("DeviceInoperativeUpdateEventHandler");
        }

        /// <summary>
        /// Runs when the device manager reports that it has started. When Bluetooth is supported,
        /// the EnableBluetoothIfSupported user option, default true, is switched to false and saved
        /// the first time, and the Add Bluetooth tools item is added on every reported start.
        /// </summary>
        private void DeviceManagerStartedEventHandler(bool started)
        {
            if (!started)
            {
                return;
            }

            if (InternalDeviceManager.IsCapabilitySupported(DeviceManagerCapability.BluetoothConnectivity))
            {
                ConfigurationManager config = Resolver.Resolve<ConfigurationService>().ConfigurationManager;		
                ConfigurationSection appConfigSection = config.LoadOrCreateConfigurationSection(config.UserConfiguration, "ApplicationOptions");
                ConfigurationSetting enableBluetooth = config.LoadOrCreateConfigurationSetting(appConfigSection, "EnableBluetoothIfSupported", true);

                if (enableBluetooth.GetValue<bool>())
                {
                    enableBluetooth.SetValue<bool>(false);
                    ConfigurationService service = App.Resolver.Resolve<ConfigurationService>();
                    service.SaveConfiguration();
                }

                AddBluetoothMenuItem();
            }
        }

        /// <summary>
        /// The device manager starts once the application is initialized, and it receives the main
        /// window's native handle.
        /// </summary>
        private void ApplicationInitializedHandler(VoidType data)
        {
            InternalDeviceManager.Start(new WindowInteropHelper(Application.Current.MainWindow).Handle);
        }
        #endregion

        #region Logging Helper
        
        /// <summary>
        /// The log helpers return the text null for a missing device, so log calls need no null
        /// checks of their own.
        /// </summary>
        private string GetDeviceLogId(IDevice device)
        {
            if(device == null)
            {
                return "null";
            }

            return device.ToString();
        }

        private string GetDeviceLogState(IDevice device)
        {
            if (device == null)
            {
                return "null";
            }

            return string.Format("Device: {0} Attached: {1} Inoperative: {2} State: {3} DefaultTransport: {4}",
                                  device, device.IsAttached, device.Inoperative, device.State, device.DefaultTransport);
        }
        #endregion
        
        #region Menu Helper

        /// <summary>
        /// Plain menu item bound to a command. It is used for fixed entries such as forget device
        /// and support tools.
        /// </summary>
        MenuItem CreateMenuItem(string text, ICommand cmd)
        {
            MenuItem deviceSwitchItem = new MenuItem();
            deviceSwitchItem.Header = text;
            deviceSwitchItem.Command = cmd;
            return deviceSwitchItem;
        }

        /// <summary>
        /// Queues a search for the first menu item in the region whose Header string equals the
        /// given text, then sets its visibility. Items with non-string headers never match, and
        /// when no item matches nothing changes.
        /// </summary>
        private  void ShowMenuItem(IRegion region, string menuHeader, bool show)
        {
            if (region == null || string.IsNullOrEmpty(menuHeader))
            {
                return;
            }

            UIActionBeginInvoke(() => 
            {
                MenuItem menuItem = null;
                List<object> tmpmenues = new List<object>(region.Views);
                for (int i = 0; i < tmpmenues.Count; i++)
                {
                    MenuItem miCur = tmpmenues[i] as MenuItem;
                    if (miCur != null && miCur.Header as string == menuHeader)
                    {
                        menuItem = miCur;
                        break;
                    }
                }
                    
                if (menuItem == null)
                {
                    return;
                }

                menuItem.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            });       
        }

        /// <summary>
        /// Finds the item that UpdateDeviceMenu built for a device: an item of exactly type
        /// MenuItem whose DataContext is a DeviceMenuViewModel for that device. Fixed items and
        /// separators never match, and the result is null when the device has no entry.
        /// </summary>
        private MenuItem findDeviceMenuItem(IDevice device)
        {
            object curitem = null;

            List<object> tmpmenus = new List<object>(DeviceMenuRegion.Views);
            curitem = tmpmenus.Find(delegate(object m){
                    MenuItem item = m as MenuItem;
                        if (item == null)
                    return false;

                    DeviceMenuViewModel viewModel = item.DataContext as DeviceMenuViewModel;
                        if (viewModel == null)
                            return false;

                    return (m.GetType() == typeof(MenuItem) && device.Equals(viewModel.Device));

                } );
                
            if(curitem == null) return null;
            return curitem as MenuItem;
        }

        /// <summary>
        /// Adds a device to the known list once, as decided by Equals, and puts the device
        /// separator into the menu with the first device. The menu is refreshed even for a
        /// duplicate, so attach changes show up. Region errors are logged and swallowed.
        /// </summary>
        private void AddNewDevice(IDevice device)
        {
            IDevice d = null;
            try
            {
                d = _knownDevices.Find((c) => c.Equals(device));
                if (d == null)
                {
                    if (_knownDevices.Count == 0)
                    {
                        DeviceMenuRegion.Add(deviceSeparator, 120);
                    }

                    _knownDevices.Add(device);
                }
                
                UpdateDeviceMenu();
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("Problem during device menu region registration", ex);
            }
        }

        /// <summary>
        /// Unknown devices are ignored. The separator leaves the menu with the last known device.
        /// The menu is rebuilt only when the device had its own menu item.
        /// </summary>
        private void RemoveDevice(IDevice device)
        {
            IDevice d = _knownDevices.Find((c) => c.Equals(device));
            if (d == null)
            {
                return;
            }

            _knownDevices.Remove(device);
            if (_knownDevices.Count == 0)
            {
                DeviceMenuRegion.Remove(deviceSeparator);
            }

            MenuItem mi = findDeviceMenuItem(device);
            if (mi != null)
            {
                DeviceMenuRegion.Remove(mi);
                UpdateDeviceMenu();
            }
        }

        /// <summary>
        /// Sorts by TimeLastContact in descending order. Negating CompareTo puts the most recently
        /// contacted device first.
        /// </summary>
        public class DeviceLastContactSorter : IComparer<IDevice>
        {
            #region IComparer<IDevice> Members

            public int Compare(IDevice obj1, IDevice obj2)
            {
                return obj1.TimeLastContact.CompareTo(obj2.TimeLastContact) * -1;
            }
            #endregion
        }

        #region Helper class
        /// <summary>
        /// Pairs a menu item with its own separator so callers can add both and toggle their
        /// visibility together.
        /// </summary>
        public class SeparatedMenuItem
        {
            public SeparatedMenuItem(string text, ICommand command)
            {
                MenuItem = new MenuItem() { Header = text, Command = command };
                AttachedSeparator = new Separator();
            }

            public MenuItem MenuItem { get; private set; }
            public Separator AttachedSeparator { get; private set; }
        }
        
        /// <summary>
        /// Last applied IT policy values. All flags start true, matching the defaults in
        /// CheckITPolicy, so the first check changes nothing when the policy leaves them unset.
        /// </summary>
        private class ShellITPolicy
        {
            public ShellITPolicy()
            {
                DeviceSwitchEnabled = true;
                DeviceUpdateEnabled = true;
                DesktopUpdateEnabled = true;
                LastITAdminPrompt = null;
                DevicePolicyWebSLEnabled = true;
            }

            public bool DeviceSwitchEnabled { get; set; }

            public bool DeviceUpdateEnabled { get; set; }

            public bool DesktopUpdateEnabled { get; set; }

            public string LastITAdminPrompt { get; set; }

            public bool DevicePolicyWebSLEnabled { get; set; }

            /// <summary>
            /// Null means the policy does not set the item, so the caller's default applies.
            /// </summary>
            public static bool ToBool(bool? value, bool defaultValue)
            {
                return value ?? defaultValue;
            }
        }

        /// <summary>
        /// Builds a device menu header from two bound values, the friendly name and the order
        /// number, and formats them through Language.DeviceMenuItemHeader with the number as
        /// argument 0 and the name as argument 1. Any other number of values yields null.
        /// </summary>
        internal class MenuNumberAccessKeyConvertor : IMultiValueConverter
        {

            public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {

                if (values.Length != 2)
                    return null;

                string name = values[0] as string;
                // Unboxing requires the order to arrive as a boxed ushort, which
                // DeviceMenuViewModel.Order supplies.
                ushort i = (ushort)values[1];
                return string.Format(Language.DeviceMenuItemHeader, i, name);
            }

            public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

       /// <summary>
       /// Returns a 16x16 image for a device's default transport. The device comes from the
       /// converter parameter and must be the concrete Device type. The bound value only triggers a
       /// new conversion when DefaultTransport changes. Transports other than Bluetooth and USB
       /// give no icon.
       /// </summary>
       internal class MenuTransportImageConvertor : IValueConverter
        {

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {

                IDevice d = parameter as CalneVio.Services.DeviceManager.Device;
                if (d == null)
                    return null;
                Uri uri = null;
                switch (d.DefaultTransport)
                {
                    case TransportType.Bluetooth:
                        uri = new Uri("pack://application:,,,/CalneVio;Component/Resources/bluetooth_16x16.png");
                        break;
                    case TransportType.USB:
                        uri = new Uri("pack://application:,,,/CalneVio;Component/Resources/usb_16x16.png");
                        break;
                    default:
                        return null;
                }

                BitmapImage bi = new BitmapImage(uri);

                Image image = new Image();
                image.Source = bi;
                image.Width = 16;
                image.Height = 16;

                return image;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Data context of a per-device menu item: the device and its one-based position. The
        /// position feeds the header number and raises a notification when it changes.
        /// </summary>
        public class DeviceMenuViewModel : ViewModelBase
        {
            public DeviceMenuViewModel(IDevice device, ushort order)
            {
                _device = device;
                _order = order;
            }

            public IDevice Device
            {
                get { return _device; }
            }

            public ushort Order
            {
                get
                {
                    return _order;
                }

                set
                {
                    _order = value;
                    OnPropertyChanged("Order");
                }
            }

            IDevice _device;
            ushort _order;
        }

        /// <summary>
        /// Rebuilds the per-device menu entries. Every attached device is listed, and when fewer
        /// than three are attached, the most recently contacted detached devices fill up to three
        /// entries. Example: one attached and four detached devices give the attached one plus the
        /// two newest detached ones.
        /// </summary>
        private void UpdateDeviceMenu()
        {
            List<IDevice> attachedDevices = new List<IDevice>();
            List<IDevice> detachedDevices = new List<IDevice>();
            foreach (IDevice d in _knownDevices)
            {
                if (d.IsAttached == true)
                {
                    attachedDevices.Add(d);
                    continue;
                }

                detachedDevices.Add(d);
            }

            if (attachedDevices.Count < 3)
            {
                detachedDevices.Sort(new DeviceLastContactSorter());
                foreach (IDevice d in detachedDevices)
                {
                    attachedDevices.Add(d);
                    if (attachedDevices.Count >= 3)
                    {
                        break;
                    }
                }
             }

            // Kept items are renumbered from 1 in region order, and new items continue the count.
            // The region priority is 120 plus the number, which places device entries after the
            // separator at 120.
            ushort order = 1;

            List<object> remove = new List<object>();
            List<object> tmpmenus = new List<object>(DeviceMenuRegion.Views);
            foreach (object m in tmpmenus)
            {
                MenuItem miCur = m as MenuItem;
                if (miCur == null)
                    continue;
                
                DeviceMenuViewModel vm = miCur.DataContext as DeviceMenuViewModel;
                if (vm == null)
                    continue;

                if (!attachedDevices.Contains(vm.Device))
                {
                    // update: remove it. remove might causes issue if it being called for data bind update during ui render.
                    remove.Add(m);

                } else {
                    // update order number only.
                    if (vm.Order != order)
                    {
                        // Only a changed number is written, so an unchanged item raises no
                        // notification.
                        vm.Order = order;
                        DependencyObject obj = m as DependencyObject;
                        if (obj != null)
                            Sequence.SetPriority(obj, 120 + order);
                    }

                    order++;
                }
            }

            // remove items
            foreach(object m in remove)
               DeviceMenuRegion.Remove(m);         
           
            
            // add items
            foreach (IDevice d in attachedDevices)
            {
                MenuItem item =  findDeviceMenuItem(d);
                if (item == null)
                {
                    // The header is a MultiBinding of the view model's Device.FriendlyName and
                    // Order, so renames and renumbering update the text. The icon binds the
                    // device's DefaultTransport directly, with the device passed as the converter
                    // parameter.
                    MenuItem mi = new MenuItem();
                    DeviceMenuViewModel viewmodel = new DeviceMenuViewModel(d, order);
                    mi.Command = CreateSelectDeviceCommand(d);
                    {
                        MultiBinding multi = new MultiBinding();
                        multi.Converter = new MenuNumberAccessKeyConvertor();
                        multi.Bindings.Add(new Binding("Device.FriendlyName"));
                        multi.Bindings.Add(new Binding("Order"));
                        mi.SetBinding(HeaderedItemsControl.HeaderProperty, multi);
                    }

                    {
                        Binding binding = new Binding("DefaultTransport");
                        binding.Source = viewmodel.Device;
                        binding.ConverterParameter = viewmodel.Device;
                        binding.Converter = new MenuTransportImageConvertor();
                        mi.SetBinding(MenuItem.IconProperty, binding);
                    }
                    mi.DataContext = viewmodel;
                    DeviceMenuRegion.Add(mi, 120 + order);
                    order++;
                }
            }
        }

        /// <summary>
        /// Adds the Add Bluetooth item at priority 14 of the tools menu. Its command is enabled
        /// only while the capability is enabled.
        /// </summary>
        private void AddBluetoothMenuItem()
        {
            MenuItem deviceAddBluetoothItem = new MenuItem();
            deviceAddBluetoothItem.Header = Language.AddBluetoothDevice;
            deviceAddBluetoothItem.Command = LaunchAddBluetoothCommand;
                    
            ToolsMenuRegion.Add(deviceAddBluetoothItem, 14);
        }
        #endregion

        #endregion

        #region IDesktopDeviceManagement Members

        /// <summary>
        /// Enters ControlAcquired so that the caller, such as the wizards and the support window
        /// here, can work with the device alone. Throws InvalidOperationException unless the state
        /// is Inactive, and the callers in this class catch it and abandon their action. Must be
        /// paired with ReleaseDeviceManagementControl.
        /// </summary>
        public void AcquireDeviceManagementControl()
        {
            LogService.Logger.InfoFormat("AcquireDeviceControlCommand Executed");
            if (State != DeviceControllerState.Inactive)
            {
                LogService.Logger.ErrorFormat("Device Controller in invalid state.  State:{0}", State);
                throw new InvalidOperationException("Device Controller in invalid state");
            }
            
            State = DeviceControllerState.ControlAcquired;
        }

        /// <summary>
        /// Logs a device into the Device Management Service
        /// </summary>
        /// <param name="device">Device to login.</param>
        public void DeviceLogin(object device)
        {
            // Objects other than the concrete Device type are ignored. Connection failures are
            // logged and rethrown to the caller.
            CalneVio.Services.DeviceManager.Device d = device as CalneVio.Services.DeviceManager.Device;
            try
            {
                if (d != null)
                { 
                    d.Connect(false);
                }
            }
            catch (DeviceConnectionException ex)
            {
                LogService.Logger.Error("Device Connect failed", ex);
                throw;
            }
        }

        /// <summary>
        /// Logs a Device out of the Device Management Service
        /// </summary>
        /// <param name="device">Device to logout.</param>
        public void DeviceLogout(object device)
        {
            // Objects other than the concrete Device type are ignored.
            CalneVio.Services.DeviceManager.Device d = device as CalneVio.Services.DeviceManager.Device;
            if (d != null)
            { 
                d.Disconnect();
            }
        }

        /// <summary>
        /// Sets the device as the current active device.
        /// </summary>
        /// <param name="device"></param>
        public void SetDesktopCurrentDevice(object device)
        {
            // An object that is not an IDevice becomes null, which clears the current device.
            ChangeCurrentDevice(device as IDevice);
        }

        /// <summary>
        /// Ends ControlAcquired and throws InvalidOperationException if control is not held. The
        /// device used is the given one, or the current device when the argument is null or not an
        /// IDevice. State returns to Inactive first, so that a switch to a different device, or a
        /// login of the current one, can run.
        /// </summary>
        public void ReleaseDeviceManagementControl(object newActiveDevice)
        {    
            LogService.Logger.InfoFormat("ReleaseDeviceManagementControl Executed");

            if (State != DeviceControllerState.ControlAcquired)
            {
                LogService.Logger.Error("Device management control not acquired");
                throw new InvalidOperationException("Device management control not acquired");
            }
            
            IDevice d = newActiveDevice as IDevice ?? CurrentDevice;
            State = DeviceControllerState.Inactive;
            if (d != null && !d.Equals(CurrentDevice))
            {
                ChangeCurrentDevice(d);
                return;
            }

            LoginCurrentDevice("ReleaseDeviceManagementControl");
        }

        #endregion

        #region View Prompt Helpers

        /// <summary>
        /// Owns the dialogs and wizards that the controller shows. It remembers the open
        /// device-detected, Bluetooth-detected and USB-required dialogs so that device events can
        /// close them, and it resets the controller to Inactive when it closes one.
        /// </summary>
        private class ViewPromptManager
        {
            public ViewPromptManager(MyGallaViaViewModel viewModel)
            {
                MainViewModel = viewModel;
            }

            /// <summary>
            /// Called on each attribute change. Devices without USB transport pass straight
            /// through. For a USB-capable device, an open USB-required dialog for it is closed and
            /// false is returned so the caller stops, while an open Bluetooth-detected dialog for
            /// it is closed and handling continues.
            /// </summary>
            public bool HandleDeviceTransportUpdate(IDevice device)
            {
                if (!device.TransportSupported(TransportType.USB))
                {
                    return true;
                }

                if (NewDeviceUsbRequiredViewModel != null && NewDeviceUsbRequiredViewModel.Device.Equals(device))
                {
                    NewDeviceUsbRequiredViewModel.CloseView();
                    MainViewModel.State = DeviceControllerState.Inactive;
                    return false;
                }

                if (BluetoothDeviceDetectedViewModel != null && BluetoothDeviceDetectedViewModel.Device.Equals(device))
                {
                    BluetoothDeviceDetectedViewModel.CloseView();
                    MainViewModel.State = DeviceControllerState.Inactive;
                }

                return true;
            }

            /// <summary>
            /// When the current device connects, any open Bluetooth-detected or device-detected
            /// dialog is closed. Resetting State here makes DialogPrompt return null to the code
            /// that opened the dialog.
            /// </summary>
            public void HandleDeviceConnected(IDevice device)
            {
                if (!device.Equals(MainViewModel.CurrentDevice))
                {
                    return;
                }

                if (BluetoothDeviceDetectedViewModel != null)
                {
                    BluetoothDeviceDetectedViewModel.CloseView();
                    MainViewModel.State = DeviceControllerState.Inactive;
                }

                if (DeviceDetectedViewModel != null)
                {
                    DeviceDetectedViewModel.CloseView();
                    MainViewModel.State = DeviceControllerState.Inactive;
                }
            }

            /// <summary>
            /// Only for the current device: cancels configuration work through a ConfigurationEvent
            /// and closes any wizard window.
            /// </summary>
            public void HandleDeviceDisconnected(IDevice device)
            {
                if (!device.Equals(MainViewModel.CurrentDevice))
                {
                    return;
                }

                IEventAggregator eventAggregator = MainViewModel.Resolver.Resolve<IEventAggregator>();
                eventAggregator.GetEvent<ConfigurationEvent>().Publish(new ConfigurationActionEventArgs(ConfigurationAction.Cancel));

                CalneVio.Shell.Commands.ApplicationCommands.CloseWizardWindow.Execute(null);
            }

            /// <summary>
            /// Shows a blocking dialog and maps its result. State is WaitingForUserInput while the
            /// dialog is open.
            /// </summary>
            private PromptResult? DialogPrompt(DesktopDialogViewModel viewModel)
            {
                MainViewModel.State = DeviceControllerState.WaitingForUserInput;

                object result = MainViewModel.Resolver.Resolve<DialogMessageNotifier>().RaiseDesktopDialog(viewModel);
                ((DisposableBase)viewModel).Dispose();

                // The dialog was closed by someone else who already reset the state.
                if (MainViewModel.State == DeviceControllerState.Inactive)
                {
                    return null;
                }

                MainViewModel.State = DeviceControllerState.Inactive;

                if (result == null)
                {
                    return null;
                }

                return (PromptResult)result;
            }

            public PromptResult? PromptDeviceDetected(IDevice device)
            {
                // The view model is kept while the dialog is open, so that HandleDeviceConnected
                // can close it, and is cleared afterwards.
                DeviceDetectedViewModel = new DeviceDetectedViewModel(device, MainViewModel.GetTransportModeImage(device.DefaultTransport));
                PromptResult? result = DialogPrompt(DeviceDetectedViewModel);
                DeviceDetectedViewModel = null;
                return result;
            }

            public PromptResult? PromptBluetoothDeviceDetected(IDevice device)
            {
                LogService.Logger.InfoFormat("DeviceConnectedEventHandler displaying bluetooth device detected dialog.");

                // Kept for the same reason, so that connection and transport events can close this
                // dialog.
                BluetoothDeviceDetectedViewModel = new BluetoothDeviceAttachedViewModel(device);
                PromptResult? result = DialogPrompt(BluetoothDeviceDetectedViewModel);
                BluetoothDeviceDetectedViewModel = null;
                return result;
            }

            public PromptResult? PromptDeviceSetupRequired(IDevice device)
            {
                LogService.Logger.InfoFormat("Displaying PromptDeviceSetupRequiredViewModeld dialog.");
                return DialogPrompt(new DeviceSetupRequiredViewModel(device));
            }

            public PromptResult? PromptDeviceConnectionFailed(IDevice device)
            {
                LogService.Logger.InfoFormat("PromptDeviceLoginFailed. Device: {0}", MainViewModel.GetDeviceLogId(device));
                return DialogPrompt(new DeadDeviceHandlerViewModel(device));
            }

            public PromptResult? PromptBrickedDeviceRecoveryWarning(IDevice device)
            {
                LogService.Logger.InfoFormat("PromptBrickedDeviceRecoveryWarning. Device: {0}", MainViewModel.GetDeviceLogId(device));
                return DialogPrompt(new ConfirmDeviceRecoveryHandlerViewModel(device));
            }

            public PromptResult? PromptPeripheralDetected(IDevice device)
            {
                return DialogPrompt(new PeripheralDeviceViewModel(device));
            }

            public PromptResult? PromptDesktopUpdateRequired(IDevice device, bool newDesktopSoftwareRequired)
            {
                return DialogPrompt(new DesktopUpdateRequiredViewModel(device, newDesktopSoftwareRequired));
            }

            /// <summary>
            /// The answer is discarded. This view model receives the device manager rather than the
            /// device.
            /// </summary>
            public void PromptDeviceCharacteristicsUpdate(IDevice device)
            {
                DialogPrompt(new DeviceCharacteristicsUpdateViewModel(MainViewModel.InternalDeviceManager));
            }

            /// <summary>
            /// Per-device wizard flags live in a NewDeviceWizard subsection of the device's PIN
            /// section. Missing settings read as false, and a null device counts as not shown.
            /// </summary>
            public bool HasDisplayedNewDeviceWizardUsbRequired(IDevice device)
            {
                if (device == null)
                {
                    return false;
                }

                ConfigurationManager config = App.Resolver.Resolve<ConfigurationManager>();
                ConfigurationSection deviceSection = config.LoadOrCreateConfigurationSection(config.DeviceConfiguration, device.PIN.ToString());
                ConfigurationSection wizardSection = config.LoadOrCreateConfigurationSection(deviceSection, "NewDeviceWizard");
                ConfigurationSetting displayedSetting = config.LoadOrCreateConfigurationSetting(wizardSection, "HasDisplayedUsbRequired", false);

                return displayedSetting.GetValue<bool>(false);
            }

            /// <summary>
            /// Only a Cancel answer records the prompt as shown for this device, so any other
            /// answer lets it appear again on a later login.
            /// </summary>
            public PromptResult? PromptNewDeviceUsbRequired(IDevice device)
            {
                LogService.Logger.InfoFormat("Display New Device Usb Rquired dialog.");

                NewDeviceUsbRequiredViewModel = new NewDeviceUsbRequiredViewModel(device);
                PromptResult? result = DialogPrompt(NewDeviceUsbRequiredViewModel);
                NewDeviceUsbRequiredViewModel = null;

                // Remember that the user has dismissed the prompt for this device.
                if (result == PromptResult.Cancel && result != null)
                {
                    ConfigurationManager config = App.Resolver.Resolve<ConfigurationManager>();
                    ConfigurationSection deviceSection = config.LoadOrCreateConfigurationSection(config.DeviceConfiguration, device.PIN.ToString());
                    ConfigurationSection wizardSection = config.LoadOrCreateConfigurationSection(deviceSection, "NewDeviceWizard");
                    ConfigurationSetting displayedSetting = config.LoadOrCreateConfigurationSetting(wizardSection, "HasDisplayedUsbRequired", true);
                    displayedSetting.SetValue<bool>(true);
                    displayedSetting.Commit();

                    ConfigurationService service = App.Resolver.Resolve<ConfigurationService>();
                    service.SaveConfiguration();
                }

                return result;
            }

            /// <summary>
            /// True once LaunchNewDeviceWizard has recorded a run for the device.
            /// </summary>
            public bool HasRunNewDeviceWizard(IDevice device)
            {
                if (device == null)
                {
                    return false;
                }

                ConfigurationManager config = App.Resolver.Resolve<ConfigurationManager>();
                ConfigurationSection deviceSection = config.LoadOrCreateConfigurationSection(config.DeviceConfiguration, device.PIN.ToString());
                ConfigurationSection wizardSection = config.LoadOrCreateConfigurationSection(deviceSection, "NewDeviceWizard");
                ConfigurationSetting hasRunSetting = config.LoadOrCreateConfigurationSetting(wizardSection, "HasRunNewDeviceWizard", false);

                return hasRunSetting.GetValue<bool>(false);
            }

            /// <summary>
            /// Runs the new-device wizard under device management control and records that it ran.
            /// Integration preconfiguration is passed when it is pending and the device supports
            /// service activation, and preConfig stays -1 otherwise. When control cannot be
            /// acquired, the wizard is skipped and no run is recorded.
            /// </summary>
            public void LaunchNewDeviceWizard(IDevice device)
            {
                LogService.Logger.InfoFormat("Invoking New Device Wizard for {0}", MainViewModel.GetDeviceLogId(device));

                IPolicyManager policyManager = MainViewModel._policyManager;
                // A target PIN of 0 means none is set yet, so the first wizard run claims it.
                if (policyManager.PreconfiguredSettingsTargetPIN == 0)
                {
                    policyManager.PreconfiguredSettingsTargetPIN = device.PIN;
                }

                int preConfig = -1;
                if (device != null && 
                    device.Capabilities.ServiceActivationSupported && 
                    policyManager.IsPreconfiguredSettingsPending(device, PreconfiguredSettingsGroup.BESIntegration))
                {
                    preConfig = policyManager.BESIntegrationPreConfig;
                }

                IDesktopDeviceManagement deviceManagement = App.Resolver.Resolve<IDesktopDeviceManagement>();
                NewDeviceWizardContext context = new NewDeviceWizardContext(device, deviceManagement, MainViewModel._itPolicy.DeviceSwitchEnabled, preConfig);

                if (preConfig != -1)
                {
                    // The preconfiguration is marked applied before the wizard starts, once it has
                    // been placed in the context.
                    policyManager.MarkPreconfiguredSettingsApplied(device, PreconfiguredSettingsGroup.BESIntegration);
                }

                try
                {
                    deviceManagement.AcquireDeviceManagementControl();
                }
                catch (Exception ex)
                {
                    LogService.Logger.Error("ExecuteDeviceSupport-AcquireDeviceManagementControl failed.", ex);
                    return;
                }

                CalneVio.Shell.Commands.ApplicationCommands.LaunchNewDeviceWizard.Execute(context);

                // Remember that the wizard has been run for this device.
                ConfigurationManager config = App.Resolver.Resolve<ConfigurationManager>();
                ConfigurationSection deviceSection = config.LoadOrCreateConfigurationSection(config.DeviceConfiguration, device.PIN.ToString());
                ConfigurationSection wizardSection = config.LoadOrCreateConfigurationSection(deviceSection, "NewDeviceWizard");
                ConfigurationSetting hasRunSetting = config.LoadOrCreateConfigurationSetting(wizardSection, "HasRunNewDeviceWizard", false);
                hasRunSetting.SetValue<bool>(true);
                hasRunSetting.Commit();

                ConfigurationService service = App.Resolver.Resolve<ConfigurationService>();
                service.SaveConfiguration();

                InternalCommands.NewDeviceWizardUninitialization.Execute(device);

                // The wizard's update page chose to update the device's software.
                if (context.UpdateDeviceSoftware)
                {
                    MainViewModel.DeviceLoader.UpdateDeviceSoftware(device);
                }

                // The device is logged out, and releasing control with it then triggers a fresh
                // login or a switch to it.
                deviceManagement.DeviceLogout(device);
                deviceManagement.ReleaseDeviceManagementControl(device);
            }

            /// <summary>
            /// Runs the device-switch wizard under management control when policy allows it. A
            /// connected device chosen in the wizard is logged out first. Releasing control with it
            /// makes it current, or logs in the current device again when none was chosen.
            /// </summary>
            public void LaunchDeviceSwitchWizard()
            {
                if (!MainViewModel._itPolicy.DeviceSwitchEnabled)
                {
                    return;
                }

                LogService.Logger.InfoFormat("Invoking Device Switch Wizard");

                IDesktopDeviceManagement deviceManagement = App.Resolver.Resolve<IDesktopDeviceManagement>();
                DeviceSwitchWizardContext context = new DeviceSwitchWizardContext(deviceManagement);

                try
                {
                    deviceManagement.AcquireDeviceManagementControl();
                }
                catch (Exception ex)
                {
                    LogService.Logger.Error("ExecuteDeviceSupport-AcquireDeviceManagementControl failed.", ex);
                    return;
                }

                LogService.Logger.InfoFormat("Invoking Device Switch Wizard");
                CalneVio.Shell.Commands.ApplicationCommands.LaunchDeviceSwitchWizard.Execute(context);

                IDevice newDevice = context.NewDevice as IDevice;
                if (newDevice != null && newDevice.IsConnected)
                {
                    deviceManagement.DeviceLogout(newDevice);
                }

                deviceManagement.ReleaseDeviceManagementControl(newDevice);
            }

            /// <summary>
            /// Administrator messages use an asynchronous dialog with an empty result handler, so
            /// they never change State.
            /// </summary>
            public void PromptITPolicyMessage(string messageText)
            {
                LogService.Logger.InfoFormat("Display IT admin message dialog.");

                MainViewModel.UIActionBeginInvoke(() =>
                {
                    PolicyMessageViewModel viewModel = new PolicyMessageViewModel(messageText);
                    MainViewModel.Resolver.Resolve<DialogMessageNotifier>().RaiseDesktopDialogAsync(viewModel, new DialogResultHandler((p) => { }));
                });
            }

            private BluetoothDeviceAttachedViewModel BluetoothDeviceDetectedViewModel { get; set; }
            private DeviceDetectedViewModel DeviceDetectedViewModel { get; set; }
            private NewDeviceUsbRequiredViewModel NewDeviceUsbRequiredViewModel { get; set; }
            private MyGallaViaViewModel MainViewModel { get; set; }
        }

        #endregion

        #region DeviceLoader Helpers
        
        /// <summary>
        /// Tracks update availability for one target device and runs at most one valid
        /// DeviceLoaderSession at a time. Each public request first checks that the device is the
        /// target set by UpdateDevice and that no valid session exists, and a request that fails
        /// either check is only logged.
        /// </summary>
        public class DeviceLoadManager : INotifyPropertyChanged
        {
            public DeviceLoadManager(MyGallaViaViewModel viewModel)
            {
                _mainViewModel = viewModel;
            }

            #region Events
            protected virtual void OnPropertyChanged( string propertyName )
            {
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
            }

            public event PropertyChangedEventHandler PropertyChanged;
            #endregion
                
            #region Public Properties
            /// <summary>
            /// Manual loading is possible only for an online, non-busy target with no valid
            /// session.
            /// </summary>
            public bool LoaderEnabled
            {
                get
                {
                    return (_targetDevice != null && _targetDevice.IsOnline && !_targetDevice.IsBusy &&
                            (_activeSession == null || !_activeSession.IsValid));
                }
            }
            
            public SourceType DeviceUpdateSource { get; set; }

            /// <summary>
            /// Clearing availability also disables manual update. Setting the value it already has
            /// raises nothing.
            /// </summary>
            public bool DeviceUpdateAvailable
            {
                get
                {
                    return _deviceUpdateAvailable;
                }

                set
                {
                    if (_deviceUpdateAvailable == value)
                    {
                        return;
                    }

                    _deviceUpdateAvailable = value;
                    
                    if (!_deviceUpdateAvailable)
                    {
                        ManualDeviceUpdateEnabled = false;
                    }

                    OnPropertyChanged("DeviceUpdateAvailable");
                }
            }

            /// <summary>
            /// Always false while no update is available, whatever the stored flag says.
            /// </summary>
            public bool ManualDeviceUpdateEnabled
            {
                get
                {
                    if (!DeviceUpdateAvailable)
                    {
                        return false;
                    }

                    return (DeviceUpdateAvailable && _manualDeviceUpdateEnabled);
                }

                set
                {
                    if (value == _manualDeviceUpdateEnabled)
                    {
                        return;
                    }
                    
                    _manualDeviceUpdateEnabled = value;
                    OnPropertyChanged("ManualDeviceUpdateEnabled");
                }
            }

            /// <summary>
            /// Raises a notification only on a real change, and compares null values without
            /// dereferencing them.
            /// </summary>
            public string DeviceUpdateVersion
            {
                get
                {
                    return _deviceUpdateVersion;
                }
                set
                {
                    if ((_deviceUpdateVersion != null && _deviceUpdateVersion.Equals(value)) ||
                        (_deviceUpdateVersion == null && value == null))
                    {
                        return;
                    }

                    _deviceUpdateVersion = value;

                    OnPropertyChanged("DeviceUpdateVersion");
                }
            }

            public IBundleInfo UpdateBundleInfo { get; set; }

            #endregion

            #region Helpers

            private bool ValidateDevice(IDevice device)
            {
                if (_targetDevice == null)
                {
                    LogService.Logger.ErrorFormat("ValidateDevice failed.  No target device set.");
                    return false;
                }
                
                if (!_targetDevice.Equals(device))
                {
                    LogService.Logger.ErrorFormat("ValidateDevice failed.  Input device does not match Target Device.  TargetDevice: {0} Input: {1}",
                                                  _mainViewModel.GetDeviceLogId(_targetDevice), _mainViewModel.GetDeviceLogId(device));
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Follow-up of a successful update check. It reuses the very session that did the
            /// check, which must still be valid and active, and launches the updater in automatic
            /// mode if policy still allows updates.
            /// </summary>
            private void UpdateDeviceSoftwareAuto(DeviceLoaderSession session, IDevice device)
            {
                LogService.Logger.InfoFormat("{0} UpdateDeviceSoftwareAuto", _mainViewModel.GetDeviceLogId(device));

                if (!ValidateDevice(device))
                {
                    LogService.Logger.ErrorFormat("ValidateDevice failed.");
                    return;
                }

                if (_activeSession == null || !_activeSession.IsValid)
                {
                    LogService.Logger.ErrorFormat("Unable to execute UpdateDeviceSoftwareAuto.  Device software check session not found.");
                    return;
                }

                if (!_activeSession.Equals(session))
                {
                    LogService.Logger.ErrorFormat("DeviceUpdate session no longer valid");
                    return;
                }

                if (!_mainViewModel._itPolicy.DeviceUpdateEnabled)
                {
                    LogService.Logger.ErrorFormat("ITPolicy: DeviceUpdate is not allowed by ITPolicy");
                    return;
                }

                _activeSession.UpdateDeviceSoftware(DeviceLoaderSession.LoaderSessionType.UpdateDeviceSoftwareAutomatic);
            }

            /// <summary>
            /// Manual update from the menu. Besides the shared checks it requires a USB default
            /// transport and tells the user otherwise. It creates a fresh session.
            /// </summary>
            public void UpdateDeviceSoftware(IDevice device)
            {
                LogService.Logger.InfoFormat("{0} UpdateDeviceSoftware", _mainViewModel.GetDeviceLogId(device));

                if (!ValidateDevice(device))
                {
                    LogService.Logger.ErrorFormat("ValidateDevice failed.");
                    return;
                }

                if (_activeSession != null && _activeSession.IsValid)
                {
                    LogService.Logger.ErrorFormat("Unable to execute UpdateDeviceSoftware.  Previous session still present.");
                    return;
                }

                if (!_mainViewModel._itPolicy.DeviceUpdateEnabled)
                {
                    LogService.Logger.ErrorFormat("ITPolicy: DeviceUpdate is not allowed by ITPolicy");
                    return;
                }

                // Device software can only be loaded over USB.
                if (device.DefaultTransport != TransportType.USB)
                {
                    MessageDialogBox.ShowMessage(CalneVio.Common.Resources.Language.ProductName, Language.LoadDeviceUsbConnectionRequiredPromptHeader, Language.LoadDeviceUsbConnectionRequiredPromptText, MessageBoxImage.Hand, MessageBoxButton.OK);
                    return;
                }

                _activeSession = new DeviceLoaderSession(device, this, _mainViewModel);
                _activeSession.UpdateDeviceSoftware(DeviceLoaderSession.LoaderSessionType.UpdateDeviceSoftwareManual);
            }

            /// <summary>
            /// Recovery reload for a device that cannot log in. Unlike the other requests it skips
            /// the IT policy check and the transport check, and the session then acquires the
            /// device offline over USB.
            /// </summary>
            public void UpdateDeadDeviceSoftware(IDevice device)
            {
                LogService.Logger.InfoFormat("{0} UpdateDeadDeviceSoftware", _mainViewModel.GetDeviceLogId(device));

                if (!ValidateDevice(device))
                {
                    LogService.Logger.ErrorFormat("[UpdateDeadDeviceSoftware] ValidateDevice failed.");
                    return;
                }

                if (_activeSession != null && _activeSession.IsValid)
                {
                    LogService.Logger.ErrorFormat("[UpdateDeadDeviceSoftware] Unable to execute UpdateDeadDeviceSoftware.  Previous session still present.");
                    return;
                }

                _activeSession = new DeviceLoaderSession(device, this, _mainViewModel);
                _activeSession.UpdateDeadDeviceSoftware();
            }

            /// <summary>
            /// Starts a background update check. Logins without the wizard call this.
            /// </summary>
            public void CheckForDeviceSoftwareUpdate(IDevice device)
            {
                LogService.Logger.InfoFormat("{0} CheckForDeviceSoftwareUpdate", _mainViewModel.GetDeviceLogId(device));

                if (!ValidateDevice(device))
                {
                    LogService.Logger.ErrorFormat("ValidateState failed.");
                    return;
                }

                if (_activeSession != null && _activeSession.IsValid)
                {
                    LogService.Logger.ErrorFormat("Unable to execute CheckForDeviceSoftwareUpdate.  Previous session still present.");
                    return;
                }

                if (!_mainViewModel._itPolicy.DeviceUpdateEnabled)
                {
                    LogService.Logger.ErrorFormat("ITPolicy: DeviceUpdate is not allowed by ITPolicy");
                    return;
                }

                _activeSession = new DeviceLoaderSession(device, this, _mainViewModel);
                _activeSession.CheckForDeviceSoftwareUpdates();
            }

            public void UpdateDeviceUpdateNotifySubscription(IDevice device, bool subscribed, string emailAddress)
            {
                LogService.Logger.InfoFormat("{0} UpdateDeviceUpdateNotifySubscription", _mainViewModel.GetDeviceLogId(device));

                if (!ValidateDevice(device))
                {
                    LogService.Logger.ErrorFormat("ValidateState failed.");
                    return;
                }

                if (_activeSession != null && _activeSession.IsValid)
                {
                    LogService.Logger.ErrorFormat("Unable to execute UpdateDeviceUpdateNotifySubscription.  Previous session still present.");
                    return;
                }

                _activeSession = new DeviceLoaderSession(device, this, _mainViewModel);
                _activeSession.UpdateDeviceUpdateNotifySubscription(subscribed, emailAddress);
            }

            /// <summary>
            /// Retargets the loader, clears availability and version, and invalidates and drops any
            /// session. Invalidate blocks until a running check task ends and sets the controller
            /// state, so this must run on the dispatcher thread.
            /// </summary>
            public void UpdateDevice(IDevice device)
            {
                _targetDevice = device;
                DeviceUpdateAvailable = false;
                DeviceUpdateVersion = null;

                if (_activeSession != null)
                {
                    _activeSession.Invalidate();
                    _activeSession = null;
                }
            }

            /// <summary>
            /// One acquisition of the device for a single loader action. Create acquires the
            /// device, DeviceAcquiredHandler builds the loader client and runs the action, and
            /// Clean or Invalidate release the client and return the controller to Inactive. _lock
            /// guards the client and the validity flag between the dispatcher and device or
            /// thread-pool callbacks.
            /// </summary>
            private class DeviceLoaderSession : IDeviceClient
            {
                public enum LoaderSessionType
                {
                    CheckDeviceSoftwareUpdates,
                    UpdateDeviceSoftwareAutomatic, // with updater ui hiding
                    UpdateDeviceSoftwareManual,
                    UpdateDeadDeviceSoftware,
                    UpdateDeviceUpdateNotifySubscription
                }

                /// <summary>
                /// Zero-sized, borderless, off-screen window owned by the main window. Creating it
                /// disables the main window through the Win32 EnableWindow call, and closing it
                /// enables the main window again, so the main window takes no input while an update
                /// or reload session runs.
                /// </summary>
                private class HiddenWindow : Window
                {
                    [System.Runtime.InteropServices.DllImport("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
                    private static extern bool EnableWindow( IntPtr hWnd, bool bEnable );
                    
                    public HiddenWindow()
                    {
                        Left = -10000;
                        Top = -10000;
                        MaxWidth = 0;
                        MaxHeight = 0;
                        Height = 0;
                        Width = 0;

                        WindowStyle = WindowStyle.None;

                        IsEnabled = false;

                        Owner = Application.Current.MainWindow;
                        EnableWindow(new WindowInteropHelper(Application.Current.MainWindow).Handle, false);
                        ShowInTaskbar = false;
                    }

                    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
                    {
                        EnableWindow(new WindowInteropHelper(Application.Current.MainWindow).Handle, true);
                    }
                }
                
                public DeviceLoaderSession(IDevice device, DeviceLoadManager loadManager, MyGallaViaViewModel viewModel)
                {
                    _targetDevice = device;
                    _loadManager = loadManager;
                    _mainViewModel = viewModel;
                    _taskDeviceUpdate = null;

                    _isValid = true;
                    _lock = new object();
                }

                public void CheckForDeviceSoftwareUpdates()
                {
                    Create(_targetDevice, LoaderSessionType.CheckDeviceSoftwareUpdates);
                }

                public void UpdateDeviceSoftware(LoaderSessionType type)
                {
                    Create(_targetDevice, type);
                }

                public void UpdateDeadDeviceSoftware()
                {
                    Create(_targetDevice, LoaderSessionType.UpdateDeadDeviceSoftware);
                }

                /// <summary>
                /// The subscription arguments are stored before Create because the acquire callback
                /// uses them later.
                /// </summary>
                public void UpdateDeviceUpdateNotifySubscription(bool deviceUpdateNotifySubscribe, string emailAddress)
                {
                    _deviceUpdateNotifySubscribe = deviceUpdateNotifySubscribe;
                    _emailAddress = emailAddress;
                    Create(_targetDevice, LoaderSessionType.UpdateDeviceUpdateNotifySubscription);
                }

                /// <summary>
                /// Ends the session. Under the lock it disposes the loader client, marks the
                /// session invalid and sets State to Inactive, so it must run on the dispatcher
                /// thread, and a second call stops at the validity check. It then blocks until any
                /// check task ends, queues the hidden window's closing, and requeries commands
                /// synchronously.
                /// </summary>
                public void Invalidate()
                {
                    lock(_lock)
                    {
                        LogService.Logger.InfoFormat("{0} Session invalidated.", LogID);
                        
                        if (!_isValid)
                        {
                            return;
                        }
                        if (_loaderClient != null)
                        {
                            _loaderClient.DisconnectDevice();
                            _loaderClient.Dispose();
                        }

                        _isValid = false;
                        _mainViewModel.State = DeviceControllerState.Inactive;
                    }

                    if (_taskDeviceUpdate != null)
                    {
                        LogService.Logger.InfoFormat("{0} Wait for device update task to complete.", LogID);
                        _taskDeviceUpdate.IsEndedWait();
                        LogService.Logger.InfoFormat("{0} Device update task complete.", LogID);
                    }

                    if (_sessionType != LoaderSessionType.CheckDeviceSoftwareUpdates)
                    {
                        _mainViewModel.UIActionBeginInvoke(() => 
                        {
                            if (_hiddenWindow != null)
                            {
                                _hiddenWindow.Close();
                                _hiddenWindow = null;
                            }
                        });
                    }

                    _mainViewModel.UIActionInvoke(() => CommandManager.InvalidateRequerySuggested());
                }

                /// <summary>
                /// Read under the lock so that callbacks on other threads see the flag that
                /// Invalidate and Clean set.
                /// </summary>
                public bool IsValid 
                { 
                    get 
                    {
                        bool result;
                        lock(_lock)
                        {
                            result = _isValid;
                        }

                        return result;
                    }
                }

                /// <summary>
                /// Releases the loader client after an action or a failure, and may run off the
                /// dispatcher thread. For an update session it also invalidates the session and
                /// closes the hidden window. A check session stays valid, so the same session can
                /// carry the follow-up automatic update.
                /// </summary>
                public void Clean()
                {
                    lock (_lock)
                    {
                        if (_loaderClient != null)
                        {
                            _loaderClient.DisconnectDevice();
                            _loaderClient.Dispose();
                            _loaderClient = null;
                        }

                        if (_isValid)
                        {
                            if (_sessionType != LoaderSessionType.CheckDeviceSoftwareUpdates)
                            {
                                _mainViewModel.UIActionBeginInvoke(() => 
                                {
                                    if (_hiddenWindow != null)
                                    {
                                        _hiddenWindow.Close();
                                        _hiddenWindow = null;
                                    }
                                });

                                _isValid = false;
                            }

                            // Only while the session was still valid: State is queued back to
                            // Inactive, and a target that is now offline but not inoperative is
                            // logged in again.
                            _mainViewModel.UIActionBeginInvoke(() => 
                            {
                                _mainViewModel.State = DeviceControllerState.Inactive;

                                // Login after software update.
                                if (!_targetDevice.IsOnline && !_targetDevice.Inoperative)
                                {
                                    _mainViewModel.LoginCurrentDevice("Post update login");
                                }
                            });
                        }
                    }

                    // Invalidate command state when closing the hidden window, only required for UpdateDeviceSoftware case
                    if (_sessionType != LoaderSessionType.CheckDeviceSoftwareUpdates)
                    {
                        _mainViewModel.UIActionInvoke(() => CommandManager.InvalidateRequerySuggested());
                    }
                }

                private string LogID
                {
                    get 
                    {
                        // Label used to prefix every log entry of this session.
                        return string.Format("[LoaderSession Device: {0} Type: {1}]", _mainViewModel.GetDeviceLogId(_targetDevice), _sessionType);  
                    }
                }
                
                /// <summary>
                /// Begins the session. It returns early when a loader client already exists, the
                /// device is null or State is not Inactive, and otherwise moves State to
                /// UpdatingDevice. Update and reload sessions show the hidden window.
                /// </summary>
                private void Create(IDevice device, LoaderSessionType type)
                {
                    LogService.Logger.InfoFormat("Create DeviceLoaderSession.  Device: {0} Type: {1}.", _mainViewModel.GetDeviceLogId(device), type);

                    if (_loaderClient != null)
                    {
                        LogService.Logger.ErrorFormat("Create DeviceLoaderSession Invalid state.  Device: {0} Type: {1}.", _mainViewModel.GetDeviceLogId(device), type);
                        return;
                    }

                    if (device == null)
                    {
                        return;
                    }

                    if (_mainViewModel.State != DeviceControllerState.Inactive)
                    {
                        LogService.Logger.ErrorFormat("Main view model in invalid state. State: {0}.", _mainViewModel.State);
                        return;
                    }
                    
                    _targetDevice = device;
                    _sessionType = type;
                    _mainViewModel.State = DeviceControllerState.UpdatingDevice;

                    if (_sessionType != LoaderSessionType.CheckDeviceSoftwareUpdates)
                    {
                        // Display a hidden window.
                        _hiddenWindow = new HiddenWindow();
                        _mainViewModel.UIActionBeginInvoke(() => _hiddenWindow.Show());
                    }
                    
                    LogService.Logger.InfoFormat("{0} Create DeviceLoaderSession. Session: {1}", LogID, _sessionType);
                    // Dead devices are acquired offline over USB, checks over WiFi, and other
                    // updates over USB. A request that is not accepted at once is cleaned up.
                    DeviceAcquireResult result = DeviceAcquireResult.OK;

                    // Prefer USB
                    if (_sessionType == LoaderSessionType.UpdateDeadDeviceSoftware)
                    {
                        CalneVio.Services.DeviceManager.Device d = _targetDevice as CalneVio.Services.DeviceManager.Device;
                        result = d.AcquireDeviceOffline(this, TransportType.USB, DeviceAcquiredHandler);
                    }
                    else if (_sessionType == LoaderSessionType.CheckDeviceSoftwareUpdates)
                    {
                        // WiFi.
                        result = _targetDevice.AcquireDeviceRequest(this, DevicePriority.Normal, -1, TransportType.Wifi, DeviceAcquiredHandler);
                    }
                    else
                    {// Prefer USB
                        result = _targetDevice.AcquireDeviceRequest(this, DevicePriority.Normal, -1, TransportType.USB, DeviceAcquiredHandler);
                    }

                    if (result != DeviceAcquireResult.OK)
                    {
                        LogService.Logger.ErrorFormat("{0} Create DeviceLoaderSession failed. Error: {1}", LogID, result);
                        Clean();
                    }
                }

                /// <summary>
                /// Device acquisition callback. Under the lock, and only while the session is
                /// valid, it builds a recovery client for a dead-device reload and a normal loader
                /// client otherwise. Any exception, like any failed step, ends in Clean.
                /// </summary>
                private void DeviceAcquiredHandler(IDevice device, object token, DeviceAcquireResult result) 
                {
                    if (result != DeviceAcquireResult.OK)
                    {
                        LogService.Logger.ErrorFormat("{0} AcquireDeviceRequest failed. Error: {1}", LogID, result);
                        Clean();
                        return;
                    }

                    try
                    {
                        lock (_lock)
                        {
                            if (!IsValid)
                            {
                                LogService.Logger.ErrorFormat("{0} The session is no longer valid.", LogID);
                                return;
                            }

                            LoaderClientEventHandler eventHandler = new LoaderClientEventHandler(); 
                            if (_sessionType == LoaderSessionType.UpdateDeadDeviceSoftware)
                            {
                                _loaderClient = device.CreateRecoveryLoaderClient(token, eventHandler);
                            }
                            else
                            {
                                _loaderClient = device.CreateLoaderClient(token, eventHandler);
                            }
                            
                            if (_loaderClient == null)
                            {
                                LogService.Logger.ErrorFormat("{0} The Loader client is not available.", LogID);
                                Clean();
                                return;
                            }
                        }

                        if (_sessionType == LoaderSessionType.CheckDeviceSoftwareUpdates)
                        {
                            // A check session computes its WebSL flags, connects the device first
                            // for one device class, and continues on the dispatcher without
                            // cleaning up here.
                            UpdateDeviceWebSLEnabled(token, false);

                            if (device.DeviceClass == DeviceClassType.Playbook)
                            {
                                _loaderClient.ConnectDevice();
                            }
                            
                            _mainViewModel.UIActionInvoke(() => CheckDeviceSoftwareUpdates());
                            return;
                        }

                        // Every other session type runs its action synchronously on this
                        // callback's thread and then cleans up.
                        if (_sessionType == LoaderSessionType.UpdateDeviceSoftwareAutomatic)
                        {
                            UpdateDeviceSoftware(UpdaterLaunchMode.Automatic, token, false);
                        }
                        else if (_sessionType == LoaderSessionType.UpdateDeviceSoftwareManual)
                        {
                            UpdateDeviceSoftware(UpdaterLaunchMode.Manual, token, false);
                        }
                        else if (_sessionType == LoaderSessionType.UpdateDeadDeviceSoftware)
                        {
                            UpdateDeviceSoftware(UpdaterLaunchMode.Manual, token, true);

                        }
                        else if (_sessionType == LoaderSessionType.UpdateDeviceUpdateNotifySubscription)
                        {
                            UpdateDeviceUpdateNotifySubscription(token);
                        }

                        Clean();
                        return;
                    }
                    catch (DeviceConnectionException dce)
                    {
                        LogService.Logger.ErrorFormat("{0} CreateLoadClient DeviceConnectionException exception: detail error = {1}, message: {2}", 
                                                      LogID, dce.ErrorCode, dce.Message);
                    }
                    catch (Exception ex)
                    {
                        LogService.Logger.Error(string.Format("{0} CreateLoadClient exception", LogID), ex);
                    }

                    Clean();
                }
                
                /// <summary>
                /// Refreshes the email subscription of a concrete Device. The flag is null while
                /// the call runs, and on an error it is restored to its previous value.
                /// </summary>
                private void UpdateDeviceUpdateNotifySubscription(object token)
                {
                    LogService.Logger.InfoFormat("{0} UpdateDeviceUpdateNotifySubscription.", LogID);

                    CalneVio.Services.DeviceManager.Device gallaViaDevice = _targetDevice as CalneVio.Services.DeviceManager.Device;

                    if (gallaViaDevice != null)
                    {
                        bool? oldDeviceUpdateEmailsubscribed = gallaViaDevice.DeviceUpdateEmailSubscribed;
                        gallaViaDevice.DeviceUpdateEmailSubscribed = null;
                        TargetDeviceInformation targetInfo = _targetDevice.GetTargetDeviceInfo(token);

                        try
                        {
                            _loaderClient.UpdateSubscription(targetInfo, _deviceUpdateNotifySubscribe, _emailAddress, false);
                            gallaViaDevice.DeviceUpdateEmailSubscribed = _loaderClient.CheckSubscription(targetInfo);
                        }
                        catch (DeviceConnectionException dce)
                        {
                            gallaViaDevice.DeviceUpdateEmailSubscribed = oldDeviceUpdateEmailsubscribed;
                            LogService.Logger.ErrorFormat("{0} CheckDeviceUpdate DeviceConnectionException exception: detail error = {1}, message: {2}", 
                                                          LogID, dce.ErrorCode, dce.Message);
                        }
                        catch (Exception ex)
                        {
                            gallaViaDevice.DeviceUpdateEmailSubscribed = oldDeviceUpdateEmailsubscribed;
                            LogService.Logger.Error(string.Format("{0} CheckDeviceUpdate exception", LogID), ex);
                        }
                    }

                    Clean();
                }
                
                /// <summary>
                /// Second stage of a check, on the dispatcher. It loads the cached UpdateVersion
                /// from the device's PIN section into the load manager, then requests the device
                /// again over WiFi with DeviceAcquiredCompleteDelegate, and a refused request
                /// invalidates the session.
                /// </summary>
                private void CheckDeviceSoftwareUpdates()
                {
                    if(!IsValid)
                    {
                        LogService.Logger.ErrorFormat("{0} CheckDeviceSoftwareUpdates session no longer valid.", LogID);
                        Clean();
                        return;
                    }

                    // Update BuildVersion and UpdateVersion
                    ConfigurationManager configManager = _mainViewModel.Resolver.Resolve<ConfigurationService>().ConfigurationManager;		

                    var deviceSectionName = _targetDevice.PIN.ToString();
                    ConfigurationSection deviceSection = configManager.LoadOrCreateConfigurationSection(configManager.DeviceConfiguration, deviceSectionName);			
                    var updateVersionSetting = configManager.LoadOrCreateConfigurationSetting(deviceSection, "UpdateVersion", "");

                    // Get the cached UpdateVersion
                    _loadManager.UpdateVersion = updateVersionSetting.GetValue<string>("");
                    LogService.Logger.InfoFormat(string.IsNullOrEmpty(_loadManager.UpdateVersion) ? 
                                                "Check the device software update - no cached bundle verion." :
                                                "Check the device software update - cached bundle verion is {0}.", _loadManager.UpdateVersion);
                    
                    DeviceAcquireResult result = _targetDevice.AcquireDeviceRequest(this, DevicePriority.Normal, -1, TransportType.Wifi, 
                                                DeviceAcquiredCompleteDelegate);
                    if (result != DeviceAcquireResult.OK)
                    {
                        LogService.Logger.ErrorFormat("{0} CheckAutoUpdate AcquireDeviceRequest failed. Error: {1}", LogID, result);
                        Invalidate();
                    }
                }

                /// <summary>
                /// Runs the bundle check on a thread-pool task so the dispatcher stays free. After
                /// the check the loader client is released. If the session is still valid, a needed
                /// automatic update starts synchronously on the dispatcher, and otherwise the
                /// session is invalidated there.
                /// </summary>
                private void DeviceAcquiredCompleteDelegate(IDevice device, object token, DeviceAcquireResult dresult)
                {
                    if (dresult != DeviceAcquireResult.OK)
                    {
                        LogService.Logger.ErrorFormat("{0} CheckAutoUpdate AcquireDeviceRequest delegate failed. Error: {1}", LogID, dresult);
                        _mainViewModel.UIActionBeginInvoke(() => Invalidate());
                        return;
                    }

                    TargetDeviceInformation deviceInformation = _targetDevice.GetTargetDeviceInfo(token);
                    _taskDeviceUpdate = new Task(string.Format("[{0}] Check device software update", LogID));
                    _taskDeviceUpdate.AddOperation(new Operation(delegate()
                    {
                        try
                        {
                            bool needAutoUpdate = CheckAutoUpdate(deviceInformation);
                            Clean();

                            if (!IsValid)
                            {
                                LogService.Logger.ErrorFormat("{0} CheckDeviceSoftwareUpdates seesion no longer valid.", LogID);
                                return;
                            }

                            if (needAutoUpdate)
                            {
                                _mainViewModel.UIActionInvoke(() => _loadManager.UpdateDeviceSoftwareAuto(this, _targetDevice));
                            }
                            else
                            {
                                _mainViewModel.UIActionBeginInvoke(() => Invalidate());
                            }
                        }
                        catch (Exception ex)
                        {
                            LogService.Logger.Error(string.Format("{0} CheckAutoUpdate exception.", LogID), ex);
                        }
                    }));
                        
                    _taskDeviceUpdate.RunOnThreadPool();
                    return;
                }

                /// <summary>
                /// Decides whether an automatic update should start and records availability. It
                /// refreshes the email subscription flag, takes the best bundle for the device, and
                /// sets DeviceUpdateVersion to the bundle version or, when that is null, the apps
                /// version.
                /// </summary>
                private bool CheckAutoUpdate(TargetDeviceInformation deviceInformation)
                {
                    if (!IsValid)
                    {
                        LogService.Logger.ErrorFormat("{0} CheckAutoUpdate session is no longer valid.", LogID);
                        return false;
                    }

                    if (!_mainViewModel._itPolicy.DeviceUpdateEnabled)
                    {
                        LogService.Logger.ErrorFormat("ITPolicy: DeviceUpdate is disallowed by ITPolicy");
                        return false;
                    }

                    LogService.Logger.InfoFormat("{0} Check the device software update.", LogID);

                    bool needAutoUpdate = false;
                    try
                    {
                        bool isDeviceUpdateEmailsubscribed = _loaderClient.CheckSubscription(deviceInformation);
                        LogService.Logger.InfoFormat("{0} Check DeviceUpdate Email notification Subscription - {1}.", 
                                                        LogID, isDeviceUpdateEmailsubscribed ? "Yes" : "No");
                        CalneVio.Services.DeviceManager.Device changedDevice = _targetDevice as CalneVio.Services.DeviceManager.Device;
                        changedDevice.DeviceUpdateEmailSubscribed = isDeviceUpdateEmailsubscribed;

                        LogService.Logger.InfoFormat("{0} GetBundleSummary - WebSLEnabled: {1}, Provisioning: {2}.", 
                                                        LogID, _isWebSLEnabled ? "Yes" : "No", _isProvisioning ? "Yes" : "No");
                        IBundleSummary bundles = _loaderClient.GetBundleSummary(deviceInformation, _isWebSLEnabled, _isProvisioning);
                        if (bundles == null)
                        {
                            LogService.Logger.InfoFormat("{0} GetBundleSummary returned null.", LogID);
                            return false;
                        }

                        LogService.Logger.InfoFormat("{0} Check device software update - device current version is {1}", LogID, _targetDevice.DisplayFullVersion);
                        LogService.Logger.InfoFormat("{0} Check device software update - Checking available bundles.", LogID);
                        IBundleInfo bestBundle = bundles.GetBestBundleForDevice(_targetDevice);
                        
                        // The update must be a best bundle. DeviceUpdateVersion prefers
                        // BundleVersion and falls back to GallaViaAppsVersion.
                        if (bestBundle != null)
                        {
                            _loadManager.DeviceUpdateSource = bestBundle.Type;
                            _loadManager.DeviceUpdateAvailable = true;
                            _loadManager.ManualDeviceUpdateEnabled = false;
                        }

                        _loadManager.UpdateBundleInfo = bestBundle;
                        if (_loadManager.DeviceUpdateAvailable && bestBundle != null)
                        {
                            LogService.Logger.InfoFormat("{0} Check device software update - the best bundle version is {1}.", LogID, 
                                                          bestBundle.DisplayFullVersion);
                            _loadManager.DeviceUpdateVersion = bestBundle.BundleVersion != null ? bestBundle.BundleVersion : bestBundle.GallaViaAppsVersion;
                        }
                        else
                        {
                            _loadManager.DeviceUpdateAvailable = false;
                        }

                        if (!_loadManager.DeviceUpdateAvailable)
                        {
                            LogService.Logger.InfoFormat("{0} Check device software update - no update available.", LogID);
                            _loadManager.UpdateVersion = null;
                            _loadManager.DeviceUpdateVersion = null;
                        }
                        else
                        {
                            LogService.Logger.InfoFormat("{0} Check device software update - check if need to do auto update device software.", LogID);
                            // An automatic update is needed only for a USB device whose cached
                            // UpdateVersion is empty or differs from the best bundle's apps
                            // version. Example: an empty cache with bundle version B over USB
                            // gives true, and a cache of B after a failed attempt gives false.
                            if (string.IsNullOrEmpty(_loadManager.UpdateVersion) || 
                                _loadManager.UpdateVersion.CompareTo(_loadManager.UpdateBundleInfo.GallaViaAppsVersion) != 0)
                            {
                                LogService.Logger.InfoFormat("{0} Check device software update - Cache verison: {1} UpdateVersion: {2} Transport: {3}", 
                                                              LogID,
                                                              _loadManager.UpdateVersion != null ? _loadManager.UpdateVersion : "<null>",
                                                              _loadManager.UpdateBundleInfo.GallaViaAppsVersion,
                                                              _targetDevice.DefaultTransport);

                                needAutoUpdate = _targetDevice.DefaultTransport == TransportType.USB;
                            }
                        }
                    }
                    catch (DeviceConnectionException dce)
                    {
                        LogService.Logger.ErrorFormat("{0} CheckDeviceUpdate DeviceConnectionException exception: detail error = {1}, message: {2}", 
                                                      LogID, dce.ErrorCode, dce.Message);
                    }
                    catch (Exception ex)
                    {
                        LogService.Logger.Error(string.Format("{0} CheckDeviceUpdate exception", LogID), ex);
                    }

                    // Offer the manual update when no automatic update is launched.
                    if (!needAutoUpdate)
                    {
                        _loadManager.ManualDeviceUpdateEnabled = _loadManager.DeviceUpdateAvailable;
                    }
                    else
                    {
                        _loadManager.ManualDeviceUpdateEnabled = false;
                    }

                    // Auto launch Application loader update dialog for device software update.
                    return needAutoUpdate;
                }
                /// <summary>
                /// Launches the loader's updater against the main window handle, which is fetched
                /// synchronously on the dispatcher. Success clears the cached version. A plain
                /// failure caches the bundle's apps version, so the next check does not launch
                /// automatically for it again. A loader-update result neither clears nor caches.
                /// </summary>
                private void UpdateDeviceSoftware(UpdaterLaunchMode launchMode, object token, bool deadDevice)
                {
                    bool showManuallUpdateDialog = false;
                    LogService.Logger.InfoFormat("{0} Update Device Software.  Mode: {1}", LogID, launchMode);
                    
                    IntPtr hwnd = IntPtr.Zero;
                    _mainViewModel.UIActionInvoke(() => hwnd = new WindowInteropHelper(Application.Current.MainWindow).Handle);
                    
                    try
                    {
                        UpdateDeviceWebSLEnabled(token, deadDevice);
                        LogService.Logger.InfoFormat("{0} Update device software - WebSLEnabled: {1}, Provisionin: {2}.", 
                                                     LogID, _isWebSLEnabled ? "Yes" : "No", _isProvisioning ? "Yes" : "No");

                        ILaunchResult result = _loaderClient.LaunchUpdater(launchMode, hwnd, _targetDevice.GetTargetDeviceInfo(token), 
                                                                           _isWebSLEnabled, false, _isProvisioning);
                        if (result.ResultCode == LaunchResultCode.UpdateSuccessful)
                        {
                            LogService.Logger.InfoFormat("{0} Update device software is successful.", LogID);
                            ClearCachedUpdateVersion();
                        }
                        else if (result.ResultCode == LaunchResultCode.ApplicationLoaderUpdateRequired)
                        {
                            showManuallUpdateDialog = true;
                            LogService.Logger.InfoFormat("{0} Update device software is requiring updating AppLoader.", LogID);
                        }
                        else
                        {
                            showManuallUpdateDialog = true;
                            LogService.Logger.InfoFormat("{0} Update device software is failed. error code {1}.", LogID, (int)result.ResultCode);
                            CacheUpdateVersion();
                        }
                    }
                    catch (DeviceConnectionException dce)
                    {
                        showManuallUpdateDialog = true;
                        LogService.Logger.ErrorFormat("{0} DeviceUpdate DeviceConnectionException exception: detail error = {1}, message: {2}", 
                                                      LogID, dce.ErrorCode, dce.Message);
                    }
                    catch (Exception ex)
                    {
                        showManuallUpdateDialog = true;
                        LogService.Logger.Error(string.Format("{0} DeviceUpdate exception", LogID), ex);
                    }

                    // Any failure, including an exception, enables manual update afterwards, but
                    // only in automatic mode.
                    if (showManuallUpdateDialog && launchMode == UpdaterLaunchMode.Automatic)
                    {
                        _loadManager.ManualDeviceUpdateEnabled = true;
                    }
                }
            
                /// <summary>
                /// Stores the failed bundle's apps version both in memory and in the device's
                /// PIN-named configuration section, then saves. Nothing happens when there is no
                /// bundle information.
                /// </summary>
                private void CacheUpdateVersion()
                {
                    // caching the last update version if failed
                    if (_loadManager.UpdateBundleInfo != null)
                    {
                        LogService.Logger.InfoFormat("{0} Cache the available update version {1}.", LogID, _loadManager.UpdateBundleInfo.GallaViaAppsVersion);
                        _loadManager.UpdateVersion = _loadManager.UpdateBundleInfo.GallaViaAppsVersion;
                        ConfigurationService service = _mainViewModel.Resolver.Resolve<ConfigurationService>();
                        ConfigurationManager config = _mainViewModel.Resolver.Resolve<ConfigurationService>().ConfigurationManager;
                        var deviceSectionName = _targetDevice.PIN.ToString();
                        
                        ConfigurationSection deviceSection = config.LoadOrCreateConfigurationSection(config.DeviceConfiguration, deviceSectionName);
                        ConfigurationSetting updateSetting = config.LoadOrCreateConfigurationSetting(deviceSection, "UpdateVersion", "");
                        updateSetting.SetValue<string>(_loadManager.UpdateVersion);
                        updateSetting.Commit();

                        config.Commit();
                        service.SaveConfiguration();
                    }
                }

                /// <summary>
                /// Clears version and availability after a successful update, writes the cleared
                /// value to the stored UpdateVersion, and saves.
                /// </summary>
                private void ClearCachedUpdateVersion()
                {
                    LogService.Logger.InfoFormat("{0} Clean the cached bundle verion.", LogID);
                    _loadManager.DeviceUpdateVersion = null;
                    _loadManager.UpdateVersion = null;
                    _loadManager.DeviceUpdateAvailable = false;

                    // Update Config file
                    ConfigurationService service = _mainViewModel.Resolver.Resolve<ConfigurationService>();
                    ConfigurationManager config = _mainViewModel.Resolver.Resolve<ConfigurationService>().ConfigurationManager;
                    
                    var deviceSectionName = _targetDevice.PIN.ToString();
                    ConfigurationSection deviceSection = config.LoadOrCreateConfigurationSection(config.DeviceConfiguration, deviceSectionName);
                    ConfigurationSetting updateSetting = config.LoadOrCreateConfigurationSetting(deviceSection, "UpdateVersion", "");

                    updateSetting.SetValue<string>(_loadManager.UpdateVersion);
                    updateSetting.Commit();

                    config.Commit();
                    service.SaveConfiguration();
                }

                /// <summary>
                /// Sets the WebSL and provisioning flags passed to the loader. Both are forced on
                /// for dead devices, and WebSL alone is forced on for one device class. Otherwise
                /// the policy manager decides both. The result is copied to the IT policy cache,
                /// and an available update from the Net source is withdrawn when WebSL ends up off.
                /// </summary>
                private void UpdateDeviceWebSLEnabled(object token, bool deviceDead)
                {
                    if (IsPlaybookDevice() || deviceDead)
                    {
                        _isWebSLEnabled = true;

                        if (deviceDead)
                        {
                            _isProvisioning = true;
                        }
                    }
                    else
                    {
                        _isWebSLEnabled = _mainViewModel._policyManager.IsWebSLEnabled(token, _targetDevice, ref _isProvisioning);
                    }

                    _mainViewModel._itPolicy.DevicePolicyWebSLEnabled = _isWebSLEnabled;

                    if (!_mainViewModel._itPolicy.DevicePolicyWebSLEnabled &&
                        _loadManager.DeviceUpdateAvailable && 
                        _loadManager.DeviceUpdateSource == SourceType.Net)
                    {
                        LogService.Logger.InfoFormat("Websl disabled by it policy.");
                        _loadManager.DeviceUpdateAvailable = false;
                        _loadManager.DeviceUpdateVersion = null;
                    }
                }

                private bool IsPlaybookDevice()
                {
                    return _targetDevice.DeviceClass == DeviceClassType.Playbook;
                }

              
                /// <summary>
                /// _sessionType, _targetDevice and the WebSL flags are set while the session starts
                /// and are read by later callbacks on other threads.
                /// </summary>
                private readonly MyGallaViaViewModel _mainViewModel;
                private HiddenWindow _hiddenWindow;
                private ILoaderClient _loaderClient;
                
                private IDevice _targetDevice;

                private LoaderSessionType _sessionType;
                private readonly DeviceLoadManager _loadManager;
                private bool _isWebSLEnabled;
                private bool _isProvisioning;
                private bool _deviceUpdateNotifySubscribe;
                private string _emailAddress;
                private bool _isValid;
                private readonly object _lock;

                /// <summary>
                /// Thread-pool task of a check. Invalidate waits for it to end.
                /// </summary>
                private Task _taskDeviceUpdate;

                #region IDeviceClient Members

                /// <summary>
                /// Identity reported to the device layer as an IDeviceClient: a fixed name and
                /// status. LoadOperationContextString supplies no value.
                /// </summary>
                public string Name
                {
                    get
                    {
                        return "DeviceLoaderSession";
                    }
                }

                public string Status
                {
                    get
                    {
                        return "DeviceLoaderSession Status";
                    }
                }

                bool IDeviceClient.LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
                {
                    return false;
                }
                #endregion
            }
            

            /// <summary>
            /// _targetDevice is the only device the manager accepts requests for. _activeSession is
            /// the latest session, which may already be invalid.
            /// </summary>
            readonly MyGallaViaViewModel _mainViewModel;
            IDevice _targetDevice;
            DeviceLoaderSession _activeSession;

            /// <summary>
            /// Last cached apps version of an update. Sessions write it, and CheckAutoUpdate
            /// compares it with the best bundle.
            /// </summary>
            public string UpdateVersion;
            private bool _deviceUpdateAvailable;
            private bool _manualDeviceUpdateEnabled;
            private string _deviceUpdateVersion;
            #endregion
        }

        #endregion
    }
}
