/*
 * Drives the IP modem feature for the application's current device. It decides whether the tray,
 * its keep-active view and the tools-menu entries are shown, runs connect and disconnect, and
 * turns connection events and periodic statistics into bindable status text and error state.
 * Device-manager events feed CurrentDeviceChangedEventHandler, which checks device support, the
 * vendor blacklist and IT policy, then calls DataModemStatus to swap the tracked connection and
 * its event handler. Launch either acquires the device over Bluetooth and requests a modem
 * connection, or disconnects on the thread pool; connection events return through
 * IPModemConnectionHander into UpdateConnectionStatus. Device, connection, progress and status are
 * guarded by one lock object, and UI-bound work is pushed onto the Dispatcher.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using Microsoft.Practices.Composite;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;

using CalneVio.Common;
using static CalneVio.Common.Commands.InternalCommands;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Extensions;
using CalneVio.Common.Logging;
using CalneVio.Common.Policy;
using CalneVio.IPModem.View;
using CalneVio.IPModem.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.Device.DataModem;
using CalneVio.Services.Device.Events;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.PolicyManager;
using CalneVio.Services.Tasks;

using IPModemResources = CalneVio.IPModem.Resources.Language;

namespace CalneVio.IPModem.ViewModel
{
    /// <summary>
    /// Implements IDataModemConnectionEventNotify and passes itself to RequestDataModemConnection
    /// as that argument. Its bindable properties serve the tray view, which is built with this
    /// instance, and the tools-menu items, whose DataContext is set to it.
    /// </summary>
    public class IPModemMainViewModel : ViewModelBase, IDataModemConnectionEventNotify
    {
        #region fields

        // Commands
        public CommandBase IPModemConnectionCommand { get; set; }             // IPModem Connection.
        /// <summary>
        /// Launch toggles: with no connected modem it runs the connect flow, otherwise it
        /// disconnects. It shares IPModemCanExecute with IPModemConnectionCommand, so both are
        /// disabled while InProgress is set.
        /// </summary>
        public CommandBase IPModemLaunchCommand { get; set; }                 // IPModem Connection Launch.
        /// <summary>
        /// Created without a CanExecute predicate, so dismissing the error is available whatever
        /// the device state.
        /// </summary>
        public CommandBase IPModemCloseErrorCommand { get; set; }             // Clear error message.

        IUnityContainer _unityContainer;

        IEventAggregator _eventAggregator;
        IPolicyManager _policyManager;

        // Current Device
        bool CanDisplayTray;
        IDevice CurrentDevice { get; set; }

        /// <summary>
        /// Backing field for ModemConnection; read and write it through the property so each access
        /// takes _lockStatus.
        /// </summary>
        IDataModemConnection _modemConnection;
        /// <summary>
        /// Holds the connection of CurrentDevice, or the one returned by
        /// RequestDataModemConnection, and is null when there is none. IPModemEnabled,
        /// UpdateStatistic and Disconnect all read it.
        /// </summary>
        IDataModemConnection ModemConnection 
        { 
            get
            {
                lock (_lockStatus)
                {
                    return _modemConnection;
                }
            }
            set
            {
                lock (_lockStatus)
                {
                    _modemConnection = value;
                }
            }
        }

        /// <summary>
        /// The single lock for device, connection and status changes. C# locks are re-entrant, so
        /// the nested acquisitions here do not deadlock on one thread. Examples are the property
        /// accessors inside locked blocks and DataModemStatus inside
        /// CurrentDeviceChangedEventHandler.
        /// </summary>
        object _lockStatus;

        // Properties
        bool _inProgress;
        /// <summary>
        /// Only a cache of what LaunchMenuText last returned; the getter recomputes it on every
        /// read from IPModemEnabled.
        /// </summary>
        string _launchMenuText;
        string _status;
        string _statusExtra;

        /// <summary>
        /// Set by the background profile-manager initialization; until then
        /// CurrentDeviceChangedEventHandler drops device updates.
        /// </summary>
        bool _initialized;
        /// <summary>
        /// These two flags back the Visibility properties and are written both by the device
        /// support checks and by CheckITPolicy. CanDisplayTray records whether the current device
        /// passed the support checks, so that a policy which allows the feature can show them
        /// again.
        /// </summary>
        bool _showIPModemTray;
        bool _showIPModemMenu;

        bool _hasError;
        string _errorContent;
        string _extendedErrorContent;

        /// <summary>
        /// Holds at most one timer: IPModemDispatcherTimer stops and drops the old one before
        /// creating another. The timer ticks UpdateStatistic while the link is connected.
        /// </summary>
        DispatcherTimer dispatcherTimer;

        /// <summary>
        /// Wrappers around the view model's Dispatcher: the Invoke form blocks until the action has
        /// run, and the BeginInvoke form queues it and returns. Several callbacks here use them to
        /// reach the dispatcher thread, so replacing them changes how that work is marshalled.
        /// </summary>
        public Action<Action> UIActionInvoke { get; set; }
        public Action<Action> UIActionBeginInvoke { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Order matters. The lock exists before the event subscriptions whose handlers take it,
        /// and the commands exist before the menu items reference them. The device is first
        /// evaluated only after background initialization has set _initialized.
        /// </summary>
        public IPModemMainViewModel(IUnityContainer unityContainer)
        {
            _unityContainer = unityContainer;

            // Sets the resource culture so IPModemResources strings resolve in the thread's UI
            // culture.
            Language.Culture = Thread.CurrentThread.CurrentUICulture;

            UIActionInvoke = (uiAction) => { Dispatcher.Invoke(new Action( () => { uiAction.Invoke(); } )); };
            UIActionBeginInvoke = (uiAction) => { Dispatcher.BeginInvoke(new Action(() => { uiAction.Invoke(); })); };

            // Created before the event subscriptions below, because their handlers lock on it.
            _lockStatus = new object();

            // Eventing for device change.
            _eventAggregator = _unityContainer.Resolve<IEventAggregator>();
            // ThreadOption.UIThread delivers both events on the UI thread, so the handlers can
            // update bound properties directly.
            _eventAggregator.GetEvent<CurrentDeviceChangeEvent>().Subscribe(CurrentDeviceChangedEventHandler, ThreadOption.UIThread);            
            _eventAggregator.GetEvent<DeviceAttributesChangedEvent>().Subscribe(DeviceAttributesChangedEventHandler, ThreadOption.UIThread);

            // Setup Quit command
            DelegateCommand<QueryApplicationExitData> queryAppExitCommand = new DelegateCommand<QueryApplicationExitData>(OnQueryApplicationExit);
            // QueryApplicationExit lets this view model veto shutdown; ApplicationExit below
            // performs the disconnect once shutdown is confirmed.
            QueryApplicationExit.RegisterCommand(queryAppExitCommand);

            // Application Exit information information and perform the shutdown operations
            DelegateCommand<bool> appExitCommand = new DelegateCommand<bool>(OnApplicationExit);
            ApplicationExit.RegisterCommand(appExitCommand);

            // Commands
            IPModemConnectionCommand = new CommandBase((p) => IPModemConnectionExecute(), (p) => IPModemCanExecute());

            // The settings dialog and the launch action both need an online, Bluetooth-capable
            // device with no operation in progress.
            IPModemLaunchCommand = new CommandBase((p) => IPModemLaunchExecute(), (p) => IPModemCanExecute());

            IPModemCloseErrorCommand = new CommandBase((p) => IPModemCloseErrorExecute());

            // Initialize data.
            Status = IPModemResources.IPModemStatus;
            // Status starts as the idle text. The keep-active view model is created here because
            // OnQueryApplicationExit and OnApplicationExit read its KeepActive flag.
            KeepActiveViewModel = new KeepActiveViewModel(_unityContainer);

            // IT Policies
            _policyManager = _unityContainer.Resolve<IPolicyManager>();           
            // Tray and menu visibility is re-evaluated whenever policy changes. The first
            // CheckITPolicy call below runs before any device is known, so CanDisplayTray is still
            // false and the call can only hide the UI, not show it.
            PolicyCommands.PolicyChangedCommand.RegisterCommand(new CommandBase((arg) => PolicyChangedHandler()));
            CheckITPolicy();

            // IP Modem Tray- Open Connection UI.
            var menuLaunch = CreateMenuItem(null, IPModemLaunchCommand); 
            var menuSettings = CreateMenuItem(IPModemResources.IPModemMenuTextSettings, IPModemConnectionCommand);
            var menuSep = new Separator();

            // The Binding objects below have no Source, so they resolve against the DataContext
            // set here.
            menuLaunch.DataContext = this;
            menuSettings.DataContext = this;
            menuSep.DataContext = this;

            // Add to CAG Tools Menu.            
            IRegionManager regionManager = _unityContainer.Resolve<IRegionManager>();
            // One try covers every region step. If any step throws, for example on a missing
            // IPModem or ToolsMenu region, the later steps are skipped, including the menu
            // bindings, and only a log entry remains.
            try
            {
                IPModemTrayView trayView = new IPModemTrayView(this);
                regionManager.Regions["IPModem"].Add(trayView);

                regionManager.RegisterViewWithRegion("IPModemKeepActive", () => new KeepActiveView(this.KeepActiveViewModel));

                regionManager.Regions["ToolsMenu"].Add(menuLaunch, 10);
                regionManager.Regions["ToolsMenu"].Add(menuSettings, 11);
                regionManager.Regions["ToolsMenu"].Add(menuSep, 12);

                // The launch item's header follows LaunchMenuText, so it reads as connect or
                // disconnect. All three items share one visibility binding to ShowIPModemMenu.
                Binding bindingMenu = new Binding();
                bindingMenu.Path = new PropertyPath("LaunchMenuText");
                menuLaunch.SetBinding(MenuItem.HeaderProperty, bindingMenu);

                Binding bindingShowMenu = new Binding();
                bindingShowMenu.Path = new PropertyPath("ShowIPModemMenu");
                menuLaunch.SetBinding(MenuItem.VisibilityProperty, bindingShowMenu);
                menuSettings.SetBinding(MenuItem.VisibilityProperty, bindingShowMenu);
                menuSep.SetBinding(MenuItem.VisibilityProperty, bindingShowMenu);
            }
            catch (Exception e)
            {
                LogService.Logger.Error("Problem during CAG region registration for IPModem connection tray.", e);
            }

            // Start Initialization process
            Task currentTask = new Task("IPModem Initialize ProfileManager", LogService.Logger);
            // The profile manager is initialized off the UI thread, and _initialized is set only
            // after Initialize returns.
            currentTask.AddOperation(new Operation(
                () =>
                {
                    DataModemProfileManager.Initialize();
                    _initialized = true;
                }));

            currentTask.AddOperation(new Operation(
                () =>
                {
                    // Device events that arrived before _initialized was set were dropped. This
                    // step therefore feeds the device manager's current device through the normal
                    // handler on the dispatcher thread.
                    UIActionBeginInvoke.Invoke(new Action(() =>
                    {                        
                        // Initialize Device if it exists to start state machine.
                        IDeviceManager deviceManager = _unityContainer.Resolve<IDeviceManager>();
                        if (deviceManager == null)
                        {
                            return;
                        }

                        // Passing the current device, possibly null, runs the same support, policy
                        // and connection checks as a device change event.
                        CurrentDeviceChangedEventHandler(deviceManager.CurrentDevice);
                    }));
                }));

            // The constructor returns without waiting. The tray and menu stay hidden, since both
            // flags start false, until the replayed device passes the checks.
            currentTask.RunOnNewThread();
        }

        /// <summary>
        /// The launch item is created with a null header because its header is bound to
        /// LaunchMenuText once the regions are set up.
        /// </summary>
        MenuItem CreateMenuItem(string text, ICommand cmd)
        {
            MenuItem menuitem = new MenuItem();
            menuitem.Header = text;
            menuitem.Command = cmd;
            return menuitem;
        }

        /// <summary>
        /// Vetoes shutdown while a modem link is up and keep-active is off. A non-interactive exit
        /// is cancelled outright; an interactive one asks through CloseViewModel unless its
        /// DontShowMessage is set. If e.Cancel was already set, nothing is done.
        /// </summary>
        void OnQueryApplicationExit(QueryApplicationExitData e)
        {
            // Already cancelled, so do not perform any actions.
            if (e.Cancel)
            {
                return;
            }

            // Check WWAN status if then need to be Disconnected.
            if (CurrentDevice != null &&
                IPModemEnabled &&
                (KeepActiveViewModel.KeepActive == false))
            {
                // Without a user to ask, the exit is refused while the link is up.
                if (!e.IsInteractive)
                {
                    LogService.Logger.InfoFormat("Cancel non interactive application exit.");
                    e.Cancel = true;
                    return;
                }

                CloseViewModel closeViewModel = new CloseViewModel(_unityContainer);
                if (!closeViewModel.DontShowMessage)
                {
                    bool? result = closeViewModel.ShowView(Application.Current.MainWindow);
                    // A dialog closed without an answer (null) counts the same as false and
                    // cancels the exit; only true lets shutdown continue.
                    if (result == null || result == false)
                    {
                        LogService.Logger.InfoFormat("Cancel interactive application exit.");
                        e.Cancel = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Runs once shutdown is decided; a false result means it was not confirmed, and the
        /// connection is left alone. Under the same three conditions as the exit query, the link is
        /// disconnected synchronously on the calling thread.
        /// </summary>
        void OnApplicationExit(bool result)
        {           
            if (!result)
                return;

            // Check WWAN status if then need to be Disconnected.
            if (CurrentDevice != null &&
                IPModemEnabled &&
                (KeepActiveViewModel.KeepActive == false))
            {            
                Disconnect();
            }            
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setter raises only InProgress. ShowWaiting, ShowToolTip and the commands' CanExecute
        /// depend on it, so callers raise ShowWaiting and call InvalidateRequerySuggested
        /// themselves.
        /// </summary>
        public bool InProgress
        {
            get { return _inProgress; }
            set { 
                _inProgress = value; 
                OnPropertyChanged("InProgress");
            }
        }

        public KeepActiveViewModel KeepActiveViewModel { get; set; }

        /// <summary>
        /// True only when a connection exists and reports Connected. It reads the connection's live
        /// Status, not the last status passed to UpdateConnectionStatus.
        /// </summary>
        public bool IPModemEnabled
        {
            get
            {
                lock (_lockStatus)
                {
                    return (ModemConnection != null &&
                            ModemConnection.Status == DataModemConnectionStatus.Connected);
                }
            }
        }

        /// <summary>
        /// Recomputed on every read; bindings see a change only when UpdateConnectionStatus raises
        /// LaunchMenuText.
        /// </summary>
        public string LaunchMenuText
        {
            get
            {
                if (IPModemEnabled)
                { _launchMenuText = IPModemResources.IPModemMenuDisconnectText; }
                else
                { _launchMenuText = IPModemResources.IPModemMenuText; }
                return _launchMenuText;
            }
        }

        public string Status
        {
            get { return _status; }
            set { 
                _status = value; 
                OnPropertyChanged("Status");
            }
        }

        /// <summary>
        /// Setting it also raises ShowStatusExtra, which is Visible only for a non-empty value.
        /// UpdateStatistic fills it with the total kilobytes while connected.
        /// </summary>
        public string StatusExtra
        {
            get { return _statusExtra; }
            set
            {
                _statusExtra = value;
                OnPropertyChanged("StatusExtra");
                OnPropertyChanged("ShowStatusExtra");
            }
        }

        /// <summary>
        /// Sent and Received are plain auto-properties with no notification; UpdateStatistic raises
        /// their changes after writing them.
        /// </summary>
        public string Sent { get; set; }

        public string Received { get; set; }

        /// <summary>
        /// Read-only views of _showIPModemTray and _showIPModemMenu. Any code that changes those
        /// fields must raise these names itself, as CurrentDeviceChangedEventHandler and
        /// CheckITPolicy do.
        /// </summary>
        public Visibility ShowIPModemTray
        {
            get { 
                if(!_showIPModemTray)
                { return Visibility.Collapsed; }
                else
                { return Visibility.Visible; }              
            }            
        }

        public Visibility ShowIPModemMenu 
        { 
            get {                 
                if(!_showIPModemMenu)
                { return Visibility.Collapsed; }
                else
                { return Visibility.Visible; }              
            } 
        }

        public Visibility ShowStatusExtra
        {
            get
            {
                if (!String.IsNullOrEmpty(StatusExtra))
                { return Visibility.Visible; }
                else
                { return Visibility.Collapsed; }
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the indicator's layout space while idle. ShowToolTip
        /// is its exact inverse on InProgress, so the tooltip and the waiting indicator are never
        /// visible together.
        /// </summary>
        public Visibility ShowWaiting
        {
            get 
            {
                if (!InProgress)
                { return Visibility.Hidden; }
                else
                { return Visibility.Visible; }
            }
        }

        /// <summary>
        /// The close control is visible only while connected; it is Hidden otherwise, so the layout
        /// does not shift.
        /// </summary>
        public Visibility ShowClose
        {
            get 
            {
                if (!IPModemEnabled)
                { return Visibility.Hidden; }
                else
                { return Visibility.Visible; }
            }
        }

        public Visibility ShowToolTip
        {
            get 
            {
                if (!InProgress)
                { return Visibility.Visible; }
                else
                { return Visibility.Hidden; }
            }
        }

        /// <summary>
        /// Chooses the text from IPModemEnabled: IPModemStatusConnect when not connected,
        /// IPModemStatusDisconnected when connected.
        /// </summary>
        public string ToolTipText
        {
            get
            {
                if (!IPModemEnabled)
                { return IPModemResources.IPModemStatusConnect; }
                else
                { return IPModemResources.IPModemStatusDisconnected; }                
            }
        }
        #endregion

        #region Error

        /// <summary>
        /// Error state is three fields that bindings read through HasError, ErrorContent and
        /// ExtendedErrorContent. They are set together, and each change is raised so the error
        /// panel refreshes as a unit.
        /// </summary>
        public void SetError(string errorText, string extendedErrorText)
        {
            _errorContent = errorText;
            _extendedErrorContent = extendedErrorText;
            _hasError = true;
            OnPropertyChanged("ExtendedErrorContent");
            OnPropertyChanged("ErrorContent");
            OnPropertyChanged("HasError");
        }

        /// <summary>
        /// Called when a new connection is tracked, at the start of every launch, and by
        /// IPModemCloseErrorCommand.
        /// </summary>
        public void ResetError()
        {
            _errorContent = null;
            _extendedErrorContent = null;
            _hasError = false;
            OnPropertyChanged("HasError");
            OnPropertyChanged("ExtendedErrorContent");
            OnPropertyChanged("ErrorContent");
        }

        public bool HasError
        {
            get { return _hasError; }
        }

        public string ErrorContent
        {
            get { return _errorContent; }
        }

        public string ExtendedErrorContent
        {
            get { return _extendedErrorContent; }
        }

        #endregion

        #region Data Modem Service

        /// <summary>
        /// Reconciles the tracked connection with CurrentDevice.DataModemConnection. When they
        /// differ, it moves the event handler from the old connection to the new one, so events
        /// from a replaced connection stop arriving. It then refreshes status from the new
        /// connection's current state. An unchanged connection returns early inside the lock, which
        /// also skips the requery at the end.
        /// </summary>
        void DataModemStatus()
        {
            lock (_lockStatus)
            {
                StatusExtra = null;
                try
                {
                    // A null device yields a null connection, which is then compared like any
                    // other value.
                    IDataModemConnection newConnection = (CurrentDevice != null) ? CurrentDevice.DataModemConnection : null;

                    LogService.Logger.InfoFormat(
                        "DataModemStatus Update. Current: {0} New: {1}",
                        ModemConnection,
                        newConnection);

                    // Validate the update connection to ensure that it really has changed before we attempt to do anything here.    
                    if ((ModemConnection != null && (ModemConnection.Equals(newConnection) == true)) ||
                        (ModemConnection == null && newConnection == null))
                    {
                        LogService.Logger.InfoFormat(
                            "DataModemStatus Update. No change, ignore.");
                        return;
                    }

                    // New connection different so ensure that the old connection handlers are released from since eventing will be busted if something is registered and
                    // the device is change too often.
                    if (ModemConnection != null)
                    {
                        // Unsubscribing before the reference is replaced keeps repeated device
                        // switches from stacking handlers on one connection.
                        ModemConnection.EventConnection -= IPModemConnectionHander;
                    }

                    // Store new connection.
                    ModemConnection = newConnection;

                    // Only if the new connection exists.
                    if (ModemConnection != null)
                    {
                        // On new connection then re-register for events and reset error if present.
                        ModemConnection.EventConnection += IPModemConnectionHander;
                        ResetError();

                        // InProgress and the connecting text are set first; UpdateConnectionStatus
                        // then clears them for a Connected, Disconnected or Failed connection.
                        // Example: a device that arrives already Connected ends with InProgress
                        // false, the connected text and the statistics timer running.
                        InProgress = true;
                        Status = IPModemResources.IPModemStatusConnecting;
                        
                        // Set connection state after registeing for events so that there is not chance to miss a state change event.
                        UpdateConnectionStatus(newConnection.Status);
                    }
                    else
                    {
                        //if ModemConnection for the new device is null update the IPModem UI.
                        IPModemDispatcherTimer(IPModemEnabled);
                        // With no connection, IPModemEnabled is false at this point, so the timer
                        // is stopped before the status returns to idle.
                        UpdateConnectionStatus(DataModemConnectionStatus.Disconnected);
                    }
                }
                catch (DataModemException ex)
                {
                    LogService.Logger.Error("Problem during detect IPModem", ex);
                }
                catch (Exception ex)
                {
                    LogService.Logger.Error("Exception during detect IPModem", ex);
                }
            }

            // Asks WPF to re-query CanExecute after the lock is released, so the menu and tray
            // commands pick up the new connection state.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Only the DataModemConnection property matters. The update is queued on the Dispatcher,
        /// so DataModemStatus runs on the dispatcher thread whichever thread raised the event.
        /// </summary>
        void CurrentDevicePropertiesChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DataModemConnection")
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    LogService.Logger.InfoFormat("Device DataModemConnection property update.");
                    DataModemStatus();
                }));
            }
        }

        /// <summary>
        /// Reacts only to a DesktopPresence or Features change on the current device; other devices
        /// and other attributes are ignored. The same device object goes back through
        /// CurrentDeviceChangedEventHandler, where deviceChanged is false. A running link's status
        /// is then kept unless the device went offline or lost Bluetooth support.
        /// </summary>
        internal void DeviceAttributesChangedEventHandler(IDeviceAttributeChangedEventData eventData)
        {
            // Only processed attribute changes for the current device.
            if (eventData.Device.Equals(CurrentDevice) == false)
            {
                return;
            }

            if (eventData.ChangedAttribute != DeviceAttributeChangeItem.DesktopPresence &&
                eventData.ChangedAttribute != DeviceAttributeChangeItem.Features)
            {
                return;
            }

            CurrentDeviceChangedEventHandler(eventData.Device);
        }


        /// <summary>
        /// Applies a new or re-reported device. It swaps the PropertyChanged subscription, resets
        /// status when the device cannot carry the link, decides support from capabilities and the
        /// vendor blacklist, and shows or hides the tray and menu. It then applies IT policy and
        /// reconciles the connection through DataModemStatus, which runs even for a null-to-null
        /// update once initialized.
        /// </summary>
        internal void CurrentDeviceChangedEventHandler(IDevice newDevice)
        {
            lock (_lockStatus)
            {            
                // Dropped updates are not queued; the initialization task replays the current
                // device instead.
                if (!_initialized)
                {
                    LogService.Logger.InfoFormat("Datamodem not yet initialized ignore device update");
                    return;
                }

                // Only null to null is skipped: an unchanged device, as a Features or
                // DesktopPresence update passes it, has its support and online state checked again.
                if (CurrentDevice != null || newDevice != null)
                {
                    LogService.Logger.InfoFormat("Updating the modem device.  Device: {0}", (newDevice == null) ? "null" : newDevice.ToString());

                    // On new device change setup new handlers.
                    if(CurrentDevice != null)
                    {
                        // The old subscription is removed before CurrentDevice is replaced, and it
                        // is added back below only for a supported device. A re-checked device
                        // therefore never carries two handlers from this method.
                        CurrentDevice.PropertyChanged -= CurrentDevicePropertiesChanged;
                    }

                    // Computed before CurrentDevice is overwritten. Example: old null and new D
                    // gives true; old D and new D (Equals) gives false; old D and new null gives
                    // true.
                    bool deviceChanged = (CurrentDevice == null) ? (newDevice != null) : !CurrentDevice.Equals(newDevice);
                    CurrentDevice = newDevice;

                    // Clear the connection status and reset UI if new device without datamodem or different device.
                    if (CurrentDevice == null || !CurrentDevice.IsOnline || !CurrentDevice.TransportSupported(TransportType.Bluetooth))
                    {                        
                        // A missing, offline or non-Bluetooth device cannot carry the link, so
                        // progress and status return to idle even when deviceChanged is false.
                        InProgress = false;
                        Status = IPModemResources.IPModemStatus;
                        StatusExtra = null;
                    }
                    
                    if (CurrentDevice != null)
                    {
                        // Support starts from the device capability flag and can only be narrowed
                        // by the vendor check below.
                        bool deviceSupported = CurrentDevice.Capabilities.ServiceDatamodemSupported;

                        // Check device support for IPModem                        
                        if (deviceSupported == false)
                        {
                            LogService.Logger.InfoFormat("Device does not support datamodem service. Device: {0}", CurrentDevice);
                        }

                        // Check if the device can be supported with the existing UI and service.
                        if(CurrentDevice.VendorID != null)
                        {
                            if (deviceSupported)
                            {
                                try
                                {
                                    // When VendorID is null the blacklist check is skipped, and
                                    // the capability flag alone decides. If IsVendorBlacklisted
                                    // throws, deviceSupported keeps its true value and the device
                                    // is treated as supported.
                                    deviceSupported = !DataModemProfileManager.IsVendorBlacklisted((uint)CurrentDevice.VendorID);

                                    if (deviceSupported == false)
                                    {
                                        LogService.Logger.InfoFormat("Carrier does not support datamodem service. Device: {0}", CurrentDevice);
                                    }
                                }
                                catch (DataModemException ex)
                                {
                                    LogService.Logger.Error("Problem during checking if the device is in the Blacklist", ex);
                                }
                                catch (Exception ex)
                                {
                                    LogService.Logger.Error("Exception during checking if the device is in the Blacklist", ex);
                                }
                            }
                        }
                                            
                        // Check if supported by the device before allowing the view and controller to proceed with operations.
                        if (deviceSupported)
                        {
                            // Clear Status; a re-check of the same device keeps its modem link status.
                            if (deviceChanged)
                            {
                                InProgress = false;
                                Status = IPModemResources.IPModemStatus;
                                StatusExtra = null;
                            }

                            // Enable UI and control
                            _showIPModemTray = true;
                            // CanDisplayTray records that the device passed, so CheckITPolicy can
                            // show the UI again after a policy change. Raising StatusExtra
                            // refreshes the status line that may have been cleared above.
                            _showIPModemMenu = true;
                            CanDisplayTray = true;

                            OnPropertyChanged("ShowIPModemTray");
                            OnPropertyChanged("ShowIPModemMenu");
                            OnPropertyChanged("StatusExtra");

                            // Register to receive device connection updates if supported.
                            CurrentDevice.PropertyChanged += CurrentDevicePropertiesChanged;
                        }
                        else
                        {
                            // Disable UI and control for devices not supported.
                            _showIPModemTray = false;
                            _showIPModemMenu = false;
                            CanDisplayTray = false;

                            OnPropertyChanged("ShowIPModemTray");
                            OnPropertyChanged("ShowIPModemMenu");
                        }

                        // Runs after the support decision, so a policy that forbids the feature
                        // hides the tray and menu even for a supported device.
                        CheckITPolicy();
                    }                    
                }

                DataModemStatus();
            }

            CommandManager.InvalidateRequerySuggested();
        }
        #endregion

        #region Connect/Disconnect

        /// <summary>
        /// All four conditions must hold. InProgress is set during connect, disconnect and
        /// connecting states, which disables both commands until it is cleared.
        /// </summary>
        internal bool IPModemCanExecute()
        {
            return ((CurrentDevice != null) &&
                    CurrentDevice.IsOnline &&
                    CurrentDevice.TransportSupported(TransportType.Bluetooth) &&
                    !InProgress);
        }

        /// <summary>
        /// Opens the connection settings dialog for CurrentDevice. If the profile manager's
        /// initialization recorded an error, a message box reports it instead and no dialog opens.
        /// </summary>
        internal void IPModemConnectionExecute()
        {
            DataModemErrorCode errorCode = DataModemProfileManager.DataModemInitializeErrorCode;
            if (errorCode != DataModemErrorCode.NoError)
            {
                LogService.Logger.ErrorFormat("DataModemProfileManager initialization failed. Error: {0}", errorCode);

                MessageDialogBox.ShowMessage(
                                    CalneVio.Common.Resources.Language.ProductName,
                                    IPModemResources.IPModemErrorHeader,
                                    IPModemResources.IPModemErrorInitializationFailed,
                                    MessageBoxImage.Error,
                                    MessageBoxButton.OK);

                return;
            }

            IPModemConnectionViewModel ipModemConnectionViewModel = new IPModemConnectionViewModel(this, _unityContainer, CurrentDevice);
            ipModemConnectionViewModel.ShowView(Application.Current.MainWindow);
        }

        internal void IPModemCloseErrorExecute()
        {
            ResetError();
        }

        /// <summary>
        /// Returns false after showing an error only when the device has a vendor ID, the profile's
        /// APN is non-null and that APN is blacklisted for the vendor. Otherwise one of the early
        /// checks returns true. Only a null Apn skips the check; an empty string is still passed to
        /// IsApnBlacklisted.
        /// </summary>
        internal bool ValidateApn(IDevice device, IDataModemConnectionProfile profile)
        {
            // Only validate apn if device is valid.
            if (device == null)
            {
                return true;
            }

            // We know the library will validate the vendor and if supported since the Apis will properly fail thus ignore null check for 
            // vendor here.
            if (device.VendorID == null)
            {
                return true;
            }

            // Empty apn will default so allowed with all connections.
            if (profile.Apn == null)
            {
                return true;
            }

            // Check Blacklist based upon the vendor.
            if (!DataModemProfileManager.IsApnBlacklisted(profile.Apn, (uint)device.VendorID))
            {
                return true;
            }

            // Preset to restrict profiles not carrier or if read only is not set.
            bool presentErrorWithCarrierProfileRestriction = false;
            // The message differs only by profile type: a carrier profile whose APN is read-only
            // gets the carrier-restriction text, and any other profile gets the user-entered APN
            // text.
            if (profile.IsCarrierProfile == true)
            {
                IDataModemCarrierConnectionProfile carrierProfile = profile as IDataModemCarrierConnectionProfile;
                if (carrierProfile != null && carrierProfile.ApnReadOnly)
                {
                    presentErrorWithCarrierProfileRestriction = true;
                }
            }

            // User input apn - empty apn skips blacklist check.
            MessageDialogBox.ShowMessage(
                IPModemResources.IPModemMessageTitle,
                IPModemResources.IPModemInvalidProfileHeader,
                presentErrorWithCarrierProfileRestriction ? IPModemResources.IPModemErrorCarrierProfileApnBlackListed : IPModemResources.IPModemErrorInputApnBlackListed,
                MessageBoxImage.Error,
                MessageBoxButton.OK);

            return false;
        }

        /// <summary>
        /// Runs the command's synchronous part under _lockStatus, including the modal dialogs. When
        /// not connected, it checks initialization, obtains or asks for a profile, validates its
        /// APN, optionally confirms, and requests the device; the connection itself is made in the
        /// acquire callback. When connected, it hands Disconnect to the thread pool. Every early
        /// return clears the InProgress flag set at the start.
        /// </summary>
        internal void IPModemLaunchExecute()
        {  
            lock (_lockStatus)
            {
                // Clear Connection Error.
                ResetError();

                // Disable menu and update UI to indicate connect operation in progress.
                InProgress = true;
                // Requeried at once, so both commands disable while the dialogs below are open and
                // the request is pending.
                CommandManager.InvalidateRequerySuggested();                

                // Connect.
                if (!IPModemEnabled)
                {
                    // Get new profile before connecting.
                    // Check if the DMS is functioning properly
                    DataModemErrorCode defaultErrorCode = DataModemProfileManager.DataModemInitializeErrorCode;
                    // A failed profile-manager initialization is shown through the error panel
                    // here, not through a message box as in IPModemConnectionExecute.
                    if (defaultErrorCode != DataModemErrorCode.NoError)
                    {
                        HandleErrorModemService(defaultErrorCode);
                        InProgress = false;
                        return;
                    }

                    // Check if current connection profile is valid, or ask to select one.
                    IPModemConnectionViewModel connectionViewModel = new IPModemConnectionViewModel(this, _unityContainer, CurrentDevice);
                    // GetCurrentProfile fills CurrentProfile when one is configured. With none,
                    // the user is first told and then shown the connection dialog; a null or false
                    // result from either ends the launch.
                    connectionViewModel.GetCurrentProfile();
                    if (connectionViewModel.CurrentProfile == null)
                    {
                        IPModemConfigurationMessageViewModel connectionMessageViewModel = new IPModemConfigurationMessageViewModel();
                        bool? result = connectionMessageViewModel.ShowView(Application.Current.MainWindow);
                        if (result == null || result == false)
                        {
                            InProgress = false;
                            return;
                        }

                        result = connectionViewModel.ShowView(Application.Current.MainWindow);
                        if (result == null || result == false)
                        {
                            InProgress = false;
                            return;
                        }
                    }

                    // At this point if no connection profile exists then it is an error.
                    if (connectionViewModel.CurrentProfile == null)
                    {
                        // Reached when the dialog closed with true but still no profile was set.
                        SetError(IPModemResources.IPModemError);
                        InProgress = false;
                        return;
                    }                  
          
                    // Validate the APN if custom APN, or if selected from list.
                    // (Custom APN can be selected in the configuration, but not in the normal profile.)
                    if (!ValidateApn(CurrentDevice, connectionViewModel.CurrentProfile))
                    {                      
                        LogService.Logger.ErrorFormat("ValidateApn failed");
                        InProgress = false;
                        return;
                    }

                    // Show start connection message.
                    IPModemStartConnectionViewModel startConnectionViewModel = new IPModemStartConnectionViewModel(_unityContainer);

                    // The start confirmation can be switched off through its DontShowMessage flag;
                    // a null or false result cancels the launch.
                    if (!startConnectionViewModel.DontShowMessage)
                    {
                        bool? result = startConnectionViewModel.ShowView(Application.Current.MainWindow);
                        if (result == null || result == false)
                        {
                            InProgress = false;
                            return;
                        }
                    }
                    // Raised by hand because the InProgress setter does not raise ShowWaiting.
                    OnPropertyChanged("ShowWaiting");
                    
                    // Request device from Device Service.
                    DeviceAcquireResult acquireResult = DeviceAcquireResult.NoError;

                    // The callback takes _lockStatus itself and posts error display through
                    // UIActionBeginInvoke, so it does not depend on the thread it is called on. A
                    // non-NoError value returned by the request itself is handled after this call.
                    acquireResult = CurrentDevice.AcquireDeviceRequest(
                                    new DeviceClient(),
                                    DevicePriority.Normal,
                                    -1,
                                    TransportType.Bluetooth,
                                    (acquiredDevice, token, result) =>
                                    {
                                        lock (_lockStatus)
                                        {
                                            // A failed acquisition reports an error, shows the
                                            // failed status and re-enables the commands; no
                                            // connection is requested.
                                            if (result != DeviceAcquireResult.NoError)
                                            {
                                                UIActionBeginInvoke.Invoke(() =>
                                                {
                                                    if (acquireResult == DeviceAcquireResult.TransportNotActive)
                                                    {
                                                        SetError(IPModemResources.IPModemNoBluetooth);
                                                    }
                                                    else
                                                    {
                                                        SetError(IPModemResources.IPModemError);
                                                    }
                                                });
                                                InProgress = false;
                                                Status = IPModemResources.IPModemStatusConnectionFailed;
                                                OnPropertyChanged("ShowWaiting");
                                                CommandManager.InvalidateRequerySuggested();
                                                return;
                                            }
                                                                                                   
                                            // Once working cross off some status.
                                            StatusExtra = null;
                                            // Acquisition succeeded: the status moves to
                                            // connecting and stays in progress until connection
                                            // events arrive through IPModemConnectionHander.
                                            Status = IPModemResources.IPModemStatusConnecting;

                                            // The returned connection replaces ModemConnection
                                            // directly. IPModemConnectionHander is passed to the
                                            // request here, rather than attached with += as in
                                            // DataModemStatus.
                                            try
                                            {
                                                // Once the device is retrieved, need to hook it up to start an IP modem connection.
                                                ModemConnection = CurrentDevice.RequestDataModemConnection(
                                                                    token,
                                                                    connectionViewModel.CurrentProfile,
                                                                    this,
                                                                    IPModemConnectionHander);
                                            }
                                            catch (DataModemException ex)
                                            {
                                                LogService.Logger.Error("Problem during RequestDataModemConnection", ex);

                                                // A cancelled request returns to the idle status
                                                // without an error. Any other DataModemException is
                                                // shown through HandleErrorModemService on the UI
                                                // thread, with the failed status.
                                                if (ex.ErrorCode == DataModemErrorCode.Canceled)
                                                {
                                                    // Title bar status go back to default if connection attempt canceled.
                                                    Status = IPModemResources.IPModemStatus;
                                                }
                                                else
                                                {
                                                    UIActionBeginInvoke.Invoke(() =>
                                                    {
                                                        HandleErrorModemService(ex);
                                                    });
                                                    Status = IPModemResources.IPModemStatusConnectionFailed;
                                                }

                                                InProgress = false;
                                                OnPropertyChanged("ShowWaiting");
                                                CommandManager.InvalidateRequerySuggested();
                                                return;
                                            }
                                            catch (Exception ex)
                                            {
                                                // Any other exception is logged, reported through
                                                // the error panel and ends the attempt with the
                                                // failed status.
                                                LogService.Logger.Error("Exception during RequestDataModemConnection", ex);
                                                UIActionBeginInvoke.Invoke(() =>
                                                {
                                                    if (acquireResult == DeviceAcquireResult.TransportNotActive)
                                                    {
                                                        SetError(IPModemResources.IPModemNoBluetooth);
                                                    }
                                                    else
                                                    {
                                                        SetError(IPModemResources.IPModemError);
                                                    }
                                                });
                                                InProgress = false;
                                                Status = IPModemResources.IPModemStatusConnectionFailed;
                                                OnPropertyChanged("ShowWaiting");
                                                CommandManager.InvalidateRequerySuggested();
                                                return;
                                            }
                                        }
                                    });

                    // A request that fails outright is reported here with the generic error.
                    // UIActionInvoke waits until the error is set before the status changes.
                    if (acquireResult != DeviceAcquireResult.NoError)
                    {
                        UIActionInvoke.Invoke(() =>
                        {
                            SetError(IPModemResources.IPModemError);
                        });
                        InProgress = false;
                        Status = IPModemResources.IPModemStatusConnectionFailed;
                        OnPropertyChanged("ShowWaiting");
                        CommandManager.InvalidateRequerySuggested();
                    }
                }
                else
                {
                    // If successful then disconnect, else do not bother.
                    Task disconnectTask = new Task("Disconnect IPModem");
                    // Disconnect runs on the thread pool. The completion operation then refreshes
                    // the timer and waiting indicator and clears InProgress.
                    disconnectTask.AddOperation(new Operation(
                        () =>
                        {
                            Disconnect();
                        }
                    ));

                    // Passes the live IPModemEnabled, so the timer follows whatever status the
                    // connection reports once Disconnect has returned.
                    Operation disconnectCompleteAction = new Operation(
                        () =>
                        {
                            IPModemProgressFinish(IPModemEnabled);
                            InProgress = false;
                            CommandManager.InvalidateRequerySuggested();
                        }
                    );

                    disconnectTask.WhenComplete(disconnectCompleteAction);
                    // On an exception the same completion is invoked by hand, so InProgress is
                    // cleared on both paths; the delegate then returns false.
                    disconnectTask.ExceptionDelegate = (ex) =>
                    {
                        LogService.Logger.Error("Exception occured in Modem Disconnect task", ex);
                        disconnectCompleteAction();
                        return false;
                    };

                    disconnectTask.RunOnThreadPool();
                }
            }
        }

        /// <summary>
        /// Shows the global roaming prompt through this view model's Dispatcher and returns true
        /// only when the answer is Continue.
        /// </summary>
        public bool ConfirmGlobalRoamingConnectionRequest()
        {
            return IPModemGlobalRoamingViewModel.Show(Dispatcher) == IPModemGlobalRoamingViewModel.PromptResult.Continue;
        }
        #endregion

        #region IPModem Connection

        /// <summary>
        /// Maps a connection status onto InProgress, Status, the statistics timer and error state.
        /// Connected, Disconnected and Failed end the operation; any other status counts as still
        /// connecting. Example: Failed clears InProgress, shows the failed text, sets the timer
        /// from the live IPModemEnabled and sets the generic error synchronously on the UI thread.
        /// </summary>
        void UpdateConnectionStatus(DataModemConnectionStatus status)
        {
            // No extra status right now.
            StatusExtra = null;

            LogService.Logger.InfoFormat("UpdateConnectionStatus. Status: {0}", status);

            bool modemEnabled = true;            
            switch (status)
            {
                // Normal Flow - Discovered/Connected/Disconnected.
                case DataModemConnectionStatus.Connected:
                    InProgress = false;
                    Status = IPModemResources.IPModemStatusConnected;
                    IPModemProgressFinish(IPModemEnabled);
                    break;
                case DataModemConnectionStatus.Disconnected:          
                    InProgress = false;
                    Status = IPModemResources.IPModemStatus;
                    IPModemProgressFinish(IPModemEnabled);
                    break;
                case DataModemConnectionStatus.Failed:
                    InProgress = false;
                    Status = IPModemResources.IPModemStatusConnectionFailed;
                    IPModemProgressFinish(IPModemEnabled);
                    UIActionInvoke.Invoke(() =>
                    {
                        SetError(IPModemResources.IPModemError);
                    });
                    break;
                default:
                    InProgress = true;
                    modemEnabled = false;
                    Status = IPModemResources.IPModemStatusConnecting;
                    break;
            }

            // Only the three terminal statuses notify the connection-dependent bindings: menu
            // text, close button and tooltip.
            if (modemEnabled)
            {
                OnPropertyChanged("IPModemEnabled");
                OnPropertyChanged("LaunchMenuText");
                OnPropertyChanged("IPModemEnabled");
                OnPropertyChanged("ShowClose");
                OnPropertyChanged("ShowToolTip");
                OnPropertyChanged("ToolTipText");
            }
            
        }

        /// <summary>
        /// Connection events are queued to the Dispatcher and handled under _lockStatus. The status
        /// is applied first, and any exception carried by the event then overrides the status text
        /// and error.
        /// </summary>
        void IPModemConnectionHander(object sender, ConnectionEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                lock (_lockStatus)
                {
                    LogService.Logger.InfoFormat("DataModem Status Update.  Status: {0}", e.Status);

                    UpdateConnectionStatus(e.Status);
                    if (e.ConnectionException != null)
                    {
                        HandleException(e.ConnectionException);
                    }
                }
            }));
        }

        /// <summary>
        /// A cancel returns the status to idle with no error. Other codes show an error, waiting on
        /// the UI thread through UIActionInvoke, plus the failed status. Either way the operation
        /// ends and the commands are requeried.
        /// </summary>
        void HandleException(DataModemException ex)
        {
            if (ex.ErrorCode == DataModemErrorCode.Canceled)
            {
                Status = IPModemResources.IPModemStatus;
            }
            else
            {
                UIActionInvoke.Invoke(() =>
                {
                    HandleErrorModemService(ex);
                });
                Status = IPModemResources.IPModemStatusConnectionFailed;
            }

            InProgress = false;
            OnPropertyChanged("ShowWaiting");
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// ModemConnection is copied under the lock, and Disconnect is called after the lock is
        /// released, so the lock is not held during that call. The reference is not cleared, while
        /// the shown status becomes idle. Errors are logged and not rethrown, so callers such as
        /// the exit path continue.
        /// </summary>
        void Disconnect()
        {
            try
            {
                IDataModemConnection connection = null;
                lock (_lockStatus)
                {
                    LogService.Logger.InfoFormat("Disconnect DataModem Connection");

                    if (ModemConnection == null)
                    {
                        LogService.Logger.ErrorFormat("Disconnect DataModem Connection. No existing connection.");
                        return;
                    }

                    connection = ModemConnection;
                }

                connection.Disconnect();

                // Clear out Connection.
                UpdateConnectionStatus(DataModemConnectionStatus.Disconnected);
            }
            catch (DataModemException ex)
            {
                LogService.Logger.Error("Problem during Disconnect IPModem", ex);
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("Exception during Disconnect IPModem", ex);
            }
        }

        #endregion 

        #region Dispatcher

        /// <summary>
        /// Dispatcher.Invoke runs the timer update synchronously on the dispatcher thread. A
        /// DispatcherTimer ticks on the dispatcher of the thread that creates it, so this keeps the
        /// statistics timer on the UI thread even when called from the thread-pool disconnect. The
        /// parameter has the same name as the IPModemEnabled property and is used in its place.
        /// </summary>
        void IPModemProgressFinish(bool IPModemEnabled)
        {
            //Creates a dispatcher timer to wait for a defined period of time before executing the method.             
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                IPModemDispatcherTimer(IPModemEnabled);
            }));
        }

        /// <summary>
        /// Refreshes the waiting indicator and the commands. It then keeps exactly one running
        /// timer when enabled and none otherwise.
        /// </summary>
        internal void IPModemDispatcherTimer(bool IPModemEnabled)
        {
            OnPropertyChanged("ShowWaiting");
            CommandManager.InvalidateRequerySuggested();

            if (IPModemEnabled)
            {
                if (dispatcherTimer != null)
                {
                    dispatcherTimer.Stop();
                    dispatcherTimer = null;
                }

                //Update the statistics every two seconds while connected.
                dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(UpdateStatisticEvent);
                // TimeSpan ticks are 100 ns, so 10000 * 2000 = 20,000,000 ticks = 2 seconds.
                dispatcherTimer.Interval = new TimeSpan(10000 * 2000);
                dispatcherTimer.Start();
            }
            else
            {
                if (dispatcherTimer != null)
                {
                    dispatcherTimer.Stop();
                    dispatcherTimer = null;
                }
            }
        }

        void UpdateStatisticEvent(object sender, EventArgs e)
        {
            UpdateStatistic();
        }
        #endregion 

        #region Statistics
        /// <summary>
        /// Refreshes the counters only for a connected link; with no device, no connection or a
        /// non-Connected status it changes nothing. A DataModemException from reading Statistics is
        /// logged and that tick is skipped; other exceptions are not caught here.
        /// </summary>
        void UpdateStatistic()
        {
            lock (_lockStatus)
            {
                if (CurrentDevice == null)
                {
                    return;
                }

                if ((ModemConnection == null) ||
                    (ModemConnection.Status != DataModemConnectionStatus.Connected))
                {
                    return;
                }

                IDataModemConnectionStatistics statistics = null;
                try
                {
                    statistics = ModemConnection.Statistics;
                }
                catch (DataModemException ex)
                {
                    LogService.Logger.Error("Get Statistics failed.", ex);
                    return;
                }
                
                TimeSpan time = statistics.TimeConnected;
                // Integer division by 1000 truncates each figure separately. Example: 1,500,999
                // bytes sent and 499,999 received give Sent 1500KB and Received 499KB, but a total
                // of 2,000,998 / 1000 = 2000KB.
                ulong totalData = (statistics.BytesSent + statistics.BytesReceived) / 1000;

                Sent = (statistics.BytesSent / 1000).ToString() + "KB";
                Received = (statistics.BytesReceived / 1000).ToString() + "KB";
                // While connected, Status shows elapsed time instead of a state text. Using
                // TotalHours lets the hours count past a day; for example, 26 h 5 min 3 s shows as
                // 26:05:03.
                Status = String.Format("{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
                StatusExtra = totalData.ToString() + "KB";

                // Sent and Received have no notifying setters, so their changes are raised here.
                OnPropertyChanged("ShowStatusExtra");
                OnPropertyChanged("Sent");
                OnPropertyChanged("Received");
            }
        }
        #endregion

        #region Error Display

        /// <summary>
        /// The one-argument form puts the text in the extended slot and leaves ErrorContent null.
        /// </summary>
        private void SetError(string errorText)
        {
            SetError(null, errorText);
        }

        /// <summary>
        /// Maps a service error code to error texts. Most codes pair a specific message with the
        /// generic IPModemError text. ConnectionAlreadyEstablished, AdministratorAccessRequired and
        /// InvalidOperation put their specific text in the extended slot with no main text, and
        /// Unknown or any unlisted code gets only the generic text.
        /// </summary>
        void HandleErrorModemService(DataModemErrorCode errorCode)
        {
            switch (errorCode)
            {
                case DataModemErrorCode.InitializationFailed:
                    SetError(IPModemResources.IPModemErrorInitializationFailed, IPModemResources.IPModemError);
                    break;
                case DataModemErrorCode.NoDataModemServiceAvailable:
                    SetError(IPModemResources.IPModemErrorModemNotAvailable, IPModemResources.IPModemError);
                    break;
                case DataModemErrorCode.ConnectionAlreadyEstablished:
                    SetError(null, IPModemResources.IPModemErrorConnectionAlreadyEstablished);
                    break;
                case DataModemErrorCode.ModemNotFound:
                    SetError(IPModemResources.IPModemErrorModemNotFound, IPModemResources.IPModemError);
                    break;
                case DataModemErrorCode.DeviceRadioOff:
                    SetError(IPModemResources.IPModemErrorDeviceRadioOff, IPModemResources.IPModemError);
                    break;
                case DataModemErrorCode.InvalidDevice:
                    SetError(IPModemResources.IPModemErrorInvalidDevice, IPModemResources.IPModemError);
                    break;
                
                case DataModemErrorCode.ModemDisconnected:
                    SetError(IPModemResources.IPModemErrorModemDisconnected, IPModemResources.IPModemError);
                    break;
                case DataModemErrorCode.AdministratorAccessRequired:
                    SetError(null, IPModemResources.IPModemErrorAdministratorAccessRequired);
                    break;
                case DataModemErrorCode.UnableToSetApn:
                    SetError(IPModemResources.IPModemErrorUnableToSetApn, IPModemResources.IPModemError);
                    break;
                case DataModemErrorCode.ProfileUpdateFailed:
                    SetError(IPModemResources.IPModemErrorProfileUpdateFailed, IPModemResources.IPModemError);
                    break;
                case DataModemErrorCode.InvalidOperation:
                    SetError(null, IPModemResources.IPModemErrorInvalidState);
                    break;
                case DataModemErrorCode.ConfigurationError:
                    SetError(IPModemResources.IPModemErrorConfigurationError, IPModemResources.IPModemError);
                    break;
                case DataModemErrorCode.ConnectionError:
                    SetError(IPModemResources.IPModemErrorConnectionError, IPModemResources.IPModemError);
                    break;
                case DataModemErrorCode.Unknown:
                    SetError(null, IPModemResources.IPModemError);
                    break;
                default:
                    SetError(null, IPModemResources.IPModemError);
                    break;
            }
        }

        /// <summary>
        /// An error string carried by the exception takes precedence over the code mapping.
        /// </summary>
        void HandleErrorModemService(DataModemException ex)
        {
            if (!String.IsNullOrEmpty(ex.ErrorString))
            {
                SetError(ex.ErrorString, IPModemResources.IPModemError);
            }
            else
            {
                HandleErrorModemService(ex.ErrorCode);
            }
        }
        #endregion

        #region IT Policy
        private void PolicyChangedHandler()
        {
            CheckITPolicy();
        }

        /// <summary>
        /// Applies the AllowIPModemConnection policy, and a missing policy set changes nothing. An
        /// unset (null) or true value shows the tray and menu again only when CanDisplayTray says
        /// the device qualifies. False hides them regardless of device support, and nothing here
        /// sets CanDisplayTray.
        /// </summary>
        private void CheckITPolicy()
        {
            IPolicySet policySet = _policyManager.GetPolicySet();
            if(policySet == null) 
                return;

            bool? itPolicyAllows = policySet.GetBoolValue(PolicyItem.AllowIPModemConnection);
            if (itPolicyAllows == null || itPolicyAllows == true)
            {
                if(CanDisplayTray)
                {
                    _showIPModemTray = true;
                    _showIPModemMenu = true;
                    OnPropertyChanged("ShowIPModemTray");
                    OnPropertyChanged("ShowIPModemMenu");
                }
            }
            else
            {
                if (itPolicyAllows == false)
                {
                    _showIPModemTray = false;
                    _showIPModemMenu = false;
                    OnPropertyChanged("ShowIPModemTray");
                    OnPropertyChanged("ShowIPModemMenu");
                }
            }
        }
        #endregion
    }
}
