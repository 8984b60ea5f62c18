/*
 * Implements the device-facing operations for a QNX-based tablet. Samba share credentials are read
 * from an XML reply and handed out as an IP-qualified user name with a read-only SecureString. A
 * single-holder device lock is tracked by service and cookie, and UtilityDeviceLock wraps that
 * lock for scoped use. Network mass-storage volumes are mounted or unmounted, and file-system
 * access is routed through the file-system manager. Control-channel commands go through the tablet
 * web client, with ValidateAuthentication called before the wipe and dynamic-properties commands.
 * Most other service factories return null, false or nothing, so callers must check what they get
 * back.
 */
using System;
using System.Net;
using System.Xml;
using System.Threading;
using System.Security;
using System.ComponentModel;
using System.Collections.Specialized;   // for NameValueCollection
using Microsoft.Practices.Unity;
using CalneVio.Services.Common;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Device;
using CalneVio.Services.QNXDevice.HttpControlChannel;
using CalneVio.Services.QNXDevice.BackupRestore;
using CalneVio.Services.Device.DesktopChannel;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.Device.Activation;
using CalneVio.Services.Device.AppLoader;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.Configuration;
using CalneVio.Services.Device.DatabaseAPI;
using CalneVio.Services.Device.DataModem;
using CalneVio.Services.Device.FileSystem;
using CalneVio.Services.Device.Support;
using CalneVio.Services.Device.Storage;
using CalneVio.Services.Device.SoftwareLoading;
using System.Runtime.CompilerServices;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Cache;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using System.Management;
using TransportType = CalneVio.Services.Device.TransportType;

namespace CalneVio.Services.QNXDevice
{
    internal partial class QNXDeviceInternal : IDeviceInternal, IDisposable
    {
        #region Private Methods

        #region Samba
        /// <summary>
        /// Returns false until ExtractSambaCredentials has stored both a user name and a password.
        /// Otherwise it fills both ref arguments under m_lockSamba, so a caller gets a matching
        /// pair.
        /// </summary>
        internal bool GetSambaCredentials(ref string userName, ref SecureString password, bool refreshCredentials)
        {
            lock (m_lockSamba)
            {
                if ((m_sambaUsername == null) || (m_sambaPassword == null))
                {
                    LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::GetSambaCredentials|{0}]" +
                        " Samba Credentials Not found", m_uid);

                    return false;
                }

                // BitConverter uses machine byte order and IPAddress(byte[]) reads bytes in
                // network order. On a little-endian host, 0x0100A8C0 becomes bytes C0 A8 00 01,
                // which is 192.168.0.1.
                uint ipv4 = (uint)this.IPv4Address;
                IPAddress addr = new IPAddress(BitConverter.GetBytes(ipv4));

                userName = String.Format("{0}\\{1}", addr.ToString(), m_sambaUsername);
                // The caller receives the same SecureString instance held in the field, which was
                // made read-only when it was extracted.
                password = m_sambaPassword;

