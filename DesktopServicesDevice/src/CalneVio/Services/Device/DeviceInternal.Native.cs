/*
 * Models one attached smartphone over its native device pointer. It reports identity and
 * transports, keeps the cached agent data, characteristics and mass-storage volumes, and tracks
 * whether any transport still reaches the device. It also shares the device's two native
 * connections among services. The desktop channel has one owner at a time, guarded by
 * m_lockConnectionDesktop and closed by a timer once unowned. The file-access connection is
 * counted per client under m_lockConnectionFileAccess and closed when the last client leaves. Both
 * are opened the same way: a notify proxy pointing back to this object, one password unlock and
 * retry when the device asks for it, and the proxy freed again on failure.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using desktop_device_connection;
using NativeDevice;
using CalneVio.Services.Device.DataModem;
using CalneVio.Services.Device.FileSystem;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.Device.Storage;
using Torrora.Common.Utilities;

namespace CalneVio.Services.Device
{
    /// <summary>
    /// The smartphone device object over the native device (desktop_device_connection::IDevice): its
    /// identity and transports, and the native connections (file access, desktop channel) its services
    /// share.
    /// </summary>
    internal unsafe partial class DeviceInternal : device_file_access_notify.Calls, IDesktopChannelNotify.Calls
    {
        /// <summary>
        /// Stays null until UpdateDeviceCharacteristics finds an entry for the hardware id; once
        /// set it is never looked up again.
        /// </summary>
        private IDeviceInternalCharacteristics m_characteristics;
        /// <summary>
        /// The current desktop-channel owner's handler; native notifications are forwarded to it
        /// and dropped while it is null.
        /// </summary>
        private IDesktopChannelNotify.Calls m_desktopChannelHandler;

        internal DeviceInternal(DeviceMonitorService monitorService, desktop_device_connection.IDevice* device)
        {
            m_device = device;
            m_monitorService = monitorService;
            // The identifier is the PIN as eight uppercase hex digits, so a PIN of 0x2A gives
            // "0000002A".
            m_sPin = device->GetPin().ToString("X8");
            m_uid = m_sPin;

            m_lockConnectionFileAccess = new object();
            m_listFileAccessServiceClient = new List<object>();
            m_lockConnectionDesktop = new object();
            m_stopwatchDesktopServiceRelease = new TickCountStopWatch();
            // The release timer starts disabled, with both due time and period infinite; it fires
            // only after something calls Change on it.
            m_timerDesktopChannel = new Timer(DesktopChannelReleaseTimer, null, Timeout.Infinite, Timeout.Infinite);
            m_desktopChannelConnectionTimeout = 3000;

            m_lockVolume = new object();
            m_lockDeviceLock = new object();
            m_massStorageVolumes = new MassStorageVolumes();
            m_filesystemManager = new DeviceFileSystemManager(this);
            m_modemController = new DeviceModemController(this, OnModemConnectionChanged);
            m_handheldAgentCache = new HandheldAgentCache();

            m_eventUsbTransportAvailable = new ManualResetEvent(false);
            m_eventBluetoothTransportAvailable = new ManualResetEvent(false);
            m_eventInvalidated = new ManualResetEvent(false);
            m_eventInstallEventsCompleted = new ManualResetEvent(false);
            m_timeAttached = DateTime.Now;

            // Hardware id and variant are read once here and cached, and the characteristics
            // lookup uses these cached values.
            m_nHardwareId = device->GetHardwareId();
            m_nHardwareVariant = device->GetHardwareVariant();
            // The device starts out inoperative, so the first UpdateInoperativeState that finds a
            // transport records the change and announces it.
            m_currentInoperativeState = true;
        }

        #region Identity

        public virtual DeviceClassType DeviceClass { get { return DeviceClassType.GallaViaSmartphone; } }

        public virtual uint Pin { get { return m_device->GetPin(); } }

        public virtual bool Inoperative { get { return m_currentInoperativeState; } }

        public virtual string Guid { get { return m_device->GetGuid(); } }

        public virtual uint? VendorId { get { return m_device->GetVendorId(); } }

        public virtual uint? HardwareId { get { return m_nHardwareId; } }

        public virtual uint? HardwareVariant { get { return m_nHardwareVariant; } }

        public virtual RadioType Radio
        {
            get
            {
                RadioType radio;
                // The native radio name is parsed case-insensitively. A name that matches no
                // RadioType value yields Unknown, while a numeric string parses to that number's
                // value.
                return Enum.TryParse(m_device->GetRadio(), true, out radio) ? radio : RadioType.Unknown;
            }
        }

        public virtual TransportType DefaultTransport
        {
            get
            {
                // USB wins when both transports are available.
                if (TransportSupported(TransportType.USB))
                {
                    return TransportType.USB;
                }
                if (TransportSupported(TransportType.Bluetooth))
                {
                    return TransportType.Bluetooth;
                }
                return TransportType.Unknown;
            }
        }

        public virtual bool Attached { get { return !DeviceInvalidated; } }

        public virtual ushort? CoreApplicationVersion { get { return m_device->GetCoreApplicationVersion(); } }

        /// <summary>USB mass storage while a volume is presented as a drive, the file-transfer channel otherwise.</summary>
        public virtual MassStorageModeType MassStorageMode
        {
            get
            {
                // Without USB there is no mass storage mode at all. With USB, any mass-storage
                // entry means USB mass storage, and none means MediaTransferProtocol.
                if (!TransportSupported(TransportType.USB))
                {
                    return MassStorageModeType.None;
                }
                return m_device->GetMassStorageCount() > 0 ? MassStorageModeType.UsbMassStorage : MassStorageModeType.MediaTransferProtocol;
            }
        }

        public virtual bool TransportSupported(TransportType transport)
        {
            // An invalidated device reports no transports without touching the native device.
            if (DeviceInvalidated)
            {
                return false;
            }

            switch (transport)
            {
                case TransportType.USB:
                    return m_device->IsTransportAvailable(desktop_device_connection.IDevice.device_transport.USB);
                case TransportType.Bluetooth:
                    return m_device->IsTransportAvailable(desktop_device_connection.IDevice.device_transport.BLUETOOTH);
                case TransportType.Any:
                    // Any is true when either USB or Bluetooth is available.
                    return TransportSupported(TransportType.USB) || TransportSupported(TransportType.Bluetooth);
            }
            return false;
        }

        #endregion

        #region Handheld agent

        public virtual void RefreshHandheldAgentProperties(IDeviceServiceValidator serviceValidator, bool forceUpdate)
        {
            // Cached data is kept unless a refresh is forced; only DeviceHardware is checked to
            // decide whether a cache exists.
            if (!forceUpdate && m_handheldAgentCache.DeviceHardware != null)
            {
                return;
            }

            // Hardware, software and status are all reloaded together, but a single
            // PropertyChanged for DeviceSoftware is raised afterwards.
            HandheldAgentLoader loader = new HandheldAgentLoader(serviceValidator, this);
            m_handheldAgentCache.DeviceHardware = loader.LoadDeviceHardware();
            m_handheldAgentCache.DeviceSoftware = loader.LoadDeviceSoftware();
            m_handheldAgentCache.DeviceStatus = loader.LoadDeviceStatus();

            RaisePropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DeviceSoftware"));
        }

        #endregion

        #region Characteristics, volumes and state

        /// <summary>
        /// Looks the device up in the characteristics (by hardware id) and creates its volumes: the
        /// internal store, and the media card when the device has a second volume. True when volumes
        /// were added.
        /// </summary>
        internal bool UpdateDeviceCharacteristics()
        {
            IDeviceInternalCharacteristicsProvider provider = m_monitorService.CharacteristicsProvider;

            // The lookup runs only once: it is skipped after characteristics have been found, and
            // also while there is no provider or no hardware id. A failed lookup leaves
            // m_characteristics null, so a later call tries again.
            if (m_characteristics != null || provider == null || m_nHardwareId == null)
            {
                return false;
            }

            m_characteristics = provider.FindByHardwareId(m_nHardwareId.Value, m_nHardwareVariant);
            if (m_characteristics == null)
            {
                LogService.Logger.ErrorFormat("[{0}::UpdateDeviceCharacteristics|{1}] No characteristics for hardware id {2:X8}.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, m_nHardwareId);
                return false;
            }

            lock (m_lockVolume)
            {
                // A volume count of 1 creates only the internal store and a count of 2 adds the
                // external store. HasVolume keeps a volume type from being added twice.
                if (m_characteristics.MassStorageVolumeCount > 0 && !m_massStorageVolumes.HasVolume(MassStorageVolumeType.InternalStore))
                {
                    m_massStorageVolumes.Add(new MassStorageVolume(this, MassStorageVolumeType.InternalStore));
                }
                if (m_characteristics.MassStorageVolumeCount > 1 && !m_massStorageVolumes.HasVolume(MassStorageVolumeType.ExternalStore))
                {
                    m_massStorageVolumes.Add(new MassStorageVolume(this, MassStorageVolumeType.ExternalStore));
                }
            }

            // The result is true whenever any volume exists, including ones added on earlier
            // calls.
            return m_massStorageVolumes.Count > 0;
        }

        /// <summary>
        /// Binds the volumes the device presents as USB mass storage to this device's volumes, and
        /// unbinds the ones it no longer presents.
        /// </summary>
        public virtual void UpdateVolumes()
        {
            lock (m_lockVolume)
            {
                List<string> present = new List<string>();

                for (int i = 0; i < m_device->GetMassStorageCount(); i++)
                {
                    _tag_gallavia_mass_storage_information* info = m_device->GetMassStorage(i);
                    // The volume's device name is read as a wide string from inside the native
                    // record, at a fixed byte offset from its start.
                    string name = new string((char*)Module1.GetStringBuffer((std.StdWString*)((byte*)info + 32)));
                    present.Add(name);

                    // Only names not yet bound are associated, so calling this again leaves
                    // existing bindings alone.
                    if (!HasVolume(name))
                    {
                        AssociateVolume(info);
                    }
                }

                // The loop runs over a copy because RemoveVolume changes the list being walked.
                // Volumes with no device name yet are kept, since they are not bound to any
                // presented drive.
                foreach (MassStorageVolume volume in new List<IMassStorageVolume>(m_massStorageVolumes))
                {
                    if (!string.IsNullOrEmpty(volume.DeviceName) && !present.Contains(volume.DeviceName))
                    {
                        RemoveVolume(volume);
                    }
                }
            }
        }

        /// <summary>The device is inoperative while no transport reaches it; a change is announced.</summary>
        internal void UpdateInoperativeState()
        {
            // The device counts as inoperative when neither USB nor Bluetooth is available, which
            // is also the case once it is invalidated.
            bool inoperative = !TransportSupported(TransportType.Any);

            // The event is raised only when the state actually changes, so repeated calls with the
            // same result stay silent.
            if (inoperative != m_currentInoperativeState)
            {
                m_currentInoperativeState = inoperative;
                RaisePropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Inoperative"));
            }
        }

        /// <summary>Runs the application loader for the device; true when the loader could update it.</summary>
        public virtual bool LoadApplication(string xmlDeviceConfig, IntPtr hWnd)
        {
            LoaderConnectOptions options = new LoaderConnectOptions();
            options.pin = Pin;

            LoaderClientModel* model = LoaderClientModel.Create(m_device);
            try
            {
                // The update runs only when the connect succeeds.
                return model->Connect(&options) && model->Update();
            }
            finally
            {
                // The loader model is released even when Connect or Update throws.
                LoaderClientModel.Release(model);
            }
        }

        private void ReleaseUnmanagedResources()
        {
            // Each connection is released under its own lock, the same lock its request and
            // release paths take, so a release cannot overlap a concurrent open.
            lock (m_lockConnectionDesktop)
            {
                ReleaseDesktopConnection();
            }

            lock (m_lockConnectionFileAccess)
            {
                ReleaseFileAccessConnection();
            }
        }

        #endregion

        #region Desktop channel

        /// <summary>
        /// Hands the desktop channel to one service at a time; the native connection is opened on
        /// first use and kept open for the next owner until the release timer closes it.
        /// </summary>
        internal desktop_device_connection.IDesktopChannelConnection* RequestDesktopChannelInterface(object service, IDesktopChannelNotify.Calls handler)
        {
            lock (m_lockConnectionDesktop)
            {
                // The same service may request again, judged by Equals, and gets the same
                // connection; any other service is refused while one holds the channel.
                if (m_connectionDesktopService != null && !m_connectionDesktopService.Equals(service))
                {
                    throw new DeviceConnectionException(String.Format("Device in use by service: {0}", m_connectionDesktopService), DeviceConnectionErrorCode.DeviceConnectionErrorCode_DeviceConnectionLost);
                }

                // Stopping the release timer first keeps a pending release from closing a
                // connection that is about to be handed out again.
                m_timerDesktopChannel.Change(Timeout.Infinite, Timeout.Infinite);

                if (m_desktopConnection == null)
                {
                    m_connectionDesktopProxy = NativeProxy.Create<DesktopDeviceConnectionProxy>(this);
                    desktop_device_connection.IDesktopChannelConnection* connection = null;
                    desktop_device_connection.IDevice.dcerror result = m_device->OpenDesktopChannel((IDesktopChannelNotify*)m_connectionDesktopProxy, &connection);
                    // When the device asks for a password it is unlocked once and the open is
                    // retried once; UnlockWithPassword throws if it cannot unlock.
                    if (result == desktop_device_connection.IDevice.dcerror.DC_RESULT_NEED_PASSWORD)
                    {
                        UnlockWithPassword("DesktopChannel");
                        result = m_device->OpenDesktopChannel((IDesktopChannelNotify*)m_connectionDesktopProxy, &connection);
                    }

                    if (result != desktop_device_connection.IDevice.dcerror.DC_RESULT_OK)
                    {
                        // On failure the proxy made for this attempt is freed, so the next request
                        // starts over with a fresh one.
                        NativeProxy.Release(m_connectionDesktopProxy);
                        m_connectionDesktopProxy = null;
                        throw new DeviceConnectionException(String.Format("Desktop channel connection failed: {0}", result), DeviceConnectionErrorCode.DeviceConnectionErrorCode_DeviceConnectionLost);
                    }

                    m_desktopConnection = connection;
                }

                // An existing connection is reused, and the owner and handler are replaced even
                // when only the same service is re-requesting.
                m_connectionDesktopService = service;
                m_desktopChannelHandler = handler;

                return m_desktopConnection;
            }
        }

        public virtual void ForceDesktopChannelInterfaceRelease(object service)
        {
            lock (m_lockConnectionDesktop)
            {
                LogService.Logger.DebugFormat("[{0}::ForceDesktopChannelInterfaceRelease|{1}] Desktop connection release forced by \"{2}\".", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, service);

                // The owner is cleared whoever it was, and the connection is closed at once
                // instead of waiting for the timer.
                m_timerDesktopChannel.Change(Timeout.Infinite, Timeout.Infinite);
                m_connectionDesktopService = null;
                ReleaseDesktopConnection();
            }
        }

        public virtual bool IsDesktopChannelAvailable()
        {
            lock (m_lockConnectionDesktop)
            {
                // Free means no service holds the channel and some transport is present; an open
                // but unowned connection still counts as available.
                return m_connectionDesktopService == null && TransportSupported(TransportType.Any);
            }
        }

        private void DesktopChannelReleaseTimer(object state)
        {
            // The timer callback runs on a pool thread and closes the connection only if no
            // service has taken the channel since the timer was armed.
            lock (m_lockConnectionDesktop)
            {
                if (m_connectionDesktopService == null)
                {
                    ReleaseDesktopConnection();
                }
            }
        }

        private void ReleaseDesktopConnection()
        {
            if (m_desktopConnection != null)
            {
                // The connection is released before its notify proxy, and the handler is then
                // cleared so late notifications go nowhere.
                desktop_device_connection.IDesktopChannelConnection.Release(m_desktopConnection);
                m_desktopConnection = null;
            }

            if (m_connectionDesktopProxy != null)
            {
                NativeProxy.Release(m_connectionDesktopProxy);
                m_connectionDesktopProxy = null;
            }

            m_desktopChannelHandler = null;
        }

        void IDesktopChannelNotify.Calls.HandleDeviceData()
        {
            // The handler is copied to a local because these calls do not take the desktop lock,
            // and a release may null the field at any moment.
            IDesktopChannelNotify.Calls handler = m_desktopChannelHandler;
            if (handler != null)
            {
                handler.HandleDeviceData();
            }
        }

        void IDesktopChannelNotify.Calls.HandleDeviceDisconnected()
        {
            IDesktopChannelNotify.Calls handler = m_desktopChannelHandler;
            if (handler != null)
            {
                handler.HandleDeviceDisconnected();
            }
        }

        #endregion

        #region Device password

        /// <summary>
        /// Unlocks a password-protected device before a channel opens: the cached password is tried
        /// first, then the password provider is asked with the attempts the device has left until
        /// the device accepts one. A refused prompt or no attempts left fail the connection.
        /// </summary>
        internal void UnlockWithPassword(string client)
        {
            System.Security.SecureString password = null;

            // The cached password is tried first, and a successful unlock returns without
            // prompting.
            if (GetCachedPassword(client, ref password) && password != null && m_device->Unlock(ToPlainText(password)))
            {
                return;
            }

            // When the device turns out not to be locked, the method returns without prompting.
            // Each pass re-reads the lock state, so the result of Unlock is judged by IsLocked on
            // the next pass.
            while (m_device->IsLocked())
            {
                uint remaining = m_device->GetPasswordAttemptsRemaining();
                // With no attempts left the method throws instead of prompting. For example, with
                // 3 of 10 attempts left the provider is asked with 3 and 10.
                if (remaining == 0)
                {
                    throw new DeviceConnectionException("No device password attempts left", DeviceConnectionErrorCode.UnlockOnDevice);
                }

                desktop_device_connection.ITransportInstance* transport = m_device->GetTransportInstance();
                try
                {
                    password = null;
                    if (!HandlePasswordRequest(client, transport, remaining, m_device->GetPasswordMaxAttempts(), ref password) || password == null)
                    {
                        throw new DeviceConnectionException("Device password prompt cancelled", DeviceConnectionErrorCode.PasswordPromptCancelled);
                    }
                }
                finally
                {
                    // The transport instance is released whether the prompt succeeds, is refused
                    // or throws.
                    Native.Release(transport);
                }

                m_device->Unlock(ToPlainText(password));
            }
        }

        private static string ToPlainText(System.Security.SecureString password)
        {
            // NetworkCredential turns the SecureString into an ordinary string for the native
            // unlock call.
            return new System.Net.NetworkCredential(string.Empty, password).Password;
        }

        #endregion

        #region File access

        /// <summary>
        /// The file-transfer connection is shared by every file system of the device; it is opened
        /// for the first client and closed when the last one releases it.
        /// </summary>
        internal global::device_file_access* RequestFileAccessChannelConnection(object client)
        {
            lock (m_lockConnectionFileAccess)
            {
                // Only the first client opens the connection, with the same unlock-and-retry and
                // proxy cleanup as the desktop channel; later clients share it.
                if (m_connectionFileAccess == null)
                {
                    m_connectionFileAccessProxy = NativeProxy.Create<FileAccessDeviceConnectionProxy>(this);
                    global::device_file_access* access = null;
                    desktop_device_connection.IDevice.dcerror result = m_device->OpenFileAccess((device_file_access_notify*)m_connectionFileAccessProxy, &access);
                    if (result == desktop_device_connection.IDevice.dcerror.DC_RESULT_NEED_PASSWORD)
                    {
                        UnlockWithPassword("FileAccess");
                        result = m_device->OpenFileAccess((device_file_access_notify*)m_connectionFileAccessProxy, &access);
                    }

                    if (result != desktop_device_connection.IDevice.dcerror.DC_RESULT_OK)
                    {
                        NativeProxy.Release(m_connectionFileAccessProxy);
                        m_connectionFileAccessProxy = null;
                        throw new DeviceConnectionException(String.Format("File access connection failed: {0}", result), DeviceConnectionErrorCode.DeviceConnectionErrorCode_DeviceConnectionLost);
                    }

                    m_connectionFileAccess = access;
                }

                // Each request adds an entry, so one client requesting twice must release twice.
                m_listFileAccessServiceClient.Add(client);
                return m_connectionFileAccess;
            }
        }

        internal void ReleaseFileAccessChannelConnection(object client)
        {
            lock (m_lockConnectionFileAccess)
            {
                // Remove drops a single entry for the client. The connection closes when the list
                // becomes empty.
                m_listFileAccessServiceClient.Remove(client);

                if (m_listFileAccessServiceClient.Count == 0)
                {
                    ReleaseFileAccessConnection();
                }
            }
        }

        private void ReleaseFileAccessConnection()
        {
            if (m_connectionFileAccess != null)
            {
                global::device_file_access.Release(m_connectionFileAccess);
                m_connectionFileAccess = null;
            }

            if (m_connectionFileAccessProxy != null)
            {
                NativeProxy.Release(m_connectionFileAccessProxy);
                m_connectionFileAccessProxy = null;
            }
        }

        void device_file_access_notify.Calls.HandleDeviceDisconnected()
        {
            // A lost file-access connection is only logged; clients keep their entries and the
            // connection stays recorded until they release.
            LogService.Logger.InfoFormat("[{0}::HandleDeviceDisconnected|{1}] File access connection lost.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);
        }

        #endregion
    }
}

namespace CalneVio.Services.Device
{
    internal partial class DeviceInternal
    {
        /// <summary>Whether a file system or service holds the file-transfer connection.</summary>
        internal bool FileAccessInUse
        {
            get
            {
                // The count is read under the same lock that requests and releases change it
                // under.
                lock (m_lockConnectionFileAccess)
                {
                    return m_listFileAccessServiceClient.Count > 0;
                }
            }
        }
    }
}
