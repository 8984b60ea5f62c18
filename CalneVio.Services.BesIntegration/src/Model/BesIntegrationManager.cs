using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using log4net;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Unity;
using CalneVio.Common;
using CalneVio.Common.Commands;
using static CalneVio.Common.Commands.InternalCommands;
using CalneVio.Common.ViewModel;
using CalneVio.Services.BesIntegration.Resources;
using CalneVio.Services.BesIntegration.ViewModel;
using CalneVio.Services.BesMailServer;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.Device.Events;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.Interfaces.BesIntegration;
using CalneVio.Services.PolicyManager;

namespace CalneVio.Services.BesIntegration.Model
{
    /// <summary>
    /// Implementation of the <see cref="IBesIntegrationManager"/> interface used by the
    /// <see cref="BesIntegrationService"/> to provide BES integration functionality to
    /// the platform.
    /// </summary>
    ///
    /// <remarks>
    /// <para>
    /// This class not only implements the interface,
    /// but also handles ViewModel enlistment for the dialog box user interface as well
    /// as device switch support. The <see cref="BesIntegrationService"/> class
    /// is kept purely as a bootstrapping module with registration services only, in
    /// order that event subscription authorization remains with the <see cref="BesIntegrationManager"/>
    /// as it owns the device session lifetime(see
    /// comments for the <see cref="HandleApplicationShutdown"/> method).
    /// </para>
    /// </remarks>
    internal class BesIntegrationManager : IBesIntegrationManager, IDeviceClient
    {
        #region Private Instance Variables
       
        /// <summary>
        /// This manager is created by this class and is never resolved from the container.
        /// </summary>
        private IBesMailServerManager _msMgr = null;
        private IUnityContainer _resolver = null;
        private IDevice _currentDevice;
        private BesIntegrationSettings _integrationSettings;
        /// <summary>
        /// Guards every read and replacement of _integrationSettings. Only one device's settings
        /// are held at a time.
        /// </summary>
        private object _integrationSettingsLock;
        private ConfigurationService _configurationService;
        private ConfigurationManager _configurationManager;
        private IPolicyManager _policyManager;
        /// <summary>
        /// This is a manual reset event, so once it is set by application exit it stays set. Every
        /// later login will then skip service injection.
        /// </summary>
        private ManualResetEvent _eventShutdown;

        #endregion

        #region Constructor/Destructor
       
        /// <summary>
        /// Initializes a new instance of the <see cref="BesIntegrationManager"/> class.
        /// </summary>
        /// <param name="container">The unity container.</param>
        public BesIntegrationManager(IUnityContainer container)
        {
            _resolver = container;
            _msMgr = new BesMailServerManager();
            _integrationSettingsLock = new object();
            _eventShutdown = new ManualResetEvent(false);
            _configurationService = _resolver.Resolve<ConfigurationService>();
            _configurationManager = _configurationService.ConfigurationManager;
            IEventAggregator eventAggregator = _resolver.Resolve<IEventAggregator>();

            // These commands are registered against this instance and are never unregistered. The
            // manager stays reachable for the life of the application.
            InternalCommands.EnlistDeviceOptionsCommand.RegisterCommand(
                new DelegateCommand
                <List<PropertySheetViewModel>>(
                    this.HandleOptionsEnlistment));

            InternalCommands.BackgroundApplicationExit.RegisterCommand(
                new DelegateCommand<bool>(this.HandleApplicationShutdown));

            InternalCommands.BackgroundApplicationDispose.RegisterCommand(
                new DelegateCommand<object>(this.HandleApplicationDispose));

            InternalCommands.CopySettingsToTargetDevice.RegisterCommand(
                new DelegateCommand<CopyDeviceSettingsArgs>(this.HandleDeviceSwitchSettingsCopy));

            // Device change and attribute events are delivered on the UI thread. Login handling
            // runs on a background thread and reaches the same state under
            // _integrationSettingsLock.
            CurrentDeviceChangeEvent currentDeviceChangeEvent =
                eventAggregator.GetEvent<CurrentDeviceChangeEvent>();

            // enlist in the current device change event
            currentDeviceChangeEvent.Subscribe(new Action<IDevice>(this.CurrentDeviceChangeHandler),
                ThreadOption.UIThread);

            InternalCommands.ForgetDeviceCommand.RegisterCommand(
                new CommandBase(OnForgetDevice));
        
            // enlist in the device attribute changed event
            DeviceAttributesChangedEvent deviceAttributesChangedEvent =
                eventAggregator.GetEvent<DeviceAttributesChangedEvent>();

            deviceAttributesChangedEvent.Subscribe(
                new Action<IDeviceAttributeChangedEventData>(this.DeviceAttributeChangedEventHandler),
                    ThreadOption.UIThread);

            // enlist the integration manager as a device client so that we can auto-enable
            // as part of the login process
            IDeviceManager deviceManager = _resolver.Resolve<IDeviceManager>();

            // The handler is registered at high priority for Bluetooth transport only. Logins over
            // any other transport do not trigger auto-activation.
            deviceManager.RegisterDeviceLoginHandler(this, DevicePriority.High, Device.TransportType.Bluetooth,
                new DeviceAcquiredCompleteDelegate(this.AutoActivateHandler));

            LogService.Logger.Info("BesIntegrationManager initialization complete");
        }

