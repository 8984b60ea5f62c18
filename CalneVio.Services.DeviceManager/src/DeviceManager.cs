using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using CalneVio.Services.Tasks;
using CalneVio.Services.Logging;
using CalneVio.Services.Device;
using CalneVio.Services.Device.Events;
using CalneVio.Services.Device.Interfaces;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Common;
using CalneVio.Services.Common.Scheduler;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using System.ComponentModel;
using System.Security;
using System.Globalization;
using CalneVio.Common.Constants;
using CalneVio.Common.Policy;
using System.IO;
using System.Linq;
using CalneVio.Common.Utils;
using static CalneVio.Common.Utils.DeviceReporter;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Extensions;
using CalneVio.Services.DeviceManager.Characteristics;

namespace CalneVio.Services.DeviceManager
{
    /// <summary>
    /// Device Manager Class.  Monitors device changes.
    /// </summary>
    class DeviceManager : DisposableBase, IDeviceManager, IDeviceClient, IDeviceInternalCharacteristicsProvider, IDevicePasswordProvider
    {
        /// <summary>
        /// This is static and false until a policy change arrives, so no reports are sent before
        /// the first PolicySet is handled.
        /// </summary>
        static bool AllowGallaViaDesktopSoftwareStatistics = false;

        private enum State
        {
            Stopped,
            Started,
            Exiting
        }

        /// <summary>
        /// Guards CurrentState. Stop takes _lockCurrentDevice while holding it, and the report
        /// handler schedules its task under it.
        /// </summary>
        object _lockState;

        private State CurrentState { get; set; }
        private List<Device> _devices;
        private readonly DevicePasswordCache _passwordCache;
        private IDevicePasswordPrompter _passwordPrompter;

        /// <summary>
        /// Guards _currentDevice. Where _devices is also held, this lock is taken second.
        /// </summary>
        private readonly Object _lockCurrentDevice;
        private Device _currentDevice;

        private TaskManager _taskManager;
        private IDeviceMonitorService _deviceMonitor;

        private Task _taskDeviceMonitorInitialize;

        /// <summary>
        /// This is static, so all instances share one list. Each constructor call replaces it with
        /// an empty list, which drops handlers registered earlier, including those reached through
        /// LoginHandlers.
        /// </summary>
        private static List<Device.DeviceLoginHandler> _listRegisteredDeviceLoginHandler;
        internal static List<Device.DeviceLoginHandler> LoginHandlers
        {
            get { return _listRegisteredDeviceLoginHandler; }
        }

        readonly ModelCharacteristicsManager _characteristicsManager;

        private DeviceCachingService DeviceCacheService;

        #region "INotifyPropertyChanged"
#pragma warning disable 0067 // event PropertyChanged is never used
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
#pragma warning restore 0067 // event PropertyChanged is never used
        #endregion

        #region "Constructor/Destructor"
        public DeviceManager(IDeviceMonitorService deviceMonitor, IEventAggregator eventAggregator, IUnityContainer container)
        {
            LogService.Logger.Info("Initializing");

            DeviceCommon.Initialize(eventAggregator);

            _deviceMonitor = deviceMonitor;
            _lockState = new Object();
            CurrentState = State.Stopped;

            _taskManager = new TaskManager("DeviceManager TaskManager", 30000);
            _devices = new List<Device>();
            _listRegisteredDeviceLoginHandler = new List<Device.DeviceLoginHandler>();
            _passwordPrompter = container.Resolve<IDevicePasswordPrompter>();

            _lockCurrentDevice = new Object();

            // Register internal reporting login handler
            RegisterDeviceLoginHandler(this, -1, TransportType.All, DeviceLoginReportHandler);

            _passwordCache = new DevicePasswordCache();

            // subscribe to device monitor events.
            DeviceCommon.EventAggregator.GetEvent<DeviceMonitorInitializedEvent>().Subscribe(DeviceMonitorInitializedEventHandler);
            DeviceCommon.EventAggregator.GetEvent<DeviceAttachedEvent>().Subscribe(DeviceAttachedEventHandler);
            DeviceCommon.EventAggregator.GetEvent<DeviceDetachedEvent>().Subscribe(DeviceDetachedEventHandler);
            DeviceCommon.EventAggregator.GetEvent<DeviceUpdateEvent>().Subscribe(DeviceUpdateEventHandler);
            DeviceCommon.EventAggregator.GetEvent<DeviceVolumeEvent>().Subscribe(DeviceVolumeEventHandler);

            // Register as a password source.
            container.RegisterInstance<IDevicePasswordProvider>(this);

            // Must be after event subscribtions so policy can be applied as soon as managers are notified.
            // Instantiate the model characteristics manager
            _characteristicsManager = new ModelCharacteristicsManager();
            _characteristicsManager.SupportedDevicesChanged += OnModelCharacteristicsDownloaded;
            
            DeviceCacheService = new DeviceCachingService(_characteristicsManager);
            // Cached devices go through AddDevice, so duplicate friendly names get PIN suffixes at
            // startup as well.
            var cachedDevices = DeviceCacheService.GetCachedDevices();
            foreach (var cachedDevice in cachedDevices)
                AddDevice(cachedDevice);

            // Registered last, after the subscriptions and cached devices exist. Until a policy
            // arrives, statistics stay off.
            PolicyCommands.PolicyChangedCommand.RegisterCommand(new CommandBase(
                 (p) =>
                 {
                     PolicyChangedHandler(p);
                 }));
        }

        #endregion