                return true;
            }
        }

        /// <summary>
        /// Reads the User and Pwd nodes of a control-channel reply into the samba fields. It
        /// returns false and sets errorMessage if either field is still null afterwards. A reply
        /// without Pwd leaves any earlier password in place, so only the user name is replaced.
        /// </summary>
        private bool ExtractSambaCredentials(XmlDocument xmldoc, ref string errorMessage) 
        {
            // Get the user, verify he's not null                    
            m_sambaUsername = WebResultParser.getNodeString(xmldoc, "User", ref errorMessage);

            // Get the password
            string pwd = WebResultParser.getNodeString(xmldoc, "Pwd", ref errorMessage);
            
            if (pwd != null)
            {
                // A fresh instance is needed each time because the previous one was made read-only
                // and can no longer be appended to.
                m_sambaPassword = new SecureString();

                // Copies the plain string into the SecureString one character at a time; an empty
                // Pwd yields an empty but non-null password.
                for (int n = 0; n < pwd.Length; n++)
                {
                    m_sambaPassword.AppendChar(pwd[n]);
                }

                // After MakeReadOnly, any further AppendChar throws InvalidOperationException, so
                // the stored password cannot change while it is shared.
                m_sambaPassword.MakeReadOnly();
            }
            
            if ((m_sambaUsername == null) || (m_sambaPassword == null))
            {
                LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::ExtractSambaCredentials|{0}]" +
                    " Samba credentials invalid!", m_uid);

                errorMessage = "QNXDeviceInternal::ValidateAuthentication - Samba username or password tags not available";
                
                return false;
            }

            return true;
        }
        #endregion

        #endregion

        #region Internal Methods

        /// <summary>
        /// Blocks until the caller's handle fires, the device is invalidated, or timeout
        /// milliseconds pass, with Timeout.Infinite waiting forever. If both handles are already
        /// signalled, WaitAny returns the lower index, so the caller's handle wins over
        /// invalidation.
        /// </summary>
        internal int WaitWhileValid(WaitHandle waitHandle, int timeout)
        {
            // The order matters: the return mapping below relies on the caller's handle at index 0
            // and the invalidation event at index 1.
            var handles = new WaitHandle[2];
            handles.SetValue(waitHandle, 0);
            handles.SetValue(m_eventInvalidated, 1);

            int idx = WaitHandle.WaitAny(handles, timeout);

            // WaitAny returns the index of the signalled handle, so 0 means the caller's handle
            // fired and 1 means the device was invalidated; 258 is WaitHandle.WaitTimeout. Only
            // those pass through here, so any value other than 1 or 258 is returned as it stands.
            return ((idx == 1) ? DeviceInternal.WaitDeviceDetached :
                        ((idx == 258) ? DeviceInternal.WaitTimeout : idx));
        }

        /// <summary>
        /// True while some service holds the lock taken by LockDevice; it is read under the same
        /// lock object that LockDevice and UnlockDevice use.
        /// </summary>
        internal bool Locked
        {
            get
            {
                lock (m_lockDeviceLock)
                {
                    return (m_serviceDeviceLock != null);
                }
            }
        }
        #endregion

        #region Internal Classes --------------------------------------------------------
        /// <summary>
        /// Takes the device lock in its constructor and releases it in Dispose, so a using block
        /// holds the lock for exactly its scope. If LockDevice throws, no instance exists and
        /// nothing is released. Disposing twice calls UnlockDevice with a cleared or foreign
        /// cookie, which throws DeviceServiceException.
        /// </summary>
        internal class UtilityDeviceLock : IDisposable
        {
            QNXDeviceInternal m_device;
            object m_cookie;

            public UtilityDeviceLock(QNXDeviceInternal device, object service, DeviceUpdateEventDelegate updateDeviceDelegate)
            {
                m_device = device;
                // LockDevice writes the cookie straight into the field; Dispose must hand back
                // this same object to unlock.
                m_device.LockDevice(service, updateDeviceDelegate, ref m_cookie);
            }

            /// <summary>
            /// Only the managed path unlocks. This class declares no finalizer, so an instance that
            /// is never disposed leaves the device locked.
            /// </summary>
            protected virtual void Dispose(bool managed)
            {
                if (managed)
                {
                    m_device.UnlockDevice(m_cookie);
                }
            }

            #region IDisposable Members

            public void Dispose()
            {
                Dispose(true);
                // Keeps the usual dispose pattern; a derived class with a finalizer would not run
                // it after an explicit Dispose.
                GC.SuppressFinalize(this);
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Native device interface pointer, exposed as-is through RawDevice.
        /// </summary>
        private unsafe desktop_device_connection.IDevice*                 m_device;
        private string                                                    m_uid;
        private DeviceMonitorService                                      m_monitorService;
        /// <summary>
        /// Guards m_massStorageVolumes while the MassStorageVolumes getter copies it.
        /// </summary>
        private object                                                    m_lockVolume = new object();
        private MassStorageVolumes                                        m_massStorageVolumes = new MassStorageVolumes();
        /// <summary>
        /// Signalled when the device is invalidated; WaitWhileValid waits on it alongside the
        /// caller's handle.
        /// </summary>
        private ManualResetEvent                                          m_eventInvalidated;
        private unsafe QNXDesktopDeviceConnectionProxy*                   m_QNXConnectionDesktopProxy;
        private unsafe desktop_device_connection.IDesktopChannelConnection* m_connectionDesktop;
        private WebClientTorroraTablet                                        m_dtmClient;
        /// <summary>
        /// Guards m_serviceDeviceLock and m_cookieDeviceLock so the lock holder and its cookie
        /// change together.
        /// </summary>
        private object                                                    m_lockDeviceLock = new object();
        /// <summary>
        /// Guards the reads of the samba user name and password in GetSambaCredentials.
        /// </summary>
        private object                                                    m_lockSamba = new object();
        /// <summary>
        /// The service that holds the device lock; non-null means locked.
        /// </summary>
        private object                                                    m_serviceDeviceLock = null;
        /// <summary>
        /// Token handed to the lock holder; UnlockDevice accepts only this exact object.
        /// </summary>
        private object                                                    m_cookieDeviceLock = null;
        private bool                                                      m_currentInoperativeState = false;    

        // samba credentials
        private SecureString                                              m_sambaPassword = null;
        private string                                                    m_sambaUsername = null;
        private string                                                    m_sPin = null;

        private DeviceFileSystemManager                                   m_filesystemManager;
        private HandheldAgentCache                                        m_handheldAgentCache;

        /// <summary>
        /// Builds a new capabilities object on every call; the Capabilities property does the same.
        /// </summary>
        public static IDeviceServiceCapabilities capabilities()
        {
            return new QNXDeviceServiceCapabilitiesImpl();
        }

        #region Properties -------------------------------------------------------
        public virtual string sPin { get { return m_sPin; } }

        /// <summary>
        /// Returns a new collection filled under m_lockVolume. Callers can enumerate it while the
        /// device's own list changes, but adding to it does not affect the device.
        /// </summary>
        public virtual IMassStorageVolumes MassStorageVolumes
        {
            get
            {
                IMassStorageVolume pvol = null;
                MassStorageVolumes volumes = new MassStorageVolumes();
                lock(m_lockVolume)
                {
                    foreach(IMassStorageVolume vol in m_massStorageVolumes)
                    {
                        pvol = vol;
                        volumes.Add(pvol);
                    }

                }
                return volumes;
            }
        }
        public virtual IExtendedProperties ExtendedProperties { get { return null; } }

        public virtual string Uid { get { return m_uid; } }

        /// <summary>
        /// Service wide interface to get operation context string.
        /// </summary>
        public IDeviceOperationContextStringProvider OperationContextStringProvider { get { return null; } set { } }


        public virtual WebClientTorroraTablet TorroraTabletClient { get { return m_dtmClient; } }

        private CalneVio.Services.Device.HttpControlChannel.MetadataCgiClient m_metadataClient;

        /// <summary>
        /// The media metadata channel over the control channel; a lapsed session logs in again through this device.
        /// </summary>
        public virtual CalneVio.Services.Device.HttpControlChannel.MetadataCgiClient MetadataClient
        {
            // Created on first read with the web client held at that moment; later reads return
            // the same instance. A lapsed session is handled by the reauthenticator, which wraps
            // this device.
            get { return m_metadataClient ?? (m_metadataClient = new CalneVio.Services.Device.HttpControlChannel.MetadataCgiClient(m_dtmClient, new DeviceMetaDataReauthenticator(this).ToDelegate())); }
        }

        #region Version -----------------------------------------------------------
        public virtual IDeviceServiceCapabilities Capabilities { get { return capabilities(); } }
        #endregion

        public virtual unsafe desktop_device_connection.IDevice* RawDevice { get { return m_device; } }
        #endregion

        #region DeviceInternal Members

        /// <summary> Gets the core application version </summary>
        public virtual UInt16? CoreApplicationVersion
        {
            get { return null; }
        }

        #region HandheldAgent -------------------------------------------------------
        public virtual CalneVio.Services.Device.HandheldAgent.IDeviceHardware DeviceHardware
        {
            // Reads from the shared handheld agent cache, the same cache passed to each
            // HandheldAgentService instance.
            get { return m_handheldAgentCache.DeviceHardware; }
        }

        public virtual CalneVio.Services.Device.HandheldAgent.IDeviceSoftware DeviceSoftware
        {
            get { return m_handheldAgentCache.DeviceSoftware; }
        }

        public virtual CalneVio.Services.Device.HandheldAgent.IDeviceStatus DeviceStatus
        {
            get { return m_handheldAgentCache.DeviceStatus; }
        }
        #endregion

        public virtual XmlDocument SendCommandToDevice(CommandType cmd, 
												 NameValueCollection cmdDataCollection,
												 bool auth)
        {
            // Passes the command straight to the tablet web client; auth tells that client whether
            // the command needs an authenticated session.
            return m_dtmClient.SendCommand(cmd, cmdDataCollection, auth);
        }

        /// <param name="transport">a field of TransportType enum type</param>
        /// <returns>true for supported; false for not supported</returns>
        public virtual bool TransportSupported(TransportType transport)
        {
            // Only USB and TCP are reported as supported; every other transport value falls to
            // false.
            switch (transport)
            {
                case TransportType.Usb:
                case TransportType.Tcp:
                    return (true);

                default:
                    return (false);
            }
        }

        /// <summary>
        /// Notify device internal for possible retransport state shift.
        /// </summary>
        /// <param name="isLocked">whether all services on the device are inactive</param>
        public virtual void TransportUpdate(bool isLocked)
        {
            // Raises DefaultTransport whatever isLocked is, so listeners re-read the transport
            // themselves.
            raise_PropertyChanged(this, new PropertyChangedEventArgs("DefaultTransport"));
        }

        public virtual void InstallEventsCompleted(DateTime startScanTime)
        {
        }

        /// <summary>
        /// Update volumes
        /// </summary>
        public virtual void UpdateVolumes()
        {
        }

        /// <summary>
        /// Remove all volumes from device
        /// </summary>
        public virtual void RemoveVolumes()
        {
        }

        /// <summary>
        /// Only MassStorageVolumeType.Network is accepted; any other type throws ArgumentException
        /// after logging. Each held volume is then mounted or unmounted in turn.
        /// </summary>
        public virtual void EnableUsbMassStorage(MassStorageVolumeType type, bool enable)
        {
            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::EnableUsbMassStorage|{0}]" +
                " EnableUsbMassStorage. Type: {1} Enable: {2}", m_uid, type, enable);
            if (type != MassStorageVolumeType.Network)
            {
                LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::EnableUsbMassStorage|{0}]" +
                    " Invalid volume specified. Type: {1}", m_uid, type);
                throw new ArgumentException("Invalid volume type specified");
            }
            
            FileSystemException exception = null;
            // Loop thru each volume and issue the cmd.  Not currently using the type
            // as we shouldn't have support of one type and not the other for QNX
            try
            {
                // The typed foreach casts each element, so a volume that is not a
                // NetworkMassStorageVolume would throw InvalidCastException. The first
                // FileSystemException stops the loop, so later volumes are left unchanged.
                foreach (NetworkMassStorageVolume volume in m_massStorageVolumes)
                {
                    volume.SetMountedState(enable);
                }
            }
            catch (FileSystemException e)
            {
                exception = e;
                LogService.Logger.Error(String.Format("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::EnableUsbMassStorage|{0}]" +
                        " EnableUsbMassStorage failed. Type: {1}", m_uid, type), e);
                // Ignore if the samba share is not mounted (i.e. not applicable)
                // since it's possible that the samba is down whereas the USB
                // underscan volume is up.
                if (!enable
                    || e.Error != FileSystemErrorCode.PathNotFound
                    || e.DetailedError != FileSystemDetailedErrorCode.DirectoryNotFound)
                {
                    // Rethrows for every failure except enabling a share whose directory is
                    // missing (PathNotFound with DirectoryNotFound). That single case is swallowed
                    // and the method returns normally, skipping the remaining volumes.
                    throw;
                }
            }
        }

        /// <summary>
        /// Enable/disable mass storage to a volume.
        /// </summary>
        /// <param name="volume">A connected volume to this device.  Must be of type NetworkMassStorageVolume</param>
        /// <param name="enable">true to enable to mastorage (i. the mount point is available) or false to disable it (i.e. unmonut the volume)</param>
        public virtual void EnableVolumeMassStorage(IMassStorageVolume volume, bool enable)
        {
            LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::EnableVolumeMassStorage|{0}]" +
                " InfoFormat. Type: {1} Enable: {2}", m_uid, volume, enable);

            // Only network volumes can be mounted here; any other kind, or null, throws
            // ArgumentException.
            NetworkMassStorageVolume netvol  = volume as NetworkMassStorageVolume;
            if (netvol == null)
            {
                LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::EnableVolumeMassStorage|{0}]" +
                    " Invalid volume specified. Type: {1}", m_uid, volume);
                throw new ArgumentException("Invalid volume type specified");
            }

            FileSystemException exception = null;
            try
            {
                    // The same rule as EnableUsbMassStorage applies below: only a missing
                    // directory while enabling is ignored.
                    netvol.SetMountedState(enable);
            }
            catch (FileSystemException e)
            {
                exception = e;
                LogService.Logger.Error(String.Format("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::EnableVolumeMassStorage|{0}]" +
                        " EnableVolumeMassStorage failed. Type: {1}", m_uid, volume), e);
                // Ignore if the samba share is not mounted (i.e. not applicable)
                // since it's possible that the samba is down whereas the USB
                // underscan volume is up.
                if (!enable
                    || e.Error != FileSystemErrorCode.PathNotFound
                    || e.DetailedError != FileSystemDetailedErrorCode.DirectoryNotFound)
                {
                    throw;
                }
            }
        }

        public virtual IDataModemConnection RequestDataModemConnection(IDataModemConnectionProfile profile, IDataModemConnectionEventNotify connectionEventHandler, EventHandler<ConnectionEventArgs> connectionStatusHandler)
        {
            // No data modem on this device; callers get null and must check for it.
            return (null);
        }

        public virtual bool LoadApplication(String xmlDeviceConfig, IntPtr hWnd)
        {
            // Application loading is not offered here and always reports failure.
            return (false);
        }

        public virtual ILoaderClient CreateLoaderClient(IDeviceServiceValidator validator,
                                                ILoaderClientEventHandler clientEventHandler, bool isBricked)
        {
            // Each call builds a new LoaderClient bound to this device; isBricked is passed
            // through unchanged.
            return new LoaderClient(this, validator, clientEventHandler, isBricked);
        }

        public virtual bool ValidateDeviceAccess(IDeviceServiceValidator validator, ILoaderClient loaderClient)
        {
            // Access is always granted here, whatever the validator or loader client.
            return true;
        }

        public virtual IAlxLoader CreateAlxLoader(IDeviceServiceValidator validator,
                                                IAlxLoaderEventHandler clientEventHandler)
        {
            return (null);
        }

        /// <summary>
        /// Opens the control channel with ValidateAuthentication and returns false if that fails,
        /// without sending anything. It then sends the wipe command and reads the Status node of
        /// the reply. Only the exact string "Error" is treated as failure, with the reply's error
        /// text logged; any other status returns true.
        /// </summary>
        public virtual bool SecurityWipeDevice(IDeviceServiceValidator validator)
        {
            XmlDocument xml = null;
            string errorMessage = null;
            bool ret = false;

            xml = null;
            errorMessage = null;
            ret = false;

            string msg = "";
            if (ValidateAuthentication(ref msg) == false)
            {
                LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::SecurityWipeDevice]" +
                    " Error during Wipe: Authentication Failed - impossible to open a control channel - Error: {0}", msg);

                return (ret);
            }

            // Sent with no command data and with authentication required.
            xml = TorroraTabletClient.SendCommand(CommandType.Security_Wipe_Device, null, true);

            // Despite its name, errorMessage holds the Status node's text; msg receives any parse
            // error.
            errorMessage = WebResultParser.getNodeString(xml, "Status", ref msg);

            if (errorMessage == "Error")
            {
                LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::SecurityWipeDevice]" +
                    " Error during Wipe: \n {0}", WebResultParser.extractXmlError(xml));
            }
            else
            {
                ret = true;
            }

            return (ret);
        }

        /// <summary>
        /// Uses the same authenticate, send and Status check as SecurityWipeDevice. If
        /// authentication fails, xml is left as the caller passed it. Otherwise xml is replaced by
        /// the reply even when Status is "Error", so callers must check the return value before
        /// trusting it.
        /// </summary>
        public virtual bool GetDynamicProperties(ref XmlDocument xml)
        {
            string errorMessage = null;
            bool ret = false;

            errorMessage = null;
            ret = false;

            string msg = "";
            if (ValidateAuthentication(ref msg) == false)
            {
                LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::GetDynamicProperties]" +
                " Error during getDynamicProperties: Authentication Failed - impossible to open a control channel - Error: {0}", msg);

                return (ret);
            }

            xml = TorroraTabletClient.SendCommand(CommandType.Device_Get_Dynamic_Properties, null, true);

            errorMessage = WebResultParser.getNodeString(xml, "Status", ref msg);

            if (errorMessage == "Error")
            {
                LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::GetDynamicProperties]" +
                    " Error during getDynamicProperties: \n {0}", WebResultParser.extractXmlError(xml));
            }
            else
            {
                ret = true;
            }

            return (ret);
        }

        public virtual void EnableBatchOperationMode(bool enable)
        {
            // Batch mode is not supported; the call has no effect.
            return;     // not supported
        }

        /// <summary>
        /// Grants the lock to one service at a time and hands back a new cookie for unlocking. A
        /// second request throws DeviceServiceException even if it comes from the current holder,
        /// so the lock is not re-entrant. service.ToString() runs before locking, so a null service
        /// throws NullReferenceException and nothing changes.
        /// </summary>
        public virtual void LockDevice(Object service, DeviceUpdateEventDelegate updateDeviceDelegate, ref Object cookie)
        {
            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::LockDevice|{0}]" +
                " Device Lock requested by \"{1}\".", m_uid, service.ToString());

            lock (m_lockDeviceLock)
            {
                if (m_serviceDeviceLock != null)
                {
                    LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::LockDevice|{0}]" +
                        " Unable to lock device. Currently locked by  \"{1}\".", m_uid, m_serviceDeviceLock.ToString());
                    throw new DeviceServiceException(String.Format("Device currently locked by service: {0}", m_serviceDeviceLock.ToString()));
                }
                // The monitor service is told first; if it throws, the holder and cookie fields
                // stay unset and the device remains unlocked.
                m_monitorService.LockDevice(this, updateDeviceDelegate);
                m_serviceDeviceLock = service;
                // A plain Object compares by reference, so only this exact instance can unlock.
                m_cookieDeviceLock = new Object();
                cookie = m_cookieDeviceLock;
                LogService.Logger.InfoFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::LockDevice|{0}]" +
                    " Device locked by \"{1}\". Cookie: \"{2}\".", m_uid, m_serviceDeviceLock.ToString(), cookie.ToString());
            }
        }

        /// <summary>
        /// Checks that a lock is held, then that the cookie matches, throwing
        /// DeviceServiceException otherwise. A null cookie throws NullReferenceException at the log
        /// call before any check.
        /// </summary>
        public virtual void UnlockDevice(Object cookie)
        {
            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::UnlockDevice|{0}]" +
                " Device Unlock requested. Cookie: \"{1}\".", m_uid, cookie.ToString());

            lock (m_lockDeviceLock)
            {
                if (m_cookieDeviceLock == null)
                {
                    LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::UnlockDevice|{0}]" +
                        " Unlock Device requested for unlocked device. Cookie: \"{1}\".", m_uid, cookie.ToString());
                    throw new DeviceServiceException("Device not currently locked.");
                }

                if (m_cookieDeviceLock.Equals(cookie) == false)
                {
                    LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::UnlockDevice|{0}]" +
                        " Invalid cookie for unlock Device. Cookie: \"{1}\".", m_uid, cookie.ToString());
                    throw new DeviceServiceException("Invalid cookie used to unlock device.");
                }

                // The monitor service is released before the fields are cleared, matching the
                // order used in LockDevice.
                m_monitorService.UnlockDevice(this);
                m_serviceDeviceLock = null;
                m_cookieDeviceLock = null;
                // Runs after both fields are cleared, so the inoperative state is recomputed with
                // the device already unlocked and Locked reading false.
                this.UpdateInoperativeState();
                LogService.Logger.InfoFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::UnlockDevice|{0}]" +
                    " Device unlocked. Cookie: \"{1}\".", m_uid, cookie.ToString());
            }
        }

        public virtual unsafe bool HandlePasswordRequest(string client, desktop_device_connection.ITransportInstance* transport_instance, uint attemptsRemaining, uint maxAttempts, ref SecureString password)
        {
        	LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::HandlePasswordRequest|{0}]" +
                " Device password requested by \"{1}\" channel.", m_uid, client);
            // Resolves the password provider from the Unity container on every request and lets it
            // prompt. The transport instance is wrapped in a request context, and the provider's
            // result and password are returned as-is.
            return DeviceModule.UnityContainer.Resolve<IDevicePasswordProvider>().PasswordRequired(this, new DevicePasswordRequestContext(transport_instance), attemptsRemaining, maxAttempts, ref password);
        }

        public virtual bool GetCachedPassword(string client, ref SecureString password)
        {
            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::GetCachedPassword|{0}]" +
                " Device cached password retrieved by \"{1}\" channel.", m_uid, client);
            // Also resolved per call; the provider decides whether a cached password exists.
            return DeviceModule.UnityContainer.Resolve<IDevicePasswordProvider>().GetCachedPassword(this, ref password);
        }

        public virtual void ReleaseDesktopChannelInterface(Object service)
        {
        }

        public virtual void ForceDesktopChannelInterfaceRelease(Object service)
        {
        }

        /// <summary>
        /// The desktop channel is never available here, which matches DesktopChannel throwing
        /// NotImplementedException.
        /// </summary>
        public virtual bool IsDesktopChannelAvailable()
        {
            return false;
        }

        public virtual IDeviceSupportService DeviceSupportService(IDeviceServiceValidator serviceValidator)
        {
            return (null);
        }


        public virtual IBackupRestoreDeviceService BackupRestoreService(IDeviceServiceValidator serviceValidator,
                                                                        IDeviceBackupRestoreEventHandler eventHandler)
        {
            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::BackupRestoreService:{0}]" +
                " Creating QNX BackupRestoreService.", m_uid);
            // A new backup/restore service bound to this device is created per call.
            return new QNXBackupRestoreDeviceService(serviceValidator, this, eventHandler);
        }

       
        public virtual IHandheldAgentService HandheldAgentService(IDeviceServiceValidator serviceValidator)
        {
            // Each call builds a new agent service, but all of them share m_handheldAgentCache
            // with the DeviceHardware, DeviceSoftware and DeviceStatus properties.
            return new HandheldAgentImpl(serviceValidator, new QNXHandheldAgentLoader(serviceValidator, this), m_handheldAgentCache);
        }

        public virtual IFileSystemService FileSystemService(IDeviceServiceValidator serviceValidator, HandleProgressDelegate handler)
        {
            return (null);
        }

        public virtual IDatabaseService DatabaseService(IDeviceServiceValidator serviceValidator)
        {
            return (null);
        }

        public virtual IDesktopChannel DesktopChannel(IDeviceServiceValidator serviceValidator, IDesktopChannelEventHandler handler)
        {
            throw new NotImplementedException("DesktopChannelNotSupported");
        }

        public virtual IActivationService ActivationService(IDeviceServiceValidator serviceValidator)
        {
            return (null);
        }

        public virtual IConfigurationService ConfigurationService(IDeviceServiceValidator serviceValidator)
        {
            return (null);
        }

        public virtual IDataModemConnection DataModemConnection { get { return null; } }

        /// <summary>
        /// @deprecated
        /// </summary>
        public virtual Torrora.Common.Filesystem.IFileSystem VolumeFileSystemDepreciated(IDeviceServiceValidator serviceValidator,
                                                        IMassStorageVolume volume)
        {
            // Only network volumes are accepted, and access is always requested as Mount in
            // exclusive mode.
            NetworkMassStorageVolume networkVolume = volume as NetworkMassStorageVolume;
            if (networkVolume == null)
            {
                LogService.Logger.InfoFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::VolumeFileSystemDepreciated|{0}]" +
                    " Invalid input volume for device.", m_uid);
                throw new ArgumentException("Invalid input volume for device.");
            }
            return m_filesystemManager.RequestVolumeAccess(serviceValidator, volume, MassStorageVolumeAccessMode.Mount,
                                                        InterruptibleFileSystem.Mode.Exclusive);
        }

        /// <summary>
        /// Retrieves file system for requested volume.
        /// </summary>
        /// <param name="serviceValidator">validator of calling service</param>
        /// <param name="volume">requested volume</param>
        /// <param name="mode">requested access mode</param>
        /// <returns>file system for requested volume</returns>
        public virtual Torrora.Common.Filesystem.IFileSystem VolumeFileSystem(IDeviceServiceValidator serviceValidator,
                                                        IMassStorageVolume volume,
                                                        MassStorageVolumeAccessMode mode)
        {
            NetworkMassStorageVolume networkVolume = volume as NetworkMassStorageVolume;
            if (networkVolume == null)
            {
                LogService.Logger.InfoFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::VolumeFileSystem|{0}]" +
                    " Invalid input volume for device.", m_uid);
                throw new ArgumentException("Invalid input volume for device.");
            }
            // Mount is the only access mode offered for these volumes; any other mode throws
            // ArgumentException after logging.
            if (mode != MassStorageVolumeAccessMode.Mount)
            {
                LogService.Logger.InfoFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::VolumeFileSystem|{0}]" +
                    " Volume access mode invalid for device.  Mode: {1}", m_uid, mode);
                throw new ArgumentException("Volume access mode invalid for device");
            }
            return m_filesystemManager.RequestVolumeAccess(serviceValidator, volume, mode,
                                                            InterruptibleFileSystem.Mode.Exclusive);
        }

        public virtual Torrora.Common.Filesystem.IInterruptibleFileSystem InterruptibleVolumeFileSystem(IDeviceServiceValidator serviceValidator,
                                                        IMassStorageVolume volume, MassStorageVolumeAccessMode mode)
        {
            NetworkMassStorageVolume networkVolume = volume as NetworkMassStorageVolume;
            if (networkVolume == null)
            {
                LogService.Logger.InfoFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::InterruptibleVolumeFileSystem|{0}]" +
                    " Invalid input volume for device.", m_uid);
                throw new ArgumentException("Invalid input volume for device.");
            }
            if (mode != MassStorageVolumeAccessMode.Mount)
            {
                LogService.Logger.InfoFormat("[Torrora::Desktop::Services::QNXDevice::QNXDeviceInternal::InterruptibleVolumeFileSystem|{0}]" +
                    " Volume access mode invalid for device.  Mode: {1}", m_uid, mode);
                throw new ArgumentException("Volume access mode invalid for device");
            }
            // The as-cast yields null instead of throwing if the manager's result does not
            // implement IInterruptibleFileSystem.
            return m_filesystemManager.RequestVolumeAccess(serviceValidator, volume, mode,
                                                            InterruptibleFileSystem.Mode.Interruptible) as Torrora.Common.Filesystem.IInterruptibleFileSystem;
        }

        #endregion

        public override string ToString()
        {
            // Returns the device uid, which is what the log calls above print for this device.
            return m_uid;
        }

        #region INotifyPropertyChanged Members

        public virtual event PropertyChangedEventHandler PropertyChanged;

        protected virtual void raise_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Copying to a local first means a handler removed between the null check and the call
            // cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// An explicit dispose invalidates the device through InvalidateDevice(false); the
        /// non-disposing path only calls SafeDispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                InvalidateDevice(false);
            }
            else
            {
                SafeDispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed after an explicit Dispose, so the non-disposing path does
            // not run again for this instance.
            GC.SuppressFinalize(this);
        }
        #endregion        
    }
}
