/*
 * Keeps a PIN-keyed table of device info objects and turns device-layer notifications into added,
 * removed, connected, disconnected and acquire-failed events for the rest of the application. The
 * constructor registers this instance in the container, fills the table from the device manager's
 * known devices, then subscribes to attribute changes and registers a login handler, so
 * OnDeviceAcquired can be called from then on. Each acquire callback runs inside a task recorded
 * per PIN, which ForceDisconnect cancels and waits on before disconnecting the device. Two locks
 * guard the shared state: _devicesLock for the device table and _deviceAcquireLock for the task
 * table, and the Raise calls in this file run outside both.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Services.Common.Scheduler;
using CalneVio.Services.Device;
using CalneVio.Services.Device.Events;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.DeviceManager.Transport;
using CalneVio.Services.Tasks;
using IDevice = CalneVio.Services.Device.IDevice;

namespace Torrora.Media.Device
{
    public class DeviceManager : DisposableBase, IDeviceService, IDeviceClient
    {
        #region constructor
        public DeviceManager(IUnityContainer unityContainer)
        {
            _unityContainer = unityContainer;

            // The task table must exist before SubscribeToDeviceEvents registers OnDeviceAcquired,
            // which writes to it.
            _deviceTasks = new Dictionary<uint, TaskDeprecated>();

            // Later resolutions of IDeviceService from this container return this same object.
            unityContainer.RegisterInstance<IDeviceService>(this);

            // The device table is filled before any handler is subscribed, so the first attribute
            // change or acquire callback already finds every known device.
            InitializeDeviceList();

            SubscribeToDeviceEvents(unityContainer);

            // Selection changes from the device selector are routed to SelectedDeviceChanged.
            InternalCommands.SelectedDeviceChangedCommand.RegisterCommand(new CommandBase(SelectedDeviceChanged));
        }

        /// <summary>Callback to handle device selection changes originating from the device selector</summary>
        /// <param name="device">the device that is now selected, null if none is selected.</param>
        private void SelectedDeviceChanged(object device)
        {
            // A null argument or one that is not an IDevice becomes PIN 0, which only clears the
            // active device: the active entry is deactivated and no entry is activated.
            var bbDevice = device as IDevice;
            uint pin = (bbDevice != null) ? bbDevice.PIN : 0;

            lock (_devicesLock)
            {
                // find and deactivate the currently active device
                var activeDevice = _devices.Values.Where(x => x.IsActive).FirstOrDefault();
                if (activeDevice != null)
                {
                    // Only the first active entry is cleared, so this keeps a single active device
                    // as long as nothing else sets IsActive.
                    if (activeDevice.Pin != pin)
                    {
                        activeDevice.IsActive = false;
                    }
                    else
                    {
                        // if the selected device matched the active one, we're done.
                        return;
                    }
                }

                // find and single-activate the newly selected device (if any)
                if (pin != 0 && _devices.ContainsKey(pin))
                {
                    // A PIN missing from the table, for example one already forgotten, leaves no
                    // device active.
                    IGallaViaInfo bbinfo = _devices[pin];
                    bbinfo.IsActive = true;
                }
            }
        }
        #endregion

        #region name/status
        public string Name
        {
            get
            {
                return "Media Manager";
            }
        }

        public string Status
        {
            get
            {
                return "Doing Media Stuff";
            }
        }

        /// <summary>
        /// Supplies no context strings, so v is left as the caller passed it.
        /// </summary>
        public bool LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            return false;
        }
        #endregion

        #region device added
        /// <summary>See <see cref="IDeviceService.DeviceAdded"/>.</summary>
        public event EventHandler<DeviceStatusEventArgs> DeviceAdded;

        /// <summary>
        /// Minimal client identity passed with acquire requests and the login handler registration;
        /// each call site creates a new instance.
        /// </summary>
        public class ApplicationDeviceClient : IDeviceClient
        {
            public string Name
            {
                get
                {
                    return "MediaSync";
                }
            }

            public string Status
            {
                get
                {
                    return string.Empty;
                }
            }

            bool IDeviceClient.LoadOperationContextString(DeviceClientOperationContextString id,
                                                          ref string v)
            {
                return false;
            }
        }

        #endregion

        #region device removed
        /// <summary>See <see cref="IDeviceService.DeviceRemoved"/>.</summary>
        public event EventHandler<DeviceStatusEventArgs> DeviceRemoved;

        /// <summary>Remove the device with the specified pin.</summary>
        /// <param name="pin">the pin of the device to remove.</param>
        public void ForgetDevice(uint pin)
        {
            // PIN 0 stands for no device here, as in SelectedDeviceChanged, so there is nothing to
            // forget.
            if (pin == 0)
            {
                return;
            }

            // Disconnecting must come before removal, because ForceDisconnect looks the PIN up in
            // the table and returns early once the entry is gone.
            ForceDisconnect(pin);

            IGallaViaInfo bbinfo;
            if (TryRemoveGallaViaInfo(pin, out bbinfo))
            {
                // The finally block disposes the info even if a DeviceRemoved handler throws;
                // handlers get an object that is disposed as soon as they return.
                try
                {
                    RaiseDeviceRemoved(bbinfo);
                }
                finally
                {
                    bbinfo.Dispose();
                }
            }
        }
        #endregion

        #region event raising
        /// <summary>See <see cref="IDeviceService.DeviceConnected"/>.</summary>
        public event EventHandler<DeviceStatusEventArgs> DeviceConnected;

        /// <summary>See <see cref="IDeviceService.DeviceDisconnected"/>.</summary>
        public event EventHandler<DeviceStatusEventArgs> DeviceDisconnected;

        /// <summary>See <see cref="IDeviceService.DeviceAcquireFailed"/>.</summary>
        public event EventHandler<DeviceStatusEventArgs> DeviceAcquireFailed;

        /// <summary>Raise the <see cref="DeviceRemoved"/> event.</summary>
        /// <param name="device">the device that the event occurred on.</param>
        private void RaiseDeviceRemoved(IGallaViaInfo device)
        {
            Eventer.Raise(this,
                          DeviceRemoved,
                          new DeviceStatusEventArgs { Device = device });
        }

        /// <summary>Raise the <see cref="DeviceAdded"/> event.</summary>
        /// <param name="device">the device that the event occurred on.</param>
        private void RaiseDeviceAdded(IGallaViaInfo device)
        {
            Eventer.Raise(this,
                          DeviceAdded,
                          new DeviceStatusEventArgs { Device = device });
        }

        /// <summary>Selected device.</summary>
        /// <value>The selected device.</value>
        public IGallaViaInfo SelectedDevice
        {
            // Reads from the snapshot returned by Devices, so the query runs without holding the
            // lock; yields null when no device is active.
            get { return Devices.Values.Where(d => d.IsActive).FirstOrDefault(); }
        }

        /// <summary>See <see cref="IDeviceService.CurrentDevice"/>: the selected device.</summary>
        public IGallaViaInfo CurrentDevice
        {
            get { return SelectedDevice; }
        }

        /// <summary>See <see cref="IDeviceService.KnownDevices"/>.</summary>
        public IEnumerable<IGallaViaInfo> KnownDevices
        {
            // Values of a fresh copy, so enumeration is unaffected by devices added or forgotten
            // meanwhile.
            get { return Devices.Values; }
        }

        /// <summary>See <see cref="IDeviceService.DeviceAcquireStarting"/>.</summary>
        public event EventHandler DeviceAcquireStarting;

        /// <summary>Devices.</summary>
        /// <value>The devices.</value>
        public IDictionary<uint, IGallaViaInfo> Devices
        {
            get
            {
                IDictionary<uint, IGallaViaInfo> copy;

                lock (_devicesLock)
                {
                    // The copy is taken under the lock so callers can enumerate while other
                    // threads change _devices; the info objects themselves are the same shared
                    // instances.
                    copy = new Dictionary<uint, IGallaViaInfo>(_devices);
                }

                return copy;
            }
        }
        #endregion

        #region device engine interface
        private void InitializeDeviceList()
        {
            // Called from the constructor; the table is created here, so it must run before
            // anything that reads _devices.
            _devices = new Dictionary<uint, IGallaViaInfo>();
            IDeviceManager deviceManager = _unityContainer.Resolve<IDeviceManager>();
            if (deviceManager != null)
            {
                foreach (IDevice device in deviceManager.KnownDevices)
                {
                    IGallaViaInfo bbinfo;
                    // The result is ignored and no DeviceAdded is raised for devices present at
                    // construction; a repeated PIN keeps its first entry.
                    TryCreateGallaViaInfo(device, out bbinfo);
                }
            }
        }

        /// <summary>
        /// Raises DeviceAdded only the first time a PIN is seen; a null device or a PIN already in
        /// the table does nothing.
        /// </summary>
        public void EnsureDeviceIsKnown(IDevice device)
        {
            if (device == null)
            {
                return;
            }

            // this is racy, but we don't care longer term, since all ways we call this turns
            // around and updates the attributes of the device, which would trigger the event.
            IGallaViaInfo bbinfo;
            if (TryCreateGallaViaInfo(device, out bbinfo))
            {
                RaiseDeviceAdded(bbinfo);
            }
        }

        /// <summary>Cancel any outstanding device requests and force the client to clean up any persistent device state.
        /// </summary>
        /// <param name="devicePin">the pin of the device to force disconnected.</param>
        private void ForceDisconnect(uint devicePin)
        {
            IGallaViaInfo bbinfo;

            // An unknown PIN returns here without touching the task table or raising any event.
            lock (_devicesLock)
            {
                if (!_devices.TryGetValue(devicePin, out bbinfo))
                {
                    return;
                }
            }

            // Holding _deviceAcquireLock through cancel and wait keeps OnDeviceAcquired from
            // recording a replacement task for any PIN meanwhile.
            lock (_deviceAcquireLock)
            {
                TaskDeprecated deviceTask = null;
                if (_deviceTasks.TryGetValue(devicePin, out deviceTask))
                {
                    if (deviceTask != null)
                    {
                        deviceTask.Cancel();
                        deviceTask.IsEndedWait();
                    }
                }
            }

            // DeviceDisconnected is raised only if the info's Disconnect reports true.
            HandleDeviceDisconnect(bbinfo);
        }

        /// <summary>
        /// Acquire requests use the same OnDeviceAcquired callback as the login handler, so both
        /// paths share the task tracking and connect handling.
        /// </summary>
        private void AttemptConnect(IDevice device = null)
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG
                                                            , "AttemptConnect received - try connecting to device");
            if (device == null)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG
                                                            , "AttemptConnect received null device.  Ignore");
                return;
            }
           
            // Listeners hear DeviceAcquireStarting before the request is made, and only for a
            // non-null device.
            Eventer.Raise(this, DeviceAcquireStarting);

            device.AcquireDeviceRequest(new ApplicationDeviceClient(),
                                        DevicePriority.High,
                                        -1,
                                        TransportType.Storage,
                                        OnDeviceAcquired);
        }

        /// <summary>
        /// Forces a disconnect when the device is offline or supports neither mass storage nor
        /// desktop transport; an online device supporting either one is left alone.
        /// </summary>
        private void HandleOnlineOrUsbStateChange(IDevice device)
        {
            if (!device.IsOnline || (!device.TransportSupported(TransportType.MassStorage)
                                     && !device.TransportSupported(TransportType.Desktop)))
            {
                ForceDisconnect(device.PIN);
                return;
            }
        }

        /// <summary>
        /// Called by the device layer for both login-handler and explicit acquire results; the work
        /// is wrapped in a task named with the PIN in hex, for example PIN 42 gives "2A".
        /// </summary>
        private void OnDeviceAcquired(IDevice device, object token, DeviceAcquireResult result)
        {
            TaskDeprecated deviceTask = null;
            uint pin;
            lock (_deviceAcquireLock)
            {
                // Try to find an existing device operation.
                pin = (device != null) ? device.PIN : 0;
                _deviceTasks.TryGetValue(pin, out deviceTask);

                deviceTask = new TaskDeprecated(String.Format("Media Sync device acquire: {0:X}", pin));
                var op = new Operation(() => OnDeviceAcquiredInternal(device, result));
                deviceTask.AddOperation(op);
                // Only one acquire task per PIN is recorded at a time; a newer task replaces the
                // recorded one.
                _deviceTasks[pin] = deviceTask;
            }

            // Run is called outside the lock so ForceDisconnect can take _deviceAcquireLock and
            // cancel this task while it is running.
            deviceTask.Run();

            lock (_deviceAcquireLock)
            {
                // The entry is removed once Run returns, unless a newer task replaced it, so
                // ForceDisconnect only finds tasks that are still running.
                TaskDeprecated recordedTask;
                if (_deviceTasks.TryGetValue(pin, out recordedTask) && recordedTask == deviceTask)
                {
                    _deviceTasks.Remove(pin);
                }
            }
        }

        private void OnDeviceAcquiredInternal(IDevice device, DeviceAcquireResult result)
        {
            // A device forgotten before this callback has no info and is treated as a failure,
            // which HandleAcquireError then ignores.
            IGallaViaInfo bbinfo = GetGallaViaInfo(device);

            var failureInfo = new UsbFailureInfo(device.DeviceClass);
            if (bbinfo == null || result != DeviceAcquireResult.Success)
            {
                // The failure reason is derived from the acquire result code and carried to the
                // DeviceAcquireFailed event.
                failureInfo.SetFailureReasonFromErrorCode(result);
                HandleAcquireError(bbinfo, failureInfo);
                return;
            }
            HandleDeviceConnected(bbinfo);
        }

        private void HandleAcquireError(IGallaViaInfo device, UsbFailureInfo failureInfo)
        {
            if (device == null)
            {
                // ignore acquire failures (and other errors) for devices we don't know about.
                return;
            }

            if (device.AssociatedDevice.IsAttached)
            {
                // if the device is logged in, notify our UI about the failure.
                RaiseDeviceAquireFailed(device, failureInfo);
            }
            else
            {
                // if the device is logged out, don't raise anything publicly.  We don't need to notify on failed acquire
                // attempts from device disconnect processing.  Just make sure that everything is cleaned up.
                HandleDeviceDisconnect(device);
            }
        }

        /// <summary>
        /// Logs and returns null for a PIN not in the table; callers must handle null.
        /// </summary>
        private IGallaViaInfo GetGallaViaInfo(IDevice device)
        {
            IGallaViaInfo bbinfo = null;

            lock (_devicesLock)
            {
                if (!_devices.TryGetValue(device.PIN, out bbinfo))
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG
                      , String.Format("MediaSync: Unable to locate device object.  Device: {0}", device.PIN));
                    return null;
                }
            }

            return bbinfo;
        }

        /// <summary>
        /// Lookup and add happen in one locked section, so two threads cannot both add the same
        /// PIN; on false, bbinfo holds the existing entry.
        /// </summary>
        private bool TryCreateGallaViaInfo(IDevice device, out IGallaViaInfo bbinfo)
        {
            lock (_devicesLock)
            {
                if (_devices.TryGetValue(device.PIN, out bbinfo))
                {
                    return false;
                }

                bbinfo = new GallaViaInfo(device);
                _devices.Add(device.PIN, bbinfo);
            }

            return true;
        }

        /// <summary>
        /// Hands the removed info back to the caller, who becomes responsible for disposing it, as
        /// ForgetDevice does.
        /// </summary>
        private bool TryRemoveGallaViaInfo(uint pin, out IGallaViaInfo bbinfo)
        {
            lock (_devicesLock)
            {
                if (!_devices.TryGetValue(pin, out bbinfo))
                {
                    return false;
                }

                _devices.Remove(pin);
            }

            return true;
        }

        private void HandleDeviceConnected(IGallaViaInfo device)
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG
                                            , String.Format("MediaSync: CONNECT, PIN {0:X}", device.Pin));

            // DeviceConnected is raised only when the info's Connect reports true.
            if (device.Connect())
            {
                Eventer.RaiseParallel(this,
                              DeviceConnected,
                              new DeviceStatusEventArgs { Device = device });
            }
        }

        private void HandleDeviceDisconnect(IGallaViaInfo device)
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG
                                            , String.Format("MediaSync: DISCONNECT, PIN {0:X}", device.Pin));

            if (device.Disconnect())
            {
                Eventer.RaiseParallel(this,
                              DeviceDisconnected,
                              new DeviceStatusEventArgs {Device = device});
            }
        }

        private void RaiseDeviceAquireFailed(IGallaViaInfo device, UsbFailureInfo info)
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG
                                            , String.Format("MediaSync: STORAGE FAILED, PIN {0:X}, REASON {1}", 
                                                            device.Pin, info.Reason));

            // The failure info is wrapped so listeners receive it alongside the device in one
            // event argument.
            FailureEventArgs<UsbFailureInfo> failureEvent = new FailureEventArgs<UsbFailureInfo>(info);
            Eventer.Raise(this, DeviceAcquireFailed,
                new DeviceStatusEventArgs { Device = device, UsbFailureInfo = failureEvent });
        }

        /// <summary>
        /// Only online and transport-available changes are handled; any other attribute change is
        /// ignored.
        /// </summary>
        protected void DeviceAttributesChangedEventHandler(IDeviceAttributeChangedEventData data)
        {
            switch (data.ChangedAttribute)
            {
                case DeviceAttributeChangeItem.Online:
                    HandleOnlineOrUsbStateChange(data.Device);
                    break;

                case DeviceAttributeChangeItem.TransportAvailable:
                    // Example: a device that supports mass storage and whose stored info is not
                    // yet transport-available triggers AttemptConnect; if it already is, control
                    // falls to HandleOnlineOrUsbStateChange, which does nothing for an online
                    // device. A device supporting neither transport is force-disconnected.
                    if (data.Device.TransportSupported(TransportType.MassStorage) || 
                        data.Device.TransportSupported(TransportType.Desktop))
                    {
                        if (!IsStorageMounted(data.Device.PIN))
                        {
                            // Log in only if not already transferring.
                            AttemptConnect(data.Device);
                            break;
                        }
                    }
                    HandleOnlineOrUsbStateChange(data.Device);
                    break;
            }
        }

        /// <summary>
        /// A PIN not in the table counts as not mounted, so a transport change for an unregistered
        /// device still leads to an acquire attempt.
        /// </summary>
        private bool IsStorageMounted(uint pin)
        {
            IGallaViaInfo bbinfo;

            lock (_devicesLock)
            {
                return _devices.TryGetValue(pin, out bbinfo) && bbinfo.IsTransportAvailable;
            }
        }
        #endregion

        #region ui wireup
        /// <summary>
        /// Registers OnDeviceAcquired as the login handler at MediaSync priority for storage
        /// transport, alongside the attribute-change subscription.
        /// </summary>
        private void SubscribeToDeviceEvents(IUnityContainer unityContainer)
        {
            IEventAggregator evMgr = unityContainer.Resolve<IEventAggregator>();
            evMgr.GetEvent<DeviceAttributesChangedEvent>()
                      .Subscribe(DeviceAttributesChangedEventHandler);

            IDeviceManager deviceManager = unityContainer.Resolve<IDeviceManager>();
            deviceManager.RegisterDeviceLoginHandler(new ApplicationDeviceClient(),
                                                     DevicePriority.MediaSync,
                                                     TransportType.Storage,
                                                     OnDeviceAcquired);
        }

        /// <summary>
        /// Removes the attribute-change subscription so the handler stops running after disposal.
        /// </summary>
        private void UnSubscribeToDeviceEvents(IUnityContainer unityContainer)
        {
            IEventAggregator evMgr = unityContainer.Resolve<IEventAggregator>();
            evMgr.GetEvent<DeviceAttributesChangedEvent>()
                      .Unsubscribe(DeviceAttributesChangedEventHandler);
        }
        #endregion

        #region object members
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Must run before the container reference is cleared, because unsubscribing
                // resolves the event aggregator through it.
                UnSubscribeToDeviceEvents(_unityContainer);
                _unityContainer = null;

                lock (_devicesLock)
                {
                    // The cast to GallaViaInfo holds because TryCreateGallaViaInfo is the only
                    // code shown that adds entries.
                    foreach (GallaViaInfo bbinfo in _devices.Values)
                    {
                        bbinfo.Dispose();
                    }
                    _devices.Clear();
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Guards _deviceTasks and the cancel-and-wait in ForceDisconnect.
        /// </summary>
        private readonly object _deviceAcquireLock = new object();

        private IUnityContainer _unityContainer;

        /// <summary>
        /// Device info keyed by PIN, guarded by _devicesLock; replaced in InitializeDeviceList and
        /// emptied on disposal.
        /// </summary>
        private Dictionary<uint, IGallaViaInfo> _devices;
        private readonly object _devicesLock = new object();

        /// <summary>
        /// Maps each PIN to its most recently recorded acquire task; entries are removed once that
        /// task's Run returns.
        /// </summary>
        private Dictionary<uint, TaskDeprecated> _deviceTasks;
    }
}