        #endregion

        #region Private Methods

        private void OnForgetDevice(object objDevice)
        {
            // The parameter arrives as an object. Anything that is not an IDevice is logged and
            // ignored.
            IDevice deviceSource = objDevice as IDevice;
            if (null == deviceSource)
            {
                LogService.Logger.Info("BesIntegrationManager Forget Device invalid input device");
                return;
            }
            LogService.Logger.InfoFormat("BesIntegrationManager Forget Device: {0}", deviceSource);

            // find the device we have and dispose it.
            lock (_integrationSettingsLock)
            {
                // Settings are dropped only when they belong to the forgotten device. Settings
                // held for a different device are left alone.
                if (null != _integrationSettings &&
                    _integrationSettings.DevicePin == deviceSource.PIN)
                {
                    LogService.Logger.DebugFormat("Disposing device session due to ForgetDevice.");
                    _integrationSettings.Dispose();
                    _integrationSettings = null;
                }
            }
        }

        /// <summary>
        /// Method to copy old device integration settings to a new device.
        /// </summary>
        /// <param name="context">Arguments for the copy operation</param>
        private void HandleDeviceSwitchSettingsCopy(CopyDeviceSettingsArgs context)
        {
            // These are direct casts, so a non-IDevice argument throws InvalidCastException before
            // the null check is reached.
            IDevice deviceSource = (IDevice)context.SourceDevice;
            IDevice deviceTarget = (IDevice)context.TargetDevice;

            if (null == deviceSource || null == deviceTarget)
            {
                LogService.Logger.WarnFormat(
                    "Invalid CopyDeviceSettingsArgs specified in 'device switch copy settings' invocation");
                return;
            }
            // Copying a device onto itself is rejected, because reading and writing the same PIN's
            // settings has no meaning.
            if (deviceSource.PIN == deviceTarget.PIN)
            {
                LogService.Logger.ErrorFormat(
                    "Invalid CopyDeviceSettingsArgs specified -- source and target device are the same - {0:X8}",
                    deviceSource.PIN);
                return;
            }

            LogService.Logger.InfoFormat("Copying settings from source device {0:X8} to target device {1:X8}",
                deviceSource.PIN, deviceTarget.PIN);

            // This works only on the stored configuration keyed by PIN. It does not touch the live
            // _integrationSettings.
            BesIntegrationSettings.CloneSettings(deviceSource.PIN, deviceTarget.PIN, _configurationManager);
        }

