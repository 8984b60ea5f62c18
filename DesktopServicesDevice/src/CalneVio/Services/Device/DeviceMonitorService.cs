/*
 * Tracks attached devices and their mass-storage volumes for a window that receives Windows
 * device-change messages. Device callbacks, volume rescans and media events are queued as
 * WorkItems on one work thread (m_threadWork), which runs HandleWork. Volume rescans are requested
 * through RequestVolumeRescan. That method feeds a queue drained by a short-lived scan thread,
 * which waits for setup install events to settle before queuing a RescanDeviceVolumes work item.
 * Volumes are registered for handle-based device notifications and kept in a map keyed by the
 * notification cookie. Each pending Added or Removed status in that map is published as a
 * DeviceVolumeEvent on the next refresh. Two locks guard the device and volume maps, and the scan
 * queue object itself guards the queue, the state check and the scan thread reference.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;

using desktop_device_connection;

using CalneVio.Services.FileSystem;
using CalneVio.Services.Logging;
using CalneVio.Services.Interfaces;
using Torrora.Common.Utilities;
using CalneVio.Services.Tasks;
using CalneVio.Services.Device.Events;
using CalneVio.Services.Device.DataModem;
using CalneVio.Services.Device.VolumeAutoMounter;
using NativeConstants = Win32Native;

namespace CalneVio.Services.Device
{
    //
    // DeviceMonitorService
    //
    partial class DeviceMonitorService : WindowsMessageHandler, IDeviceMonitorService
    {
        /// <summary>
        /// Pending rescan requests, also used as the lock object for the request queue, for the
        /// m_state check in RequestVolumeRescan and for m_threadVolumeRescan; the head entry stays
        /// queued while the scan thread works on it.
        /// </summary>
        private Queue<ScanRequest> m_queueScanRequest;

        //
        // Native monitor
        //
        unsafe private IDeviceMonitor *m_deviceMonitor;
        /// <summary>
        /// Both native pointers are set to null in the constructor before InitializeMonitor runs;
        /// Destruct ends by calling CMP_DestroyDeviceMonitor under the device lock.
        /// </summary>
        unsafe private DeviceMonitorProxy* m_eventProxy;

        //
        // Devices
        //
        private Dictionary<uint, IDeviceInternal> m_devices;  // Quick lookup of devices by Device ID

        //
        // Registered volumes
        // 
        private Dictionary<IntPtr, RegisteredDeviceVolume> m_registeredDeviceVolumes;

        //
        // Locked Devices
        //
        private List<DeviceInternal> m_lockedDevices;
        
        //
        // Work queue thread
        //
        private QueueWorkThread<WorkItem> m_threadWork;
        
        /// <summary>
        /// Guards m_devices; RescanDeviceVolumes takes this lock and then m_lockVolume through
        /// RefreshRegisteredVolumes, so code that needs both should take them in that order.
        /// </summary>
        private object m_lockDevice;
        /// <summary>
        /// Guards m_registeredDeviceVolumes and the Status of each entry in it.
        /// </summary>
        private object m_lockVolume;
        /// <summary>
        /// Starts as Stopped; RequestVolumeRescan drops requests while Stopped, and the scan thread
        /// checks it after every 2-second wait and exits once it reads Stopped.
        /// </summary>
        private State m_state;

        // Volume Scanning
        private Thread m_threadVolumeRescan;

        // Characteristics
        private IDeviceInternalCharacteristicsProvider m_deviceCharacteristicsProvider;

        // TaskManager
        private TaskManager m_taskManager;

        //
        // Constructor
        //
        unsafe public DeviceMonitorService()
        {
            //
            // Initialize to NULL
            //
            m_deviceMonitor = null;
            m_eventProxy = null;
            // Keyed by the device ID; every read or change of this map in this class happens under
            // m_lockDevice.
            m_devices = new Dictionary<uint, IDeviceInternal>();
            // Keyed by the cookie returned from RegisterDeviceNotification, so UnregisterVolume
            // can find the entry from the caller's cookie alone.
            m_registeredDeviceVolumes = new Dictionary<IntPtr, RegisteredDeviceVolume>();
            m_lockDevice = new object();
            m_lockVolume = new object();

            //
            // Thread object which performs work items asynchronously
            //
            m_threadWork = new QueueWorkThread<WorkItem>("DeviceMonitorService", HandleWork);

            //
            // Create the volume rescan queue
            //
            m_queueScanRequest = new Queue<ScanRequest>();
            // No scan thread exists until the first rescan request; RequestVolumeRescan creates
            // each one and joins the old one before replacing it.
            m_threadVolumeRescan = null;

            //
            // State
            //
            m_state = State.Stopped;

            //
            // Create the task manager for the device monitor
            // We need a task manager with a timeout equal to the maximum timeout 
            //  of DM actions.
            //
            m_taskManager = new TaskManager("TaskManager-DeviceMonitorService",
                                            10000);

            //
            // Monitor starts at construction
            //
            InitializeMonitor();
        }

        #region Dispose/Destruct

        /// <summary>
        /// Standard dispose pattern: explicit disposal releases managed and unmanaged resources,
        /// then suppresses finalization so the unmanaged cleanup does not run a second time.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// true comes from Dispose() and runs the full Destruct; false takes only the
        /// FinalizeUnmanaged path, which leaves managed objects untouched.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing == true)
            {
                //
                // Called by application, clean all resources Managed and Unmanaged
                //
                Destruct(); 
            }
            else
            {
                //
                // Called by object GC, clean only Unmanaged resources
                //
                FinalizeUnmanaged();
            }
        }


        /// <summary>
        /// Runs under m_lockDevice in a fixed order: dispose and clear devices, close the task
        /// manager, uninitialize the data modem and volume auto-mounter controllers, and finally
        /// destroy the native monitor.
        /// </summary>
        private void Destruct()
        {
            LogService.Logger.InfoFormat(
                "[Torrora::Desktop::Services::Device::DeviceMonitorService::~DeviceMonitorService] Dispose DeviceMonitorService. ", new object[] { });

            // 
            // Protect our Devices List
            //
            lock (m_lockDevice)
            {
                //
                // Free all the IDevice objects
                //
                foreach (KeyValuePair<uint, IDeviceInternal> pair in m_devices)
                {
                    // Only entries that implement IDisposable are disposed; the others are just
                    // dropped when the map is cleared.
                    IDisposable dispose = pair.Value as IDisposable;
                    if (dispose != null)
                    {
                        dispose.Dispose();
                    }
                }

                //
                // Clear the internal list.
                //
                m_devices.Clear();

                //
                // Close the task manager
                //
                m_taskManager.Close();

                //
                // Uninitialize the data modem controller
                //
                DataModemController.Uninitialize();

                //
                // Uninitialize VolumeAutoMounter
                //
                VolumeAutoMounterController.Uninitialize();

                //
                // Destroy the native monitor
                //
                CMP_DestroyDeviceMonitor();
            }
        }

        #endregion
        /// <summary>
        /// Returns a new list copied under the lock, so callers can iterate it while devices are
        /// added or removed; an empty map yields an empty list, not null.
        /// </summary>
        public virtual List<IDeviceInternal> Devices
        {
            get
            {
                List<IDeviceInternal> devices = new List<IDeviceInternal>();

                // Protect our Devices List
                lock (m_lockDevice)
                {
                    foreach (KeyValuePair<uint, IDeviceInternal> pair in m_devices)
                    {
                        devices.Add(pair.Value);
                    }
                }

                return devices;
            }
        }

        /// <summary>
        /// Returns null when the device has no hardware id, the shared QNX capabilities for
        /// QNX-class devices, and otherwise a new capabilities object built from the device Pin.
        /// </summary>
        public virtual IDeviceServiceCapabilities GetDeviceServiceCapabilities(IDeviceInternal device)
        {
            //
            // Invalid handle
            //
            if (device.HardwareId == null)
            {
                LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::GetDeviceServiceCapabilities] Device hardware id not available", new object[] { });
                return null;
            }

            //
            // Handle QNX devices
            //
            if (device.DeviceClass == DeviceClassType.DeviceClass_QNXDevice)
            {
                // Every QNX device gets its capabilities from the same static call rather than
                // from its own data.
                return CalneVio.Services.QNXDevice.QNXDeviceInternal.capabilities();
            }
            else
            {
                // Non-QNX capabilities are built per call from the Pin, so two calls return two
                // separate objects.
                return new DeviceServiceCapabilitiesImpl(device.Pin);
            }
        }

        #region Events

        //
        // Device Events
        //
        unsafe internal void deviceAttached(desktop_device_connection.IDevice* device)
        {
            // This handler and the three below do no work inline; each one wraps the raw native
            // pointer in a WorkItem. HandleWork then processes the items on the work thread in the
            // order they were queued.
            LogService.Logger.Debug("[Torrora::Desktop::Services::Device::DeviceMonitorService::deviceAttached] Queuing DeviceAttached.");
            m_threadWork.QueueWork(new WorkItem(WorkEvent.DeviceAttached, device));
        }

        unsafe internal void deviceDetached(desktop_device_connection.IDevice* device)
        {
            LogService.Logger.Debug("[Torrora::Desktop::Services::Device::DeviceMonitorService::deviceDetached] Queuing DeviceDetached.");
            m_threadWork.QueueWork(new WorkItem(WorkEvent.DeviceDetached, device));
        }

        /// <summary>
        /// The transport value is copied into the WorkItem along with the device pointer, so
        /// HandleWork sees which transport changed.
        /// </summary>
        unsafe internal void deviceTransportAdded(desktop_device_connection.IDevice* device, desktop_device_connection.IDevice.device_transport transport)
        {
            LogService.Logger.Debug("[Torrora::Desktop::Services::Device::DeviceMonitorService::deviceTransportAdded] Queuing DeviceTransportAdded");
            m_threadWork.QueueWork(new WorkItem(WorkEvent.DeviceTransportAdded, device, transport));
        }

        unsafe internal void deviceTransportRemoved(desktop_device_connection.IDevice* device, desktop_device_connection.IDevice.device_transport transport)
        {
            LogService.Logger.Debug("[Torrora::Desktop::Services::Device::DeviceMonitorService::deviceTransportRemoved] Queuing DeviceTransportRemoved");
            m_threadWork.QueueWork(new WorkItem(WorkEvent.DeviceTransportRemoved, device, transport));
        }

        //
        // Volume Events
        //
        [return: MarshalAs(UnmanagedType.U1)]
        internal bool RegisterVolume(DeviceInternal device, MassStorageVolume volume, ref IntPtr cookie)
        {
            // Returns true and sets cookie only after both the handle open and the notification
            // registration succeed; on either failure it logs the Win32 error, returns false and
            // leaves cookie unchanged.
            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::RegisterVolume] RegisterVolume Device: {0} Volume: {1}", device.Uid, volume.DeviceName);

            // Built before any native call; the object is only kept if registration succeeds.
            RegisteredDeviceVolume registeredVolume = new RegisteredDeviceVolume(device, volume);

            // Opened with zero access rights; the handle is only needed to name the volume in the
            // notification filter.
            IntPtr hVolume = CreateFile(volume.DeviceName,
                                        0,
                                        NativeConstants.FILE_SHARE_READ | NativeConstants.FILE_SHARE_WRITE,
                                        IntPtr.Zero,
                                        NativeConstants.OPEN_EXISTING,
                                        0,
                                        IntPtr.Zero);

            // CreateFile signals failure with INVALID_HANDLE_VALUE, not zero, so this comparison
            // is the one that matters.
            if (hVolume == Win32Native.INVALID_HANDLE_VALUE)
            {
                LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::RegisterVolume] CreateFile to register volume failed.  Error: {0}", Marshal.GetLastWin32Error());
                return false;
            }

            // DEV_BROADCAST_HANDLE filter with type DBT_DEVTYP_HANDLE: notifications are tied to
            // this one volume handle, and they arrive as WM_DEVICECHANGE at WindowHandle.
            DEV_BROADCAST_HANDLE notifyFilter = new DEV_BROADCAST_HANDLE();
            // dbch_size must hold the marshaled size of the struct.
            notifyFilter.dbch_size = Marshal.SizeOf(notifyFilter);
            notifyFilter.dbch_devicetype = NativeConstants.DBT_DEVTYP_HANDLE;
            notifyFilter.dbch_reserved = 0;
            notifyFilter.dbch_data = 0;
            notifyFilter.dbch_data1 = 0;
            notifyFilter.dbch_handle = hVolume;

            // RegisterDeviceNotification takes a pointer to the filter, so the struct is copied
            // into unmanaged memory first.
            IntPtr ptrNotifyFilter = Marshal.AllocHGlobal(Marshal.SizeOf(notifyFilter));

            // Marshal the struct to no-managed memory block
            Marshal.StructureToPtr(notifyFilter, ptrNotifyFilter, false);
            IntPtr deviceNotificationCookie = RegisterDeviceNotification(WindowHandle, ptrNotifyFilter, NativeConstants.DEVICE_NOTIFY_WINDOW_HANDLE);
            // The filter block is freed as soon as the call returns, whether or not registration
            // succeeded.
            Marshal.FreeHGlobal(ptrNotifyFilter);

            // Close the handle
            CloseHandle(hVolume);

            // RegisterDeviceNotification returns a zero handle on failure; a nonzero value is the
            // cookie later passed to UnregisterDeviceNotification.
            if (deviceNotificationCookie == IntPtr.Zero)
            {
                LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::RegisterVolume] RegisterDeviceNotification failed.  Error: {0}", Marshal.GetLastWin32Error());
                return false;
            }
            
            //
            // Register the volume
            //
            cookie = deviceNotificationCookie;

            // The map entry and its VolumeAdded status are set together under the volume lock, so
            // the next RefreshRegisteredVolumes publishes a VolumeAdded event for it.
            Monitor.Enter(m_lockVolume);
            // The indexer overwrites any entry already stored under the same cookie instead of
            // throwing.
            m_registeredDeviceVolumes[deviceNotificationCookie] = registeredVolume;
            registeredVolume.Status = RegisteredDeviceVolume.VolumeStatus.VolumeAdded;
            Monitor.Exit(m_lockVolume);

            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::RegisterVolume] Volume Registered. Device: {0} Volume: {1} Cookie: {2}", device.Uid, volume.DeviceName, cookie);

            return true;
        }

        /// <summary>
        /// Logs and returns without change if the cookie is unknown or unregistering fails; on
        /// success the entry stays in the map, marked VolumeRemoved, so the next refresh publishes
        /// the removal.
        /// </summary>
        internal void UnregisterVolume(DeviceInternal device, ref IntPtr cookie)
        {
            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::UnregisterVolume] UnregisterVolume Device:{0} Cookie: {1}", device.Uid, cookie);

            // Find the cookie
            RegisteredDeviceVolume registeredVolume = null;
            lock (m_lockVolume)
            {
                if (!m_registeredDeviceVolumes.TryGetValue(cookie, out registeredVolume))
                {
                    // Not in list
                    LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::UnregisterVolume] Unable to locate registered volume.");
                    return;
                }

                // UnregisterDeviceNotification returns zero on failure; in that case the status is
                // left unchanged.
                if (UnregisterDeviceNotification(cookie) == 0)
                {
                    LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::UnregisterVolume] UnregisterDeviceNotification failed. Error: {0}", Marshal.GetLastWin32Error());
                    return;
                }

                LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::UnregisterVolume] Volume Unregistered. Device: {0} Volume: {1} Cookie: {2}", device.Uid, registeredVolume.Volume.DeviceName, cookie);

                // After RefreshRegisteredVolumes publishes this removal it resets the status to
                // VolumeUnchanged, and the entry is not published again.
                registeredVolume.Status = RegisteredDeviceVolume.VolumeStatus.VolumeRemoved;
            }
        }


        //
        // Internal APIs
        //
        internal IDeviceInternalCharacteristicsProvider CharacteristicsProvider
        {
            get
            {
                return m_deviceCharacteristicsProvider;
            }
        }

        #endregion

        #region State

        //
        // Internal classes
        //
        private class RegisteredDeviceVolume
        {
            /// <summary>
            /// VolumeAdded and VolumeRemoved mark an event still to be published; VolumeUnchanged
            /// means nothing is pending for this entry.
            /// </summary>
            public enum VolumeStatus
            {
                VolumeAdded,
                VolumeRemoved,
                VolumeUnchanged
            }

            DeviceInternal m_device;
            MassStorageVolume m_volume;
            /// <summary>
            /// Neither the constructor nor any member shown here sets or reads this field.
            /// </summary>
            IntPtr m_handleVolumeNotify;
            VolumeStatus m_status;

            public RegisteredDeviceVolume(DeviceInternal device, MassStorageVolume volume)
            {
                m_device = device;
                m_volume = volume;
                // New entries start as VolumeUnchanged; RegisterVolume then sets VolumeAdded once
                // registration succeeds.
                m_status = VolumeStatus.VolumeUnchanged;
            }

            public MassStorageVolume Volume
            {
                get
                {
                    return m_volume;
                }
            }

            public VolumeStatus Status
            {
                get
                {
                    return m_status;
                }
                set
                {
                    m_status = value;
                }
            }

            public DeviceInternal VolumeDevice
            {
                get
                {
                    return m_device;
                }
            }
        }

        private partial class WorkItem : IDisposable
        {
            /// <summary>
            /// Which event HandleWork must process; the fields filled in depend on the constructor
            /// used.
            /// </summary>
            public WorkEvent workEvent;
            /// <summary>
            /// Only set by the (WorkEvent, IntPtr) constructor.
            /// </summary>
            public IntPtr nativeHandle;
            public DeviceInternal device;

            /// <summary>
            /// Native device pointer for device and transport callbacks; the constructors shown
            /// here set it to null.
            /// </summary>
            unsafe public desktop_device_connection.IDevice* rawDevice;
            public desktop_device_connection.IDevice.device_transport transport;

            /// <summary>
            /// Each constructor shown here sets rawDevice to null, so only the constructors taking
            /// a native device give it a value.
            /// </summary>
            unsafe public WorkItem(WorkEvent workEvent, IntPtr nativeHandle)
            {
                rawDevice = null;
                this.workEvent = workEvent;
                this.nativeHandle = nativeHandle;
            }

            /// <summary>
            /// Used for events that need no extra data, such as the RescanDeviceVolumes request
            /// from the scan thread.
            /// </summary>
            unsafe public WorkItem(WorkEvent workEvent)
            {
                rawDevice = null;
                this.workEvent = workEvent;
            }

            unsafe public WorkItem(WorkEvent workEvent, DeviceInternal device)
            {
                rawDevice = null;
                this.device = device;
                this.workEvent = workEvent;
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Only explicit disposal runs the item's own Destruct; a call with false does nothing.
            /// </summary>
            protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
            {
                if (disposing == true)
                {
                    Destruct();
                }
            }
        }

        private enum State
        {
            Stopped,
            Started
        }

        /// <summary>
        /// The kinds of work HandleWork processes on the work thread, covering native device
        /// callbacks, volume rescans and media changes.
        /// </summary>
        private enum WorkEvent
        {
            DeviceAttached,
            DeviceDetached,
            DeviceTransportAdded,
            DeviceTransportRemoved,
            DeviceUnlocked,
            RescanDeviceVolumes,
            VolumeMediaArrival,
            VolumeMediaRemoved
        }

        #endregion

        #region Volume Scanning

        //
        // Handle volume scanning
        //
        class ScanRequest
        {
            // Timeout tracking
            public TimeoutKeeper timeout;
            /// <summary>
            /// Set to DateTime.Now when the request is made; the scan thread compares it with the
            /// last time install events were seen complete.
            /// </summary>
            public DateTime timeRequest;
        }

        /// <summary>
        /// Under the device lock, calls UpdateVolumes on every entry that is a DeviceInternal,
        /// skipping other IDeviceInternal types. It then publishes pending volume status changes,
        /// so the device lock is held while the volume lock is taken.
        /// </summary>
        private void RescanDeviceVolumes(UInt32 deviceFilter)
        {
            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::RescanDeviceVolumes] Rescaning device volumes.");

            DeviceInternal device = null;

            // Get our sanitized physical device
            lock (m_lockDevice)
            {
                foreach (KeyValuePair<uint, IDeviceInternal> pair in m_devices)
                {
                    device = pair.Value as DeviceInternal;

                    if (device != null)
                    {
                        device.UpdateVolumes();
                    }
                }

                // Runs after every device has updated its volumes, inside the device lock.
                RefreshRegisteredVolumes();
            }
        }

        /// <summary>
        /// Passes the same time to every known device under the device lock; with no devices it
        /// only logs.
        /// </summary>
        private void UpdateDeviceInstallEventsCompleted(DateTime timeScanStart)
        {
            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::UpdateDeviceInstallEventsCompleted] Update device install events completed.");

            lock (m_lockDevice)
            {
                foreach (KeyValuePair<uint, IDeviceInternal> pair in m_devices)
                {
                    pair.Value.InstallEventsCompleted(timeScanStart);
                }
            }
        }

        /// <summary>
        /// Refresh Volume Status
        /// </summary>
        private void RefreshRegisteredVolumes()
        {
            // Publishes one DeviceVolumeEvent for each entry marked VolumeAdded or VolumeRemoved,
            // then sets every entry to VolumeUnchanged. A status change is published once, and a
            // second refresh with no new changes publishes nothing.
            RegisteredDeviceVolume registeredVolume;

            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::RefreshRegisteredVolumes] Refreshing registered volumes");
            lock (m_lockVolume)
            {
                foreach (KeyValuePair<IntPtr, RegisteredDeviceVolume> pair in m_registeredDeviceVolumes)
                {
                    registeredVolume = pair.Value;

                    // VolumeUnchanged has no case and publishes nothing.
                    switch (registeredVolume.Status)
                    {
                        case RegisteredDeviceVolume.VolumeStatus.VolumeAdded:

                            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::RefreshRegisteredVolumes] Firing Volume Added event. Device: {0} Volume: {1}", registeredVolume.VolumeDevice.Uid, registeredVolume.Volume.DeviceName);
                            // Send the event
                            DeviceModule.EventAggregator.GetEvent<DeviceVolumeEvent>().Publish(new CalneVio.Services.Device.Events.DeviceVolumeEventData(registeredVolume.VolumeDevice, registeredVolume.Volume, DeviceVolumeEventType.VolumeAdded));

                            break;

                        case RegisteredDeviceVolume.VolumeStatus.VolumeRemoved:

                            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::RefreshRegisteredVolumes] Firing Volume Removed event. Device: {0} Volume: {1}", registeredVolume.VolumeDevice.Uid, registeredVolume.Volume.DeviceName);
                            // Send the event
                            DeviceModule.EventAggregator.GetEvent<DeviceVolumeEvent>().Publish(new CalneVio.Services.Device.Events.DeviceVolumeEventData(registeredVolume.VolumeDevice, registeredVolume.Volume, DeviceVolumeEventType.VolumeRemoved));

                            break;
                    }

                    // Runs for every entry, so each entry leaves this loop as VolumeUnchanged.
                    registeredVolume.Status = RegisteredDeviceVolume.VolumeStatus.VolumeUnchanged;
                }
            }
        }

        /// <summary>
        /// Request a volume rescan
        /// </summary>
        private void RequestVolumeRescan()
        {
            // Check state
            lock (m_queueScanRequest)
            {
                // m_state is read inside the queue lock, so a request is either refused here or
                // queued before the scan thread's own empty check.
                if (m_state == State.Stopped)
                {
                    LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::RequestVolumeRescan] DeviceMonitor Service stopped.");
                    return;
                }

                //
                // Create the work item
                //
                ScanRequest scanRequest = new ScanRequest();
                // Each request allows up to 30000 for waiting on install events before the scan
                // thread stops waiting and rescans anyway.
                scanRequest.timeout = new TimeoutKeeper(30000);

                DateTime timeRequest = DateTime.Now;
                scanRequest.timeRequest = timeRequest;

                m_queueScanRequest.Enqueue(scanRequest);

                //
                // If a scan thread does not exist, start one
                // A scan thread destroys itself when the queue is empty
                //
                if (m_queueScanRequest.Count == 1)
                {
                    // A Count of 1 means the queue was empty before this enqueue. The old thread
                    // exits only after seeing an empty queue under this same lock, so it has
                    // finished or is finishing, and Join waits for it before a new thread is
                    // started.
                    if (m_threadVolumeRescan != null)
                    {
                        m_threadVolumeRescan.Join();
                        m_threadVolumeRescan = null;
                    }

                    LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::RequestVolumeRescan] Starting new Volume Scan Thread");
                    m_threadVolumeRescan = new Thread(ThreadRequestVolumeRescan);
                    m_threadVolumeRescan.Start();
                }
            }
        }

        /// <summary>
        /// Takes the head request with Peek, handles it, and dequeues it at the top of the next
        /// pass. The queue therefore stays non-empty while work is in progress, and new requests do
        /// not start a second thread. The thread exits when the queue is empty or the service reads
        /// Stopped.
        /// </summary>
        private void ThreadRequestVolumeRescan()
        {
            // Always true; comparing Elapsed() with it is the same as testing whether the
            // request's timeout has passed.
            bool CONTINUE = true;
            ScanRequest lastRequest = null;
            // Start time of the last wait that found no pending install events; MinValue means
            // none is known, so every request goes through the wait loop.
            DateTime timerCmpDeviceInstallEventCompleted = DateTime.MinValue;
            
            //
            // Pump the queue until empty
            //
            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::ThreadRequestVolumeRescan] Volume scan thread started");
            while (true)
            {
                //
                // Thread request Queue Semaphore
                //
                lock (m_queueScanRequest)
                {
                    //
                    // Dequeue and cleanup the last request
                    //
                    if (lastRequest != null)
                    {
                        // Removes the request handled in the previous pass, which is still at the
                        // head because it was only peeked.
                        m_queueScanRequest.Dequeue();
                        lastRequest = null;
                    }

                    //
                    // If no more requests, exit the thread
                    //
                    if (m_queueScanRequest.Count == 0)
                    {
                        LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::ThreadRequestVolumeRescan] Volume Rescan thread stopped. Queue Empty");
                        break;
                    }
                    //
                    // Peek the next request
                    //
                    lastRequest = m_queueScanRequest.Peek();
                }

                // A request made before a wait that already found install events complete can skip
                // waiting. For example, if a wait that began at 10:00:05 returned 0, a request
                // stamped 10:00:03 takes this branch. This branch updates the devices but queues
                // no RescanDeviceVolumes work item.
                if (lastRequest.timeRequest < timerCmpDeviceInstallEventCompleted)
                {
                    // Reuses the stored completion time, not the current time.
                    UpdateDeviceInstallEventsCompleted(timerCmpDeviceInstallEventCompleted);
                }
                else
                {
                    //
                    // Wait for events to complete
                    //
                    while (true)
                    {
                        //
                        // Get the wait time
                        //
                        DateTime timeWaitStart = DateTime.Now;
                            
                        //
                        // Wait for the event
                        //
                        uint result = CMP_WaitNoPendingInstallEvents(2000);

                        //
                        // If device service has stopped, we need to exit the thread
                        //
                        if (m_state == State.Stopped)
                        {
                            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::ThreadRequestVolumeRescan] Volume Rescan thread stopped. Device Manager stopped");
                            // Returns from inside the wait loop, leaving the current request at
                            // the head of the queue.
                            return;
                        }

                        //
                        // Break if installation events have completed or timeout has occurred
                        //
                        if (lastRequest.timeout.Elapsed() == CONTINUE || result == 0)
                        {
                            //
                            // If dm timed out waiting for events to complete, we will reset the
                            //  install time and rescan for volumes.  Otherwise, we need to update
                            //  the install events complete.
                            //
                            if (lastRequest.timeout.Elapsed() == CONTINUE)
                            {
                                // After the request's timeout, the stored time is reset to
                                // MinValue, so no later request can skip the wait on the strength
                                // of a wait that never returned 0.
                                LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::ThreadRequestVolumeRescan] Timeout has elapsed.");

                                //
                                // Reset the install timer
                                //
                                timerCmpDeviceInstallEventCompleted = DateTime.MinValue;
                            }
                            else if (result == 0)
                            {
                                // A result of 0 is treated as no pending install events; the
                                // wait's start time is stored so earlier-stamped requests can skip
                                // waiting.
                                LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::ThreadRequestVolumeRescan] Install events complete.");

                                //
                                // Update the install time
                                //
                                timerCmpDeviceInstallEventCompleted = timeWaitStart;
                            }

                            //
                            // Update the devices with the latest install time - allowing
                            //  them to complete any outstanding scans.
                            //
                            UpdateDeviceInstallEventsCompleted(timeWaitStart);
                            
                            //
                            // Scan and allow the device monitor to execute
                            //
                            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DeviceMonitorService::ThreadRequestVolumeRescan] Queuing volume rescan.");
                            // The rescan itself runs on the work thread, not on this scan thread.
                            m_threadWork.QueueWork(new WorkItem(WorkEvent.RescanDeviceVolumes));

                            break;
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Volume notifications registered in RegisterVolume arrive here as WM_DEVICECHANGE; every
        /// other message is ignored.
        /// </summary>
        protected override void HandleWindowsMessage(ref Message m)
        {
            //
            // Ignore any messages that are not WM_DEVICECHANGE
            //
            if (m.Msg != NativeConstants.WM_DEVICECHANGE)
            {
                return;
            }

            HandleDeviceChangeMessage(ref m);
        }

        #region Native

        /// <summary>
        /// SetLastError lets RegisterVolume report the failure code through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// SetLastError is set so GetLastWin32Error reflects this call when registration returns
        /// zero.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, uint flags);

        /// <summary>
        /// Returns zero on failure, which UnregisterVolume checks before changing the volume's
        /// status.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint UnregisterDeviceNotification(IntPtr handle);

        /// <summary>
        /// The timeout is in milliseconds; the scan thread calls this with 2000 and treats a return
        /// of 0 as no pending install events.
        /// </summary>
        [DllImport("setupapi.dll")]
        private static extern uint CMP_WaitNoPendingInstallEvents(uint timeOut);

        #endregion
    }
}