        #region "IClientDevice"
        string IDeviceClient.Name { get { return "DeviceManager"; } }

        string ISchedulerClient.Name { get { return ((IDeviceClient)this).Name; } }

        string IDeviceClient.Status { get { return "Performing Initialization Operations"; } }

        bool IDeviceClient.LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            return false;
        }

        #endregion

        #region IDeviceManager

        /// <summary>
        /// Known device.  This is the list of devices the device manager is aware of.
        /// </summary>
        public IEnumerable<IDevice> KnownDevices
        {
            get
            {
                List<IDevice> knownDevices = new List<IDevice>();
                // The copy is built under the lock so callers, Stop included, enumerate a snapshot
                // that attach, detach and forget cannot change mid-iteration.
                lock (_devices) foreach (IDevice device in _devices)
                    {
                        knownDevices.Add(device);
                    }
                return knownDevices;
            }
        }

        /// <summary>
        /// Find a device from the set of known devices.
        /// </summary>
        /// <param name="pin">PIN</param>
        /// <returns>Returns a device object or null if the device is not known.</returns>
        public IDevice FindDevice(UInt32 pin)
        {
            return _devices.Find(d => d.PIN == pin);
        }

        private string GetDeviceLogID(Device device)
        {
            if (device == null) return "Null Device";

            return device.ToString(); // this formatting is private to the device object.
        }

        private string GetDeviceLogState(Device device)
        {
            if (device == null) return "Null Device";

            return String.Format("Attached: {0} LoginState: {1} DefaultTransport: {2}",
                device.IsAttached, device.State, device.DefaultTransport);
        }

        /// <summary>
        /// Current device.
        /// Returns the current selected device.
        /// Set the current selected device.
        /// </summary>
        public IDevice CurrentDevice
        {
            get
            {
                lock (_lockCurrentDevice)
                {
                    return _currentDevice;
                }
            }
            set
            {
                lock (_lockCurrentDevice)
                {
                    // Anything that is not a concrete Device is treated as null here, which clears
                    // the selection.
                    var newDevice = value as Device;

                    // Reject assignment of device null to null.
                    if (_currentDevice == null && newDevice == null)
                    {
                        LogService.Logger.ErrorFormat("[CurrentDeviceUpdate] Resetting device to null.");
                        return;
                    }

                    // Handle changes.
                    if (_currentDevice == null || _currentDevice.Equals(newDevice) == false)
                    {
                        Device previousDevice = _currentDevice;

                        // Drop the current device if there was one.
                        if (previousDevice != null && previousDevice.IsConnected)
                        {
                            LogService.Logger.InfoFormat("[CurrentDeviceUpdate] Logging out of current device.  Device: {0}", previousDevice);

                            previousDevice.Disconnect();
                        }

                        LogService.Logger.InfoFormat("[CurrentDeviceUpdate] Updating current device.  CurrentDevice: [{0}] NewDevice: [{1}]", 
                            GetDeviceLogID(previousDevice), GetDeviceLogID(newDevice));

                        if (newDevice != null)
                        {
                            LogService.Logger.InfoFormat("[CurrentDeviceUpdate] New Device. IsCached: {0}.", 
                                newDevice.IsCachedDevice);
                        }

                        // Set new device.
                        // The re-acquisition of the device is done from the UI updated notification because
                        // there are listeners who expect the UI component to update prior to device acquisition
                        // occuring. 
                        _currentDevice = newDevice;

                        // queue work prevents further device events until the previous work item has
                        // completed.
                        WorkManager.Instance.QueueWork(_currentDevice, "Publish Current Device Update",
                            new Action(() =>
                            {
                                // The wait for the previous device's work happens inside the work
                                // item, not under the lock, so the setter does not block while
                                // that work finishes.
                                if (previousDevice != null) previousDevice.WaitDeviceWorkComplete();
                                if (newDevice != null)
                                {
                                    // Reacquire the volume and mount permissions of the device
                                    newDevice.AcquireVolumeMountControl();
                                }
                                // Listeners receive the change only after volume control has been
                                // taken for the new device. When the selection is cleared, null is
                                // published.
                                DeviceCommon.EventAggregator.GetEvent<CurrentDeviceChangeEvent>().Publish(newDevice);
                            }));
                    }
                    // This is logged on every assignment, including unchanged ones.
                    LogService.Logger.InfoFormat("[CurrentDeviceUpdate] Device State: {0}", GetDeviceLogState(_currentDevice));
                }
            }
        }

        /// <summary>
        /// Sets the current device to the desired device object.
        /// </summary>
        /// <param name="device">Desired device.</param>
        public void SetCurrentDevice(IDevice device)
        {
            CurrentDevice = device;
        }

        /// <summary>
        /// Start the Device Manager's background processing.
        /// </summary>
        /// <param name="hWnd">Window handle to use while processing device changes.</param>
        public void Start(IntPtr hWnd)
        {
            lock (_lockState)
            {
                // Start acts only from Stopped. Stop moves the state to Exiting and nothing here
                // sets it back, so an instance can be started at most once.
                if (CurrentState != State.Stopped)
                {
                    return;
                }
                CurrentState = State.Started;

                // Create the initialization task.
                _taskDeviceMonitorInitialize = new Task("Device Monitor Initialization", LogService.Logger);
                _taskDeviceMonitorInitialize.AddOperation(new Operation(() =>
                {
                    // A monitor start failure is logged, not thrown. Listeners learn of it through
                    // DeviceManagerStartedEvent carrying false.
                    bool isStarted = false;
                    // Start the device monitor
                    try
                    {
                        _deviceMonitor.StartMonitor(hWnd, this);
                        isStarted = true;
                    }
                    catch (Exception e)
                    {
                        LogService.Logger.Error("Device Monitor Initialization failed.", e);
                    }

                    WorkManager.Instance.QueueWork("Publish Device Monitor Initialization",
                            new Action(() =>
                            {
                                DeviceCommon.EventAggregator.GetEvent<DeviceManagerStartedEvent>().Publish(isStarted);
                            }));

                    // The start publication is queued before the work manager starts, so it is
                    // among the first items run once processing begins.
                    WorkManager.Instance.Start();
                }));

                _taskDeviceMonitorInitialize.RunOnThreadPool();

                // Queue the device monitor initialization task next.
                _taskManager.Add(_taskDeviceMonitorInitialize);
            }
        }