        /// <summary>
        /// This method establishes integration settings for the specified device.
        /// </summary>
        /// <param name="device"> this will specify the device for whom we will establish
        /// integration settings. The supplied device can be null.</param>
        /// <param name="parentWindow">parent window for UI based error dialog displays -
        /// MUST BE CAPABLE OF INVOCATION!</param>
        /// <param name="establishSession">if true, attempt to establish a device session
        /// as directed by the saved device configuration; else leave the device offline</param>
        /// <param name="resolveConflict">if true, attempt to resolve configuration sync
        /// conflict issues for the device in question - pass false if the configuration
        /// manager is not ready and available IO on the current thread should not be attempted</param>
        private void EstablishIntegrationSettings(IDevice device, Window parentWindow,
            bool establishSession, bool resolveConflict)
        {
            // Callers may already hold this lock. The lock is re-entrant on the same thread, so
            // this nested acquisition does not deadlock.
            lock (_integrationSettingsLock)
            {
                // The previous settings are always disposed before new ones are created, so at
                // most one session is active. A null device therefore just clears the settings.
                if (null != _integrationSettings)
                {
                    _integrationSettings.Dispose();
                    _integrationSettings = null;
                }

                if (null != device)
                {
                    // The callback sends re-activation requests from the settings back through
                    // ActivateDevice. That method takes the lock again on whichever thread calls
                    // it.
                    _integrationSettings = new BesIntegrationSettings(device,
                        _msMgr, _configurationManager, this.PolicyManager,
                        (devobj, token) =>
                        {
                            IDevice deviceToActivate = (IDevice)devobj;

                            this.ActivateDevice(deviceToActivate, token);
                        });

                    LogService.Logger.InfoFormat("BES Integration for {0:X8} is \"{1}\"",
                        device.PIN, _integrationSettings);

                    if (establishSession)
                    {
                        IntPtr windowHandle = IntPtr.Zero;

                        // The window handle can only be read on the dispatcher thread, so it is
                        // marshalled there. This blocks while the lock is held, and if the UI
                        // thread is waiting on this lock the two threads deadlock.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (parentWindow == null)
                            {
                                parentWindow = Application.Current.MainWindow;
                            }

                            if (parentWindow != null)
                            {
                                windowHandle = new System.Windows.Interop.WindowInteropHelper(
                                    parentWindow).Handle;
                            }
                        }));

                        // A session needs an owner window for its error dialogs. Without the main
                        // window, the session is skipped and only the failure is logged.
                        if (null != parentWindow)
                        {
                            try
                            {
                                if (_integrationSettings.EstablishSession(windowHandle,
                                    resolveConflict, true))
                                {
                                    // Email settings are loaded only when the session actually
                                    // reached Online. A successful return alone is not enough.
                                    if (_integrationSettings.SessionStatus == IntegrationSessionStatus.Online)
                                    {
                                        _integrationSettings.LoadEmailSettings();
                                    }
                                }
                            }
                            catch (MailServerException mse)
                            {
                                LogService.Logger.ErrorFormat(
                                    "{0}: Session not established on device change - {1}",
                                    _integrationSettings, mse.ErrorCode);
                            }
                        }
                        else
                        {
                            LogService.Logger.ErrorFormat("{0}: Session not established on device " +
                                "change - the parent window is not available.", _integrationSettings);
                        }
                    }
                    else
                    {
                        LogService.Logger.DebugFormat("{0}: BES integration -- " +
                            "session auto-establishment suppressed", _integrationSettings);
                    }
                }

