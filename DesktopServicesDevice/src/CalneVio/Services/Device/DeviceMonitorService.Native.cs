/*
 * Creates the native device monitor, starts and stops it, and turns its callbacks into device
 * objects and published events. InitializeMonitor must run before StartMonitor and the capability
 * methods, which use m_deviceMonitor directly. Native callbacks reach this object through the
 * proxy and the explicit IDeviceMonitorNotify.Calls members. Work items are then handled one at a
 * time by HandleWork on the work thread. Known devices sit in m_devices keyed by pin, and locked
 * devices in m_lockDelegates; both are guarded by m_lockDevice. FinalizeUnmanaged releases the
 * monitor and the proxy.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using desktop_device_connection;
using NativeDevice;
using CalneVio.Services.Device.DataModem;
using CalneVio.Services.Device.Events;
using CalneVio.Services.Device.VolumeAutoMounter;
using NativeIDevice = desktop_device_connection.IDevice;

namespace CalneVio.Services.Device
{
    /// <summary>
    /// The start-up and the native side of DeviceMonitorService: the native device monitor reports
    /// through DeviceMonitorProxy (deviceAttached and the rest queue work items), and HandleWork turns
    /// them into device objects and the events CalneVio.Services.DeviceManager's DeviceManager subscribes to.
    /// </summary>
    partial class DeviceMonitorService : IDeviceMonitorNotify.Calls
    {
        /// <summary>Delegates of locked devices: their transport changes go to the lock owner.</summary>
        private Dictionary<IDeviceInternal, DeviceUpdateEventDelegate> m_lockDelegates = new Dictionary<IDeviceInternal, DeviceUpdateEventDelegate>();

        /// <summary>
        /// Sets up the native monitor without starting it.
        /// </summary>
        unsafe private void InitializeMonitor()
        {
            LogService.Logger.Info("[Torrora::Desktop::Services::Device::DeviceMonitorService::InitializeMonitor] Creating native device monitor.");

            m_lockedDevices = new List<DeviceInternal>();
            // The proxy is created before the monitor because the monitor is handed the proxy
            // pointer as its notify interface. CMP_DestroyDeviceMonitor releases both.
            m_eventProxy = NativeProxy.Create<DeviceMonitorProxy>(this);
            m_deviceMonitor = IDeviceMonitor.Create((IDeviceMonitorNotify*)m_eventProxy);

            DataModemController.Initialize();
            VolumeAutoMounterController.Initialize();
        }

        public virtual unsafe void StartMonitor(IntPtr hWnd, IDeviceInternalCharacteristicsProvider characteristicsProvider)
        {
            LogService.Logger.Info("[Torrora::Desktop::Services::Device::DeviceMonitorService::StartMonitor] Starting device monitor.");

            m_deviceCharacteristicsProvider = characteristicsProvider;

            // The state is changed under the m_queueScanRequest lock, the same lock StopMonitor
            // takes.
            lock (m_queueScanRequest)
            {
                m_state = State.Started;
            }

            // Volume arrival and removal come as WM_DEVICECHANGE to the hidden window, which only
            // Windows has.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                Start();
            }

            // The work thread starts before the native monitor, so items queued from the first
            // native callbacks have a consumer running.
            m_threadWork.Start();
            m_deviceMonitor->Start();

            // Published only after both the work thread and the native monitor are running.
            DeviceModule.EventAggregator.GetEvent<DeviceMonitorInitializedEvent>().Publish(true);
        }

        public virtual unsafe void StopMonitor()
        {
            LogService.Logger.Info("[Torrora::Desktop::Services::Device::DeviceMonitorService::StopMonitor] Stopping device monitor.");

            // Teardown runs in the reverse order of StartMonitor: the state is set first, then the
            // native monitor stops so no new callbacks arrive, then the work thread and the hidden
            // window stop.
            lock (m_queueScanRequest)
            {
                m_state = State.Stopped;
            }

            // The monitor pointer is null if CMP_DestroyDeviceMonitor has already run, and
            // stopping is then skipped.
            if (m_deviceMonitor != null)
            {
                m_deviceMonitor->Stop();
            }

            m_threadWork.Stop();
            Stop();
        }

        /// <summary>
        /// The bool return is marshalled as a single byte.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool IsCapabilitySupported(DeviceMonitorCapability capability)
        {
            return m_deviceMonitor->IsFeatureSupported(ToFeature(capability));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool GetCapabilityEnabled(DeviceMonitorCapability capability)
        {
            return m_deviceMonitor->IsFeatureEnabled(ToFeature(capability));
        }

        public virtual unsafe void SetCapabilityEnabled(DeviceMonitorCapability capability, [MarshalAs(UnmanagedType.U1)] bool enable)
        {
            // EnableFeature reports refusal as false, which becomes a DeviceMonitorException with
            // CapabilityNotSupported.
            if (!m_deviceMonitor->EnableFeature(ToFeature(capability), enable))
            {
                throw new DeviceMonitorException(string.Format("Capability {0} not supported", capability), DeviceMonitorErrorCode.CapabilityNotSupported);
            }
        }

        public virtual void ConfigureCapability(DeviceMonitorCapability capability, IntPtr hWnd)
        {
            // This only checks that the capability is supported and throws if it is not; nothing
            // else is done here.
            if (!IsCapabilitySupported(capability))
            {
                throw new DeviceMonitorException(string.Format("Capability {0} not supported", capability), DeviceMonitorErrorCode.CapabilityNotSupported);
            }
        }

        /// <summary>
        /// Bluetooth is the only capability with a native feature; every other value throws
        /// ArgumentException before the native monitor is reached. For example, Bluetooth maps to
        /// feature.BLUETOOTH.
        /// </summary>
        private static IDeviceMonitor.feature ToFeature(DeviceMonitorCapability capability)
        {
            switch (capability)
            {
                case DeviceMonitorCapability.Bluetooth:
                    return IDeviceMonitor.feature.BLUETOOTH;
            }
            throw new ArgumentException("Invalid capability parameter");
        }

        #region Native notify

        /// <summary>
        /// These members forward the native callbacks to the internal handlers; a power event is
        /// only logged.
        /// </summary>
        unsafe void IDeviceMonitorNotify.Calls.deviceAttached(NativeIDevice* device) { deviceAttached(device); }
        unsafe void IDeviceMonitorNotify.Calls.deviceDetached(NativeIDevice* device) { deviceDetached(device); }
        unsafe void IDeviceMonitorNotify.Calls.transportAdded(NativeIDevice* device, NativeIDevice.device_transport transport) { deviceTransportAdded(device, transport); }
        unsafe void IDeviceMonitorNotify.Calls.transportRemoved(NativeIDevice* device, NativeIDevice.device_transport transport) { deviceTransportRemoved(device, transport); }
        void IDeviceMonitorNotify.Calls.PowerEvent(IDeviceMonitorNotify.PowerEvent powerEvent) { driverPowerEvent(powerEvent); }

        internal void driverPowerEvent(IDeviceMonitorNotify.PowerEvent powerEvent)
        {
            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::driverPowerEvent] Driver power event: {0}.", powerEvent);
        }

        #endregion

        #region Locked devices

        /// <summary>
        /// Any IDeviceInternal gets a delegate entry, but only a DeviceInternal is also kept in
        /// m_lockedDevices. Locking a device again replaces its delegate. A null delegate still
        /// counts as locked, so TransportWork then drops that device's updates.
        /// </summary>
        internal void LockDevice(IDeviceInternal device, DeviceUpdateEventDelegate updateDeviceDelegate)
        {
            lock (m_lockDevice)
            {
                if (device is DeviceInternal)
                {
                    m_lockedDevices.Add((DeviceInternal)device);
                }
                m_lockDelegates[device] = updateDeviceDelegate;
            }
        }

        internal void UnlockDevice(IDeviceInternal device)
        {
            lock (m_lockDevice)
            {
                // For a device that is not a DeviceInternal, the cast gives null and Remove simply
                // finds nothing.
                m_lockedDevices.Remove(device as DeviceInternal);
                m_lockDelegates.Remove(device);
            }

            if (device is DeviceInternal)
            {
                // The unlock is queued outside the lock, so the held transport state is
                // republished on the work thread, in order with pending native work.
                m_threadWork.QueueWork(new WorkItem(WorkEvent.DeviceUnlocked, (DeviceInternal)device));
            }
        }

        #endregion

        /// <summary>Runs the queued work items in order on the work thread.</summary>
        private unsafe void HandleWork(WorkItem item)
        {
            // The item is disposed after handling, whatever its event.
            using (item)
            {
                switch (item.workEvent)
                {
                    case WorkEvent.DeviceAttached:
                        DeviceAttachedWork(item.rawDevice);
                        break;

                    case WorkEvent.DeviceDetached:
                        DeviceDetachedWork(item.rawDevice);
                        break;

                    case WorkEvent.DeviceTransportAdded:
                        TransportWork(item.rawDevice, item.transport, DeviceUpdateEventType.TransportAdded);
                        break;

                    case WorkEvent.DeviceTransportRemoved:
                        TransportWork(item.rawDevice, item.transport, DeviceUpdateEventType.TransportRemoved);
                        break;

                    case WorkEvent.DeviceUnlocked:
                        // Changes seen while locked were only reported to the lock owner.
                        item.device.TransportUpdate(false);
                        // Subscribers get a single TransportAdded with the default transport,
                        // whatever changed while the device was locked.
                        DeviceModule.EventAggregator.GetEvent<DeviceUpdateEvent>().Publish(new DeviceUpdateEventData(item.device, DeviceUpdateEventType.TransportAdded, item.device.DefaultTransport));
                        break;

                    case WorkEvent.RescanDeviceVolumes:
                        RescanDeviceVolumes(0);
                        break;

                    case WorkEvent.VolumeMediaArrival:
                    case WorkEvent.VolumeMediaRemoved:
                        // Arrival and removal both lead to the same volume rescan request.
                        RequestVolumeRescan();
                        break;
                }
            }
        }

        /// <summary>
        /// Looks the device up by the native device's pin and returns null if it is not known.
        /// </summary>
        private unsafe IDeviceInternal FindDevice(NativeIDevice* rawDevice)
        {
            IDeviceInternal device = null;

            lock (m_lockDevice)
            {
                m_devices.TryGetValue(rawDevice->GetPin(), out device);
            }

            return device;
        }

        /// <summary>A tablet is reached over its network address, a smartphone over the device connection.</summary>
        private unsafe void DeviceAttachedWork(NativeIDevice* rawDevice)
        {
            IDeviceInternal device = rawDevice->IsTablet()
                ? (IDeviceInternal)new CalneVio.Services.QNXDevice.QNXDeviceInternal(this, rawDevice)
                : new DeviceInternal(this, rawDevice);

            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::HandleWork] Device attached: {0}.", device.Uid);

            lock (m_lockDevice)
            {
                // The indexer overwrites an entry with the same pin, so a device attached again
                // replaces the earlier object.
                m_devices[device.Pin] = device;
            }

            // Published outside m_lockDevice, so subscribers can call back into the service
            // without holding its lock.
            DeviceModule.EventAggregator.GetEvent<DeviceAttachedEvent>().Publish(device);
        }

        private unsafe void DeviceDetachedWork(NativeIDevice* rawDevice)
        {
            IDeviceInternal device = FindDevice(rawDevice);

            // An unknown device is logged, and no detach event or dispose follows.
            if (device == null)
            {
                LogService.Logger.Error("[Torrora::Desktop::Services::Device::DeviceMonitorService::HandleWork] Detached device unknown.");
                return;
            }

            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::HandleWork] Device detached: {0}.", device.Uid);

            lock (m_lockDevice)
            {
                // The device leaves the map first, so later transport notifications for that pin
                // find nothing and TransportWork drops them.
                m_devices.Remove(device.Pin);
            }

            // The device is invalidated and its volumes are removed before subscribers hear of the
            // detach.
            device.InvalidateDevice(false);
            device.RemoveVolumes();

            DeviceModule.EventAggregator.GetEvent<DeviceDetachedEvent>().Publish(device);

            // Services may still hold the device; it is disposed off this thread.
            DeviceMonitorTask.CreateTaskDisposeDevice(device);
        }

        /// <summary>
        /// Transport changes of unknown devices are ignored. For a locked device, the update goes
        /// only to the lock owner's delegate and nothing is published. For example, USB added on a
        /// locked device calls the delegate with TransportAdded and TransportType.USB.
        /// </summary>
        private unsafe void TransportWork(NativeIDevice* rawDevice, NativeIDevice.device_transport transport, DeviceUpdateEventType updateEvent)
        {
            IDeviceInternal device = FindDevice(rawDevice);
            DeviceUpdateEventDelegate lockDelegate = null;
            bool locked;

            if (device == null)
            {
                return;
            }

            lock (m_lockDevice)
            {
                locked = m_lockDelegates.TryGetValue(device, out lockDelegate);
            }

            // The device is refreshed in every known-device case, told whether it is locked,
            // before anyone is notified.
            device.TransportUpdate(locked);

            DeviceUpdateEventData update = new DeviceUpdateEventData(device, updateEvent, ToTransportType(transport));

            if (locked)
            {
                // A lock taken with a null delegate swallows the update.
                if (lockDelegate != null)
                {
                    lockDelegate(update);
                }
                return;
            }

            DeviceModule.EventAggregator.GetEvent<DeviceUpdateEvent>().Publish(update);
        }

        /// <summary>
        /// USB, Bluetooth and TCP map one-to-one; every other native transport becomes
        /// TransportType.Unknown.
        /// </summary>
        internal static TransportType ToTransportType(NativeIDevice.device_transport transport)
        {
            switch (transport)
            {
                case NativeIDevice.device_transport.USB:
                    return TransportType.USB;
                case NativeIDevice.device_transport.BLUETOOTH:
                    return TransportType.Bluetooth;
                case NativeIDevice.device_transport.TCP:
                    return TransportType.Tcp;
            }
            return TransportType.Unknown;
        }

        /// <summary>
        /// Device arrivals and removals make the volumes be scanned again; a volume's own removal is
        /// matched by the notification handle it was registered with.
        /// </summary>
        private void HandleDeviceChangeMessage(ref Message m)
        {
            // WParam carries the DBT event code; every code other than arrival and remove-complete
            // is ignored.
            int eventType = m.WParam.ToInt32();

            if (eventType != Win32Native.DBT_DEVICEARRIVAL && eventType != Win32Native.DBT_DEVICEREMOVECOMPLETE)
            {
                return;
            }

            // The rescan runs on the work thread, not on the window's message thread.
            m_threadWork.QueueWork(new WorkItem(eventType == Win32Native.DBT_DEVICEARRIVAL ? WorkEvent.VolumeMediaArrival : WorkEvent.VolumeMediaRemoved));
        }

        private unsafe void FinalizeUnmanaged()
        {
            CMP_DestroyDeviceMonitor();
        }

        private unsafe void CMP_DestroyDeviceMonitor()
        {
            // The monitor is released before the proxy it was created with, so it no longer holds
            // the proxy when the proxy goes. Nulling both fields makes repeat calls do nothing.
            if (m_deviceMonitor != null)
            {
                IDeviceMonitor.Release(m_deviceMonitor);
                m_deviceMonitor = null;
            }

            if (m_eventProxy != null)
            {
                NativeProxy.Release(m_eventProxy);
                m_eventProxy = null;
            }
        }

        private partial class WorkItem
        {
            /// <summary>
            /// This form is for attach and detach items; the transport form below is for transport
            /// added and removed.
            /// </summary>
            unsafe public WorkItem(WorkEvent workEvent, NativeIDevice* device)
            {
                this.workEvent = workEvent;
                this.rawDevice = device;
            }

            unsafe public WorkItem(WorkEvent workEvent, NativeIDevice* device, NativeIDevice.device_transport transport)
            {
                this.workEvent = workEvent;
                this.rawDevice = device;
                this.transport = transport;
            }

            private unsafe void Destruct()
            {
                // Drops both references held by the item.
                rawDevice = null;
                device = null;
            }
        }
    }
}