        /// <summary>
        /// Stop the Device Managers background processing.
        /// </summary>
        public void Stop()
        {
            lock (_lockState)
            {
                // Stop acts only after Start has run. Start sets _taskDeviceMonitorInitialize
                // under the same lock, so the exit task always has an initialization task to wait
                // on.
                if (CurrentState != State.Started)
                {
                    return;
                }
                CurrentState = State.Exiting;

                // Disconnect the current device first to give the device client errors room to be surfaced as a dialog box
                // outside of device manager code.
                lock (_lockCurrentDevice)
                {
                    if (_currentDevice != null) _currentDevice.Disconnect();
                }

                // The stop is requested here but waited for only at the end of the exit task. Work
                // already queued can still run while the monitor is stopped and devices are
                // cached.
                WorkManager.Instance.RequestStop();

                Task exit = new Task("DeviceManager Exit Task", LogService.Logger);
                exit.AddOperation(new Operation(() =>
                {
                    // Wait for the DeviceMonitor initialization to complete
                    _taskDeviceMonitorInitialize.IsEndedWait();

                    // Remove device monitor notification.
                    //
                    // Disconnect the device monitor first as coming into Stop any pending
                    // events already have locks, or are in the process of obtaining the lock.
                    // there are likely fewer races around disconnecting the device monitor and
                    // allowing pending operations to proceed than trying to kill all races arount
                    // device accesses after disconnecting all events.
                    _deviceMonitor.StopMonitor();

                    // Force cache of all devices in known devices
                    foreach (Device device in KnownDevices)
                    {
                        // Only initialized devices not flagged as cached are written, so devices
                        // loaded from the cache are not rewritten.
                        if (device.IsInitialized && !device.IsCachedDevice)
                            DeviceCacheService.CacheDeviceToDisk(device);
                    }
                    
                    WorkManager.Instance.WaitForStop();
                }));

                exit.RunOnThreadPool();

                // Queue the clean up last, so no other tasks are left running
                _taskManager.Add(exit);
            }
        }

        /// <summary>
        /// Registeres a client.  
        /// Registered clients will participate in the login process required for device access.
        /// </summary>
        /// <param name="client">Registering client.</param>
        /// <param name="priority">
        /// Defines the client's position in the login process.
        /// Lower numbered clients will login first.
        /// Clients registered with the same priority will be login in order.
        /// </param>
        /// <param name="onDeviceAcquired">Delegate to be called when the device is acquired.</param>
        public void RegisterDeviceLoginHandler(IDeviceClient client, int priority, TransportType transport, DeviceAcquiredCompleteDelegate onDeviceAcquired)
        {
            // Create a login descriptor object.
            Device.DeviceLoginHandler handler = new Device.DeviceLoginHandler(client, priority, transport, onDeviceAcquired);

            // Locate position to insert login handler.
            int index;
            lock (_listRegisteredDeviceLoginHandler)
            {
                // The new handler goes before the first one that compares greater, so handlers
                // that compare equal stay ahead of it and keep their registration order. With
                // priorities -1, 0 and 5 registered, a new 0 lands between the existing 0 and the
                // 5.
                index = _listRegisteredDeviceLoginHandler.FindIndex(i => i.CompareTo(handler) > 0);

                // Insert new item or add if no greater accessor handler was found.
                if (index > -1)
                {
                    _listRegisteredDeviceLoginHandler.Insert(index, handler);
                }
                else
                {
                    // No greater handler exists, which includes an empty list, so the new handler
                    // goes last.
                    _listRegisteredDeviceLoginHandler.Add(handler);
                }
            }
        }
     
        #endregion

        #region "Device Monitor Event Handlers"

        /// <summary>
        /// Find device.
        ///
        /// NOTE: This method assumes the lock on the _devices list is held.
        /// </summary>
        /// <param name="deviceimpl">Device object instance</param>
        /// <returns>Returns a matching device object or null.</returns>
        private Device findDevice(IDeviceInternal deviceimpl)
        {
            // This matches by Equals on the internal device. ReconcileInternalDevice uses
            // IsInternalDeviceMatch instead, which is how a cached device is paired with a newly
            // attached internal device.
            return _devices.Find(d => d.InternalDevice.Equals(deviceimpl));
        }

        private bool HandleDeviceChangeException()
        {
            LogService.Logger.ErrorFormat("DeviceChangeException");

            return false;
        }

        private void DeviceMonitorInitializedEventHandler(bool reserved)
        {
            LogService.Logger.DebugFormat("DeviceMonitorInitializedEventHandler event.");

            lock (_lockCurrentDevice)
            {
                if (_currentDevice == null) return;

                LogService.Logger.DebugFormat("[DeviceMonitorInitializedEventHandler] Initializing current device volume control.");

                // Reinitialize volume control permissions so taskbar notifications will be sent to the device
                // handling system for file errors.
                _currentDevice.AcquireVolumeMountControl();
            }
        }