                // else - device wasn't supplied
            }

            // This is logged after the lock is released, including when no device was supplied.
            LogService.Logger.Debug("Integration settings change completed");
        }

        void HandleApplicationDispose(object arg)
        {
            // This takes the same lock, so disposal cannot interleave with a login that is still
            // establishing or injecting.
            lock (_integrationSettingsLock)
            {
                if (null != _integrationSettings)
                {
                    _integrationSettings.Dispose();
                    _integrationSettings = null;
                }
            }
        }

        /// <summary>
        /// Code executed at the time of application shutdown. Specifically a
        /// scenario exists in which a device change is delivered by the device
        /// manager while the device manager is holding dispatcher synchronization
        /// and this method is cued up waiting for dispatcher. The application
        /// shutdown sequence (invoked from to the dispatcher thread) will execute
        /// the <see cref="DeviceManager.DisposeSequence()"/> method and will block
        /// waiting on device change event delivery - which will not return because
        /// this method is blocking waiting for the dispatcher to become available.
        /// </summary>
        private void HandleApplicationShutdown(bool applicationExiting)
        {
            // Only a real exit sets the event. The flag is checked in ActivateDevice after
            // settings are established, so that injection is skipped while the device manager is
            // shutting down.
            if (applicationExiting)
            {
                _eventShutdown.Set();
            }
        }

        /// <summary>
        /// Response to the current device change event.
        /// </summary>
        /// <param name="newDevice">the new current device</param>
        private void CurrentDeviceChangeHandler(IDevice newDevice)
        {
            // This is only updated from the UI thread. It is read without the lock elsewhere and
            // may be null before the first device change.
            _currentDevice = newDevice;
        }

        private IPolicyManager PolicyManager
        {
            get
            {
                // The policy manager is resolved lazily, on first use rather than in the
                // constructor.
                if (null == _policyManager)
                {
                    _policyManager = _resolver.Resolve<IPolicyManager>();
                }
                return _policyManager;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Response to device login event - when a device is connecting attempt establish
        /// the appropriate baseline configuration for the device and to start the session
        /// (if set to autostart).
        /// </summary>
        /// <param name="device">the device instance details</param>
        /// <param name="token">opaque device session data</param>
        public void ActivateDevice(IDevice device, object token)
        {
            // The whole activation is serialised with device switch, forget and dispose.
            lock (_integrationSettingsLock)
            {
                LogService.Logger.DebugFormat("Login handler - establishing integration settings for {0:X8}",
                    device.PIN);
                // ensure we have loaded integration settings for the
                // device in question, and attempt to establish a session;
                // note - if the configuration manager has previously not been
                // ready (as it may not have been the first time the device
                // connected) then this call will block while waiting for the
                // configuration manager to become available -- however this
                // shouldn't be occurring on the platform initialization
                // thread owing to the fact that this code executes in background
                // as a result of a device being attached...
                this.GetIntegrationSettings(device, true, true);

                // A zero timeout polls the event without blocking.
                if (_eventShutdown.WaitOne(0))
                {
                    // when disposing the device, first disable integration
                    // to avoid any inadvertent auto-injection occurring while
                    // the device is online (the issue here is the device may be not
                    // yet be released when this event is delivered because
                    // of the login processing that blocks while waiting for
                    // the event to be delivered)
                    LogService.Logger.DebugFormat("Login handler - shutdown requested exting. {0:X8}", device.PIN);
                    return;
                }

                // Settings can be null here if a device was passed but session setup failed to
                // create them.
                if (_integrationSettings != null)
                {
                    // inject service
                    LogService.Logger.DebugFormat("Login handler - attempting service injection for {0:X8}",
                        device.PIN);
                    _integrationSettings.InjectServiceBook(device, token,
                        DeviceAcquireResult.Success, null);
                }
            }
        }

        /// <summary>
        /// This function is called when a device attribute changes on any
        /// device seen by the platform including secondary devices during
        /// serial multi-device change operations.
        /// </summary>
        /// <param name="attributeChange">change details</param>
        internal void DeviceAttributeChangedEventHandler(
            IDeviceAttributeChangedEventData attributeChange)
        {
            // only a change of the connected attribute is of interest here;
            // in that case the integration settings are informed that the
            // device has come online
            if (DeviceAttributeChangeItem.Connected !=
                attributeChange.ChangedAttribute)
            {
                return;
            }

            // This is read without the lock, so a concurrent dispose on another thread can null
            // the field between the check and the call.
            if (_integrationSettings != null)
            {
                _integrationSettings.HandleDeviceOnline(attributeChange.Device);
            }
        }

        private void HandleOptionsEnlistment(List<PropertySheetViewModel> optionSource)
        {
            // No options page is added if no current device has been set yet.
            if (null == _currentDevice || !_currentDevice.Capabilities.ServiceActivationSupported)
            {
                return;
            }

            // The options page gets this manager, so its settings calls go through the same lock.
            IntegrationOptionsViewModel devOptions = new IntegrationOptionsViewModel(this, _resolver);
            optionSource.Add(new PropertySheetViewModel(Language.OptionsPageTitle, devOptions));
        }
        #endregion

        #region IBesIntegrationManager Members

        /// <summary>
        /// Returns the collection of integration types that might be supported
        /// by the BES Integration subsystem - i.e. what integration types
        /// could be required depending upon device policies.
        /// </summary>
        /// <param name="includeUnavailable">if true, then include mail servers
        /// that we know of but are not currently detctable because of an unavailable
        /// network</param>
        /// <returns>supported integration types</returns>
        public IList<MailServerType> GetAvailableBesIntegrationTypes(bool includeUnavailable)
        {
            return _msMgr.GetMailServerTypes(includeUnavailable);
        }

        /// <summary>
        /// Returns the set of integration types that the logged on device supports.
        /// </summary>
        /// <returns>supported integrations for the device</returns>
        public IList<MailServerType> GetBesIntegrationTypes()
        {
            // This ignores the device and returns every known type, including unavailable ones.
            // The same result comes from GetAvailableBesIntegrationTypes(true).
            return _msMgr.GetMailServerTypes(true);
        }

        /// <summary>
        /// This method returns the integration settings for the logged on device - because
        /// the device manager is guaranteed to handle login within the callback delegate
        /// associated with the login event, we are guaranteed that the logged on device
        /// is current device so we can establish integration settings for it.
        /// </summary>
        /// <returns>integration settings</returns>
        public IBesIntegrationSettings GetIntegrationSettings()
        {
            // No session is established here, only settings. If _currentDevice is null, the cast
            // device in the overload throws on .PIN.
            return this.GetIntegrationSettings(_currentDevice,
                false, true);
        }

        /// <summary>
        /// This method will establish and return the integration settings for the
        /// device specified.
        /// </summary>
        /// <param name="devobj">the device from which to update the integration settings</param>
        /// <param name="establishSession">if true, autoestablish a session with the
        /// server and remain online, else (false) do not form any session associations
        /// with the device</param>
        /// <param name="resolveConflict">if true, interact with the config manager to
        /// resolve email profile confliuct if found; else (false) avoid touching the config
        /// manager (if the caller knows that the config manager is busy for example);
        /// </param>
        /// <returns>an instance of <see cref="IBesIntegrationSettings"/> for
        /// the device specified</returns>
        public IBesIntegrationSettings GetIntegrationSettings(
            object devobj, bool establishSession, bool resolveConflict)
        {
            // devobj must be a non-null IDevice. The PIN is read without a check.
            IDevice device = (IDevice)devobj;

            lock (_integrationSettingsLock)
            {
                // Existing settings are reused only for the same PIN. A different device causes
                // them to be rebuilt.
                if (_integrationSettings != null && _integrationSettings.DevicePin == device.PIN)
                {
                    LogService.Logger.DebugFormat(
                        "{0}: returning existing integration settings",
                        _integrationSettings);

                    if (!_integrationSettings.IsOnline)
                    {
                        // entitling device does not necessarily initiate a session
                        // so we are responsible to establish the session if so directed
                        // by the caller..
                        if (establishSession)
                        {
                            // No window handle is passed here, so any conflict resolution runs
                            // without an owner window.
                            _integrationSettings.EstablishSession(IntPtr.Zero, resolveConflict, true);
                        }
                    }
                    return _integrationSettings;
                }

                if (_integrationSettings != null)
                {
                    // EstablishIntegrationSettings also disposes the existing settings, so they
                    // are disposed twice here. Dispose must tolerate being called again.
                    _integrationSettings.Dispose();
                }

                // A null window makes it fall back to the application's main window for the
                // session.
                EstablishIntegrationSettings(device, null, establishSession, resolveConflict);

                LogService.Logger.DebugFormat(
                    "{0}: returning newly established integration settings",
                    _integrationSettings);

                return _integrationSettings;
            }
        }

        #endregion

        #region IDeviceClient Members

        /// <summary>
        /// Load an operation context string that is associated with a given context. Used
        /// in situation where additional status strings are needed and the caller is unable
        /// to impart that information.
        /// </summary>
        /// <returns>true if the device context was recognized and the operation context string
        /// updated, else false if the context is not recognized as one of the context information
        /// strings that can be loaded</returns>
        /// <param name="id">Identifies the operation that is being reported</param>
        /// <param name="v">If recognized, target operation context string - the string
        /// is updated to contain the specific message to use in the device status</param>
        public bool LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            // non implemented - will return false always
            return false;
        }

        /// <summary>
        /// Provides a common name by which this session is known by the Device Manager.
        /// </summary>
        public string Name
        {
            // The name the device manager uses to identify this client.
            get
            {
                return "BES Integration";
            }
        }

        /// <summary>
        /// Provides a short string the indicates status for the device client with 
        /// respect to the device.
        /// </summary>
        public string Status
        {
            // A fixed status string reported to the device manager.
            get
            {
                return "Activation";
            }
        }

        /// <summary>
        /// When a device is acquired by a client handler, this method handles the event
        /// and enables the servive on a connected device.
        /// </summary>
        /// <param name="device">The device to be started</param>
        /// <param name="token">Opaque client state information - can be null</param>
        /// <param name="result">Result of last device login operation - used to determine
        /// when to not act (when a login has failed)</param>
        private void AutoActivateHandler(IDevice device, object token, DeviceAcquireResult result)
        {
            // Devices that cannot activate the service are ignored whatever the login result.
            if (!device.Capabilities.ServiceActivationSupported)
            {
                return;
            }

            // Only a successful login activates. A failed login leaves the existing settings
            // untouched.
            if (result == DeviceAcquireResult.Success)
            {
                ActivateDevice(device, token);
                return;
            }
            // else - login failed
        }
        #endregion
    }
}