        private void DeviceAttachedEventHandler(IDeviceInternal internalDevice)
        {
            LogService.Logger.DebugFormat("Device attach event. Device: {0}", internalDevice);
            lock (_devices)
            {
                // Lookup device by internal device object.
                var device = findDevice(internalDevice);
                // An already known internal device is ignored, and no second Connected event is
                // published.
                if (device != null)
                {
                    LogService.Logger.DebugFormat("Known device attached. Device: {0}", internalDevice);
                    return;
                }

                // Device is new.
                // Add it to the device collection.
                device = ReconcileInternalDevice(internalDevice);

                // ReconcileInternalDevice and AddDevice lock _devices again on this thread, which
                // lock allows. The result is either a cached device given the new internal device
                // or a newly added one.
                WorkManager.Instance.QueueWork(device, "Publish Device Connected",
                    new Action(() =>
                    {
                        // Notify the UI of the device attach.
                        DeviceCommon.EventAggregator.GetEvent<DeviceConnectedEvent>().Publish(device);
                    }));
            }
        }

        private void DeviceDetachedEventHandler(IDeviceInternal internalDevice)
        {
            LogService.Logger.DebugFormat("Device detach event. Device: {0}", internalDevice);

            // This runs before the lookup, so the cached password is dropped even for a device the
            // manager does not know.
            _passwordCache.ExpirePassword(internalDevice);

            lock (_devices)
            {
                var device = findDevice(internalDevice);
                if (device == null)
                {
                    LogService.Logger.DebugFormat("Device detach. Unknown device. Device: {0}", internalDevice);
                    return;
                }

                // Cache the device, so when it is reconnected, it can get carried over since
                // the device is no longer reference counted.
                if (device.IsInitialized) DeviceCacheService.CacheDeviceToDisk(device);

                // Remove pending work to allow detach notification to proceed immediately.
                WorkManager.Instance.RemoveWork(device);

                LogService.Logger.DebugFormat("Device detach. DeviceLoginState: {0}", device.State);

                device.Disconnect();

                // The device object can transition to a blank state object now that the BDM device object is no longer referenced.
                var cachedDevice = DeviceCacheService.GetDeviceFromCacheByPIN(device.PIN);
                
                // If the device is cached, take over the internal device of the cached object.
                if (cachedDevice != null)
                    device.UpdateInternalDevice(cachedDevice.InternalDevice);

                WorkManager.Instance.QueueWork(device, "Publish Device Detached.", () =>
                    {
                        // Notify the UI of the device detach.
                        DeviceCommon.EventAggregator.GetEvent<DeviceDisconnectedEvent>().Publish(device);
                        // The disconnected event is published before waiting for the device's
                        // remaining work.
                        device.WaitDeviceWorkComplete();
                    });
            }
        }

        private void DeviceUpdateEventHandler(DeviceUpdateEventData deviceupdatedata)
        {
            LogService.Logger.DebugFormat("Device update: {0} ({1})", deviceupdatedata.device, deviceupdatedata.updateEvent.ToString());

            lock (_devices)
            {
                var device = findDevice(deviceupdatedata.device);
                if (device == null)
                {
                    // An update for an unknown device is handled as an attach only when it reports
                    // Connected. All other updates for unknown devices are dropped.
                    if (deviceupdatedata.updateEvent == DeviceUpdateEventType.Connected)
                    {
                        DeviceAttachedEventHandler(deviceupdatedata.device);
                    }
                    return;
                }

                // Process only specific updates.
                if (deviceupdatedata.updateEvent == DeviceUpdateEventType.Connected
                    || deviceupdatedata.updateEvent == DeviceUpdateEventType.TransportChange)
                {
                    // The vendor API has fired an event stating a transport has become available.
                    // Because we no longer hold a reference to the device, it is going to issue a "transport changed"
                    // event, instead of a connected event.
                    //
                    // At this point we're not sure if this transport change event corresponds to the
                    // current device manager device or a second device connected over a different transport.
                    // It doesn't really matter, either way we'll need to ask the device code to do the right
                    // thing based on the current device state.
                    //
                    // Specifically though the CoreOS vendor API loses the device media server transport
                    // handle when a device is removed.  If a device is reconnected we need to re-fetch
                    // the transport information for the new transport.
                    //
                    // Only handle this event against the current Device.
                    if (deviceupdatedata.updateEvent == DeviceUpdateEventType.Connected
                        && deviceupdatedata.transportType == TransportType.USB)
                    {
                        // Nested inside the _devices lock, in the same order as ForgetDevice.
                        // Where both are held, _lockCurrentDevice is always the inner one.
                        lock (_lockCurrentDevice)
                        {
                            // device.IsOnline means the internal device has its ObjectId.
                            // If the object id property hasn't been fetched, there are likely
                            // reasons to not perform further operations (such as a login error)
                            if (device.Equals(_currentDevice) && _currentDevice.IsOnline)
                            {
                                LogService.Logger.DebugFormat("USB transport added for online current device.  Queuing extended property update");

                                // The current device has become accessible again over USB.  
                                // Request device access and refresh extended properties when the device becomes available.
                                var result = device.AcquireDeviceRequest(this, 0, -1, TransportType.USB,
                                    (requestedDevice, token, deviceacquireresult) =>
                                {
                                    if (deviceacquireresult != DeviceAcquireResult.Success)
                                    {
                                        LogService.Logger.ErrorFormat("Extended Property update device request failed. Device: {0}", requestedDevice);
                                        return;
                                    }

                                    var currentDevice = requestedDevice as Device;
                                    if (currentDevice == null)
                                    {
                                        LogService.Logger.ErrorFormat("Extended Property update. Invalid device object.");
                                        return;
                                    }

                                    currentDevice.UpdateExtendedProperties("Transport Update");
                                });

                                // Both the immediate result and the callback result are checked,
                                // so a failure can be logged from either path.
                                if (result != DeviceAcquireResult.Success)
                                {
                                    LogService.Logger.ErrorFormat("Extended Property update device request failed. Device: {0}", device);
                                }
                            }
                        }
                    }
                    // The transport change is published for every Connected or TransportChange
                    // update, whether or not extended properties were requested above.
                    WorkManager.Instance.QueueWork(device, "Device Transport Update",
                        new Action(() =>
                        {
                            DeviceCommon.EventAggregator.GetEvent<DeviceAttributesChangedEvent>().Publish(new DeviceAttributeChangedEventData(device, DeviceAttributeChangeItem.Transport));
                        }));
                }
                else if (deviceupdatedata.updateEvent == DeviceUpdateEventType.InternalSoftwareUpdated
                    || deviceupdatedata.updateEvent == DeviceUpdateEventType.InternalSoftwareUpdateStateUpdated)
                {
                    // InternalSoftwareUpdated maps to Available, and the update-state event maps
                    // to NotAvailable.
                    SoftwareUpdateEvent softwareEvent = ((deviceupdatedata.updateEvent == DeviceUpdateEventType.InternalSoftwareUpdated) ? SoftwareUpdateEvent.Available : SoftwareUpdateEvent.NotAvailable);

                    WorkManager.Instance.QueueWork(device, "Device Software Update",
                        new Action(() =>
                        {
                            DeviceCommon.EventAggregator.GetEvent<DeviceSoftwareUpdateEvent>().Publish(new DeviceSoftwareUpdateEventData(device, softwareEvent));
                        }));
                }
            }
        }

        private void DeviceVolumeEventHandler(DeviceVolumeEventData devicevolumedata)
        {
            LogService.Logger.DebugFormat("Volume update: {0} - {2} ({1})", devicevolumedata.device, devicevolumedata.volumeEvent.ToString(), devicevolumedata.volume);

            lock (_devices)
            {
                // Handle locate device.
                var device = findDevice(devicevolumedata.device);
                // Volume events for unknown devices are dropped without publication.
                if (device == null)
                {
                    return;
                }

                WorkManager.Instance.QueueWork(device, "Device Volume Update",
                    new Action(() =>
                    {
                        DeviceCommon.EventAggregator.GetEvent<DeviceAttributesChangedEvent>().Publish(new DeviceAttributeChangedEventData(device, devicevolumedata));
                    }));
            }
        }

        #endregion

        #region Device Internal Methods

        /// <summary>
        /// Add new device to list of known devices by internal device object.
        /// 
        /// Private method which mutates the known device collection, and sends the appropriate events.
        /// </summary>
        /// <param name="internalDevice">
        /// Internal device object
        /// </param>
        private Device ReconcileInternalDevice(IDeviceInternal internalDevice)
        {
            Device device;
            // Update the device collection.
            lock (_devices)
            {
                // Check for the device in the reconstituted device collection.
                device = _devices.Find(d => d.IsInternalDeviceMatch(internalDevice));
                if (device != null)
                {
                    // Should never happen, raise an error if we are about to create
                    // a new device object representing a device that is not known.  (Indicates
                    // broken cached to physical device reconciliation.)
                    if (!device.IsCachedDevice)
                        LogService.Logger.ErrorFormat("ReconcileInternalDevice called for non cached device. Device: {0}", internalDevice);

                    // We're reconciling with a cached device
                    LogService.Logger.InfoFormat("Updating cached device with internal device. Device: {0}",
                        internalDevice);

                    // Update the internal portion of the device with the new internal device object
                    device.UpdateInternalDevice(internalDevice);

                }
                else
                {
                    LogService.Logger.InfoFormat(
                        "Creating new device object from Internal Device. Device: {0}", internalDevice);

                    // This is a newly connected device, without a cached object, we need a new Device object
                    // to go along with it..
                    device = new Device(internalDevice, this._characteristicsManager);
                    AddDevice(device);
                };
            }
            return device;
        }

        /// <summary>
        /// Add a device to the known device list.
        /// </summary>
        /// <param name="device">
        /// Device object.
        /// </param>
        private void AddDevice(Device device)
        {
            lock (_devices)
            {
                // Look for a device with the same friendly name (aka, two Dakota devices in a single system)
                var basefriendlyname = device.FriendlyName;

                // The base name is read before the loop, so both colliding devices get the
                // original name plus their own PIN in uppercase hex. Two devices named "Dakota"
                // with PINs 0x1A2B and 0x3C4D become "Dakota (1A2B)" and "Dakota (3C4D)".
                foreach (Device d in _devices)
                {
                    if (d.FriendlyName == device.FriendlyName)
                    {
                        d.FriendlyName = string.Format("{0} ({1})", basefriendlyname, d.PIN.ToString("X"));
                        device.FriendlyName = string.Format("{0} ({1})", basefriendlyname, device.PIN.ToString("X"));
                    }
                }

                // Add to list of known devices.
                _devices.Add(device);

                // Subscribe to device property changes.
                device.PropertyChanged += OnDevicePropertyChanged;
            }
        }

        /// <summary>
        /// Remove a device from the known device list.
        /// </summary>
        /// <param name="device">
        /// Device object.
        /// </param>
        private void RemoveDevice(Device device)
        {
            lock (_devices)
            {
                // Remove from known device list.
                _devices.Remove(device);

                // Un-subscribe to device property changes.
                device.PropertyChanged -= OnDevicePropertyChanged;
            }
        }

        /// <summary>
        /// Obtain login completion report from a device.
        ///
        /// Report does not take actions against device, this routine just counts the
        /// number of times the device has been successfully mounted.
        ///
        /// Nothing is sent to the device on failure modes, and the device login result
        /// is not modified by the operation.
        /// </summary>
        /// <param name="device">Remote device.</param>
        /// <param name="token">(Ignored) Login request token.</param>
        /// <param name="result">Login result.</param>
        private void DeviceLoginReportHandler(IDevice device, Object token, DeviceAcquireResult result)
        {
            // Skip if login failed.
            if (result != DeviceAcquireResult.Success)
                return;

            // Exit early if the policy is off
            if (false == AllowGallaViaDesktopSoftwareStatistics)
                return;

            string lastSendDateString, lastSentReport;

            // Held while scheduling, so no report task is started once Stop has moved the state
            // away from Started.
            lock (_lockState)
            {
                if (CurrentState != State.Started)
                    return;

                lastSendDateString = DeviceCacheService.GetCachedDeviceData(device, DeviceCachingService.DeviceCacheElement.DeviceReportSentDate);
                lastSentReport = DeviceCacheService.GetCachedDeviceData(device, DeviceCachingService.DeviceCacheElement.HashedDeviceReport);

                IDeviceReport deviceReport = DeviceReporter.BuildDeviceConnectedReport(device);
                // When no report is built, nothing is sent or recorded.
                if (null == deviceReport) return;

                // Ensure that we haven't already sent a device report today and
                //    spend the time to build a device report for this device only if
                //    the device hasn't been reported yet.
                if (false == String.IsNullOrEmpty(lastSendDateString))
                {
                    try
                    {
                        // Dates are stored and compared as local-time MM-dd-yy text under the
                        // invariant culture. A value that fails to parse is logged, and the report
                        // is then sent as if none had been sent.
                        DateTime lastSendDate = DateTime.ParseExact(lastSendDateString, "MM-dd-yy", CultureInfo.InvariantCulture);

                        // If the send dates match; also check if the device report is the same - we don't want to send
                        // nothing new.
                        if (lastSendDate.Date.CompareTo(DateTime.Now.Date) == 0)
                        {
                            if (deviceReport.IsEqual(lastSentReport))
                            {
                                // Done; device report has already been sent.
                                LogService.Logger.InfoFormat("Device report already sent today skipping.  Device: {0}", device);
                                return;
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        LogService.Logger.Error(String.Format("Error parsing device report send time. {0}", lastSendDateString), x);
                    }
                }

                // Spawn a task to send the report.
                Task reportTask = new Task(String.Format("[{0}] Send Device Report.", device), LogService.Logger);
                reportTask.AddOperation(new Operation(() =>
                {
                    // The sent date and hash are recorded only when sending succeeds, so after a
                    // failed send the next successful login tries again.
                    if (DeviceReporter.SendDeviceReport(deviceReport))
                    {
                        // Record metadata regarding the sent report
                        DeviceCacheService.CacheDeviceDataToDisk(device, DateTime.Now.ToString("MM-dd-yy"), DeviceCachingService.DeviceCacheElement.DeviceReportSentDate);
                        DeviceCacheService.CacheDeviceDataToDisk(device, deviceReport.Hash, DeviceCachingService.DeviceCacheElement.HashedDeviceReport);
                    }
                }));

                reportTask.RunOnThreadPool();

                _taskManager.Add(reportTask);
            }
        }

        #endregion

        private void PolicyChangedHandler(Object arg)
        {
            // Only an argument of exactly PolicySet is handled. Derived types, null and other
            // arguments leave the current setting unchanged.
            if (arg != null && arg.GetType() == typeof(PolicySet))
            {
                PolicySet policy = arg as PolicySet;
                if (null != policy)
                {
                    var enableSoftwareReports = policy.GetBoolValue(PolicyItem.AllowGallaViaDesktopSoftwareStatistics);
                    if (enableSoftwareReports.HasValue)
                    {
                        AllowGallaViaDesktopSoftwareStatistics = enableSoftwareReports.Value;
                    }
                    else
                    {
                        // A policy without this item counts as allowing statistics, unlike the
                        // startup default of false.
                        AllowGallaViaDesktopSoftwareStatistics = true;
                    }
                }
            }
        }

        #region Model Characteristics
        /// <summary>
        /// Method to update the state of all devices that are currently loaded
        /// </summary>
        public void UpdateDeviceCharacteristics()
        {
            // Update the characteristics
            _characteristicsManager.RequestDeviceCharacteristicUpdate();
        }

        /// <summary>
        /// Event handler for when model characteristics have been downloaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnModelCharacteristicsDownloaded(object sender, EventArgs e)
        {
            lock (_devices)
            {
                foreach (var device in _devices)
                {
                    // Update the software characteristics of the device
                    device.UpdateSoftwareCharacteristics();
                }
            }

            // Fire the event
            Torrora.Common.Utilities.Events.Eventer.Raise(this, DeviceCharacteristicsUpdated);
        }

        /// <summary>
        /// Event handler for when a given device's property changes (fires from device
        /// object)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="propertyChangedArgs"></param>
        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs propertyChangedArgs)
        {
            var sourceDevice = sender as Device;

            // Only changes to Inoperative are acted on.
            if (propertyChangedArgs.PropertyName != "Inoperative")
                return;

            lock (_devices)
            {
                // If this device used to be inoperative but now its valid, we need to convert the device object to a viable one
                if (sourceDevice.IsValid == false && sourceDevice.Inoperative == false)
                {
                    // Update software characteristics - this marks the device as valid or inoperative
                    sourceDevice.UpdateSoftwareCharacteristics();

                    // Switch over from a blank wrapper to its proper device wrapper
                    foreach (var comprehensivedevice in _devices)
                    {
                        if (comprehensivedevice.Equals(sourceDevice))
                        {
                            continue;
                        }

                        // When another known device matches, that device takes over the live
                        // internal device and this wrapper is left with a dummy. The transition
                        // event lets listeners swap objects, and returning skips the inoperative
                        // update event.
                        if (comprehensivedevice.IsInternalDeviceMatch(sourceDevice.InternalDevice))
                        {
                            LogService.Logger.InfoFormat("Inoperative update.  Transitioning device objects. Unknown Device: {0} Cached Device: {1}", sourceDevice, comprehensivedevice);

                            comprehensivedevice.UpdateInternalDevice(sourceDevice.InternalDevice);
                            sourceDevice.UpdateInternalDevice(new DummyInternalDevice(sourceDevice.InternalDevice));

                            WorkManager.Instance.QueueWork(sourceDevice, "Publish Transition",
                                () =>
                                {
                                    DeviceCommon.EventAggregator.GetEvent<DeviceTransitionEvent>().Publish(new DeviceTransitionEventData(sourceDevice, comprehensivedevice));
                                });

                            return;
                        }
                    }

                    // With no match, the wrapper itself becomes the valid device and takes its
                    // model name, which replaces any PIN-suffixed name.
                    sourceDevice.IsValid = true;
                    sourceDevice.FriendlyName = sourceDevice.ModelName;
                }

                // This is published for every valid device whose Inoperative value changed,
                // whether or not it was just promoted.
                if (sourceDevice.IsValid)
                {
                    WorkManager.Instance.QueueWork(sourceDevice, "Publish Inoperative Update Event",
                        () =>
                        {
                            DeviceCommon.EventAggregator.GetEvent<DeviceInoperativeUpdateEvent>().Publish(sourceDevice);
                        });
                }
            }
        }

        #endregion

        #region event DeviceCharacteristicsUpdated

        public event EventHandler DeviceCharacteristicsUpdated;
        #endregion

        #region Disposal
        /// <summary>
        /// Called by DisposableBase when this object is being disposed.  
        /// This allows DisposableBase to handle the disposal semantics unless
        /// something specific needs to be performed here.  If something does
        /// need to be done here, all the tough and error prone semantics are
        /// already taken care of.
        /// </summary>
        /// <param name="disposing">True if called from Dispose(), false if called from the finalizer.</param>
        protected override void Dispose(bool disposing)
        {
            // Destroy the task manager this class was using for its tasks.
            _taskManager.Close();

            // Unregister event handlers
            _characteristicsManager.SupportedDevicesChanged -= OnModelCharacteristicsDownloaded;

            // Only Dispose () for thread-safety (Dispose could be called more than once!)
            if (disposing)
            {
                // Devices are disposed only on the Dispose path. The task manager and the device
                // monitor are handled on both paths.
                foreach (var tempdevice in _devices)
                {
                    tempdevice.Dispose();
                }
            }

            ((IDisposable)_deviceMonitor).Dispose();

            base.Dispose(disposing);
        }

        #endregion
        #region IPasswordProvider

        /// <summary>
        /// Cached or user prompted password request.
        /// </summary>
        /// <param name="devObj">Requesting device</param>
        /// <param name="context">Prompt context information</param>
        /// <param name="password">Return password field or unmodified if not handled.</param>
        /// <returns>
        /// Returns true if the request was completed by
        /// either this handler, or the next suceeding handler.
        /// </returns>
        public bool PasswordRequired(object devObj, IDevicePasswordRequestContext context, uint attemptsLeft, uint attemptsMax, ref SecureString password)
        {
            if (_passwordCache != null)
            {
                // The cache is asked first, and the prompter runs only when the cache has nothing.
                // A password the prompter supplies is cached under the same internal object key.
                if (_passwordCache.RetrievePassword(devObj, attemptsLeft, attemptsMax, ref password))
                {
                    return true;
                }
            }

            // The prompter receives the Device wrapper, not the internal object. Without a known
            // wrapper the request returns false and no prompt is shown.
            var device = findDevice(devObj as IDeviceInternal);
            if (device == null)
            {
                LogService.Logger.ErrorFormat("Unable to locate device object requesting password");
                return false;
            }

            bool success = ((IDevicePasswordProvider)_passwordPrompter).PasswordRequired(device, context, attemptsLeft, attemptsMax, ref password);
            if (success && (_passwordCache != null))
            {
                _passwordCache.CachePassword(devObj, password);
            }

            return success;
        }

        public void UnlockOnDeviceRequired(object devObj, IDeviceUnlockRequestContext context)
        {
            // The password is expired first, so the next password request prompts instead of
            // reusing the cached one.
            IDeviceInternal device = devObj as IDeviceInternal;

            // Remove cached password
            _passwordCache.ExpirePassword(device);

            // Prompt user to unlock on device
            // This function by default waits for unlock on device to show up.
            // Previous operation have completed.
            ((IDevicePasswordProvider)_passwordPrompter).UnlockOnDeviceRequired(findDevice(device), context);
        }

        /// <summary>
        /// Get cached device password.
        /// </summary>
        /// <param name="device">Device object.</param>
        /// <param name="password">Cached password.</param>
        /// <returns>True if device contains a cached password.</returns>
        public bool GetCachedPassword(object device, ref SecureString password)
        {
            if (_passwordCache != null)
            {
                if (_passwordCache.RetrievePassword(device, 10, 10, ref password))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region IDeviceInternalCharacteristicsProvider
        /// <summary>
        /// Exposes only the mass storage volume count of the model characteristics.
        /// </summary>
        class IDeviceInternalCharacteristicsImpl : IDeviceInternalCharacteristics
        {
            ModelCharacteristics _characteristics;
            internal IDeviceInternalCharacteristicsImpl(ModelCharacteristics characteristics)
            {
                _characteristics = characteristics;
            }
            public int MassStorageVolumeCount
            {
                get { return _characteristics.MassStorageVolumeCount; }
            }
        }

        public IDeviceInternalCharacteristics FindByHardwareId(UInt32 hwid, UInt32? hardwareVariant)
        {
            ModelCharacteristics hardwareSupportInfo = _characteristicsManager.FindByHardwareId(hwid, hardwareVariant);
            // Unknown hardware yields null, which callers must handle.
            if (hardwareSupportInfo == null)
            {
                LogService.Logger.ErrorFormat("Unable to locate characteristics for device type: {0}", hwid);
                return null;
            }

            return new IDeviceInternalCharacteristicsImpl(hardwareSupportInfo);
        }
        #endregion

        #region DeviceManagerCapability handling
        DeviceMonitorCapability CapabilityDeviceManagerToDeviceMonitor(DeviceManagerCapability capability)
        {
            // Only Bluetooth maps, and any other value throws ArgumentException.
            // IsCapabilitySupported and GetCapabilityEnabled pass that exception to the caller,
            // while SetCapabilityEnabled and ConfigureCapability turn it into false.
            switch (capability)
            {
                case DeviceManagerCapability.Bluetooth:
                    return DeviceMonitorCapability.Bluetooth;
                default:
                    throw new System.ArgumentException("Invalid input capability");
            }
        }

        public bool IsCapabilitySupported(DeviceManagerCapability capability)
        {
            return _deviceMonitor.IsCapabilitySupported(CapabilityDeviceManagerToDeviceMonitor(capability));
        }

        public bool GetCapabilityEnabled(DeviceManagerCapability capability)
        {
            return _deviceMonitor.GetCapabilityEnabled(CapabilityDeviceManagerToDeviceMonitor(capability));
        }

        public bool SetCapabilityEnabled(DeviceManagerCapability capability, bool enable)
        {
            // Any failure, including an unmapped capability, is logged and reported as false.
            try
            {
                _deviceMonitor.SetCapabilityEnabled(CapabilityDeviceManagerToDeviceMonitor(capability), enable);
                return true;
            }
            catch (Exception e)
            {
                LogService.Logger.Error(String.Format("_deviceMonitor.SetCapabilityEnabled failed."), e);
            }
            return false;
        }

        public bool ConfigureCapability(DeviceManagerCapability capability, IntPtr hWnd)
        {
            try
            {
                _deviceMonitor.ConfigureCapability(CapabilityDeviceManagerToDeviceMonitor(capability), hWnd);
                return true;
            }
            catch (Exception e)
            {
                LogService.Logger.Error(String.Format("DeviceMonitor.SetCapabilityEnabled failed."), e);
            }
            return false;
        }

        #endregion

        #region Media Server Clients
        /// <summary>
        /// Method to determine if the device mass storage clients are available
        /// </summary>
        public bool AreMediaServerClientsAvailable
        {
            get { return _characteristicsManager.AreMediaServerClientsAvailable; }
        }

        #endregion

        /// <summary>
        /// Forgets the device
        /// </summary>
        /// <param name="device">The device manager device object to forget</param>
        public void ForgetDevice(IDevice device)
        {
            // Lock the device work loop (and all device pending operations)
            lock (_devices)
            {
                // Both locks are taken as _devices then _lockCurrentDevice, the same order
                // DeviceUpdateEventHandler uses. Taking them the other way round elsewhere could
                // deadlock against these paths.
                lock (_lockCurrentDevice)
                {
                    var dmdevice = device as Device;

                    // The current device is never forgotten, and the call returns with nothing
                    // removed.
                    if (device.Equals(_currentDevice))
                    {
                        // Device is the current device !
                        // We should never be here, UI layer must disable Forget Device when the device is current.
                        // Abort the Refresh
                        return;
                    }

                    // The cache, the list and the registry are cleared in that order. A registry
                    // failure is only logged, and the device stays removed from the cache and the
                    // list.
                    DeviceCacheService.RemoveDeviceFromCache(device);
                    _devices.Remove(dmdevice);

                    // Delete cached settings from registry.
                    var regpath = RegistryPaths.GetDeviceManagerSettingsPath(device.PIN);
                    try
                    {
                        Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(regpath);
                    }
                    catch (Exception x)
                    {
                        LogService.Logger.Error(String.Format(
                            "ForgetDevice. DeleteSubKeyTree failed.  Path: {0}", regpath), x);
                    }
                }
            }
        }
    }
}
