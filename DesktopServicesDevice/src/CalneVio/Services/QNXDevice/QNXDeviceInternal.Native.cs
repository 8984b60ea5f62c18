/*
 * Represents a tablet. The native device supplies the identity values and a network address, and
 * an HTTP client built on that address carries every exchange with the tablet.
 * InitializeDeviceConnection works in a fixed order: it optionally clears the share credentials,
 * authenticates, fills the handheld-agent cache, adds the single network volume and updates the
 * inoperative state. Share credentials are read and written under m_lockSamba, and authentication
 * is skipped once both are set. Attached follows a manual-reset event that InvalidateDevice sets,
 * and NetworkMassStorageVolume needs the device's share credentials before it counts as mounted.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using System.Security;
using System.Threading;
using System.Xml;
using CalneVio.Services.Device;
using CalneVio.Services.Device.FileSystem;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.Device.Storage;
using CalneVio.Services.QNXDevice.HttpControlChannel;
using TransportType = CalneVio.Services.Device.TransportType;
using QNXDeviceInternal = CalneVio.Services.QNXDevice.QNXDeviceInternal;

namespace CalneVio.Services.QNXDevice
{
    /// <summary>
    /// The tablet device object: the native device gives its identity and network address, and the
    /// tablet itself is reached over HTTP (WebClientTorroraTablet) at that address.
    /// </summary>
    internal unsafe partial class QNXDeviceInternal
    {
        internal QNXDeviceInternal(DeviceMonitorService monitorService, desktop_device_connection.IDevice* device)
        {
            m_device = device;
            m_monitorService = monitorService;
            // The PIN becomes eight upper-case hex digits and also serves as the uid. For example,
            // a PIN of 0x2A1B3C gives "002A1B3C".
            m_sPin = device->GetPin().ToString("X8");
            m_uid = m_sPin;
            // The event starts unset, so the device counts as attached until InvalidateDevice sets
            // it.
            m_eventInvalidated = new ManualResetEvent(false);
            m_filesystemManager = new DeviceFileSystemManager(this);
            m_handheldAgentCache = new HandheldAgentCache();
            // The HTTP client is bound to the address the native device reports at construction.
            m_dtmClient = new WebClientTorroraTablet(device->GetNetworkAddress());
        }

        public virtual DeviceClassType DeviceClass { get { return DeviceClassType.PlaybookTablet; } }
        public virtual uint Pin { get { return m_device->GetPin(); } }
        public virtual bool Inoperative { get { return m_currentInoperativeState; } }
        public virtual string Guid { get { return m_device->GetGuid(); } }
        public virtual uint? VendorId { get { return m_device->GetVendorId(); } }
        public virtual uint? HardwareId { get { return m_device->GetHardwareId(); } }
        public virtual uint? HardwareVariant { get { return m_device->GetHardwareVariant(); } }
        /// <summary>
        /// WaitOne(0) tests the event without blocking.
        /// </summary>
        public virtual bool Attached { get { return !m_eventInvalidated.WaitOne(0); } }
        public virtual bool DeviceSupported { get { return true; } }
        public virtual bool DeviceSetupRequired { get { return false; } }
        public virtual MassStorageModeType MassStorageMode { get { return MassStorageModeType.None; } }

        /// <summary>The USB networking address, with its first octet in the low byte.</summary>
        public virtual uint? IPv4Address
        {
            get
            {
                IPAddress address;
                // The host may carry a port after a colon, so only the part before the first colon
                // is parsed. Anything that is not an IP address gives null.
                string host = m_dtmClient.Host.Split(':')[0];
                if (!IPAddress.TryParse(host, out address))
                {
                    return null;
                }
                // GetAddressBytes returns the octets in network order, and BitConverter reads them
                // in machine order. On a little-endian machine the first octet therefore lands in
                // the low byte. Only the first four bytes are read.
                return BitConverter.ToUInt32(address.GetAddressBytes(), 0);
            }
        }

        public virtual RadioType Radio
        {
            get
            {
                RadioType radio;
                // The native radio string is matched against the RadioType names without regard to
                // case. A string that does not parse falls back to WiFi.
                return Enum.TryParse(m_device->GetRadio(), true, out radio) ? radio : RadioType.WiFi;
            }
        }

        public virtual TransportType DefaultTransport { get { return Attached ? TransportType.USB : TransportType.Unknown; } }

        public virtual void InitializeDevice(bool reinitialize)
        {
            InitializeDeviceConnection(reinitialize);
        }

        public virtual void InvalidateDevice(bool isShutdown)
        {
            // Setting the event changes Attached at once, and DefaultTransport with it.
            m_eventInvalidated.Set();
        }

        public virtual void RefreshHandheldAgentProperties(IDeviceServiceValidator serviceValidator, bool forceUpdate)
        {
            // The cached hardware record stands for the whole refresh: when it is present and no
            // update is forced, software and status are not reloaded either.
            if (!forceUpdate && m_handheldAgentCache.DeviceHardware != null)
            {
                return;
            }

            QNXHandheldAgentLoader loader = new QNXHandheldAgentLoader(serviceValidator, this);
            // Hardware, software and status are loaded in that order by a new loader on each
            // refresh. An exception from one of them leaves the later ones unloaded.
            m_handheldAgentCache.DeviceHardware = loader.LoadDeviceHardware();
            m_handheldAgentCache.DeviceSoftware = loader.LoadDeviceSoftware();
            m_handheldAgentCache.DeviceStatus = loader.LoadDeviceStatus();
            // A single change notification named DeviceSoftware follows the refresh, whichever
            // records actually changed.
            raise_PropertyChanged(this, new PropertyChangedEventArgs("DeviceSoftware"));
        }

        private void UpdateInoperativeState()
        {
            bool inoperative = !Attached;
            // The event is raised only when the state actually flips, so repeated calls with the
            // same state stay silent.
            if (inoperative != m_currentInoperativeState)
            {
                m_currentInoperativeState = inoperative;
                raise_PropertyChanged(this, new PropertyChangedEventArgs("Inoperative"));
            }
        }

        /// <summary>Authenticates the control channel and reads the device's properties and share.</summary>
        internal void InitializeDeviceConnection(bool reinitialize)
        {
            string error = null;

            // Clearing both credentials makes ValidateAuthentication log in again instead of
            // returning early.
            if (reinitialize)
            {
                lock (m_lockSamba)
                {
                    m_sambaUsername = null;
                    m_sambaPassword = null;
                }
            }

            // An authentication failure is reported as a lost connection, carrying the error text
            // gathered along the way.
            if (!ValidateAuthentication(ref error))
            {
                throw new DeviceConnectionException(string.Format("Tablet authentication failed: {0}", error), DeviceConnectionErrorCode.DeviceConnectionErrorCode_DeviceConnectionLost);
            }

            // Reinitializing forces the agent properties to reload. A first connection loads them
            // only if the hardware record is not already cached.
            RefreshHandheldAgentProperties(new ImplicitDeviceServiceValidator(), reinitialize);
            MountMassStorage();
            UpdateInoperativeState();
        }

        /// <summary>
        /// The control channel is authenticated once: the tablet either answers with the share
        /// credentials at once, or sends a challenge that the device password answers.
        /// </summary>
        internal bool ValidateAuthentication(ref string errorMessage)
        {
            lock (m_lockSamba)
            {
                // Both values must be present; with only one of them, a new login still happens.
                if (m_sambaUsername != null && m_sambaPassword != null)
                {
                    return true;
                }
            }

            XmlDocument xml = null;
            // The HTTP exchange runs outside the lock, so the lock is held only while the
            // credentials are read or written.
            if (!Authenticate(m_dtmClient, out xml, ref errorMessage))
            {
                return false;
            }

            lock (m_lockSamba)
            {
                // Success now depends on ExtractSambaCredentials finding the credentials in the
                // final answer.
                return ExtractSambaCredentials(xml, ref errorMessage);
            }
        }

        private bool Authenticate(WebClientTorroraTablet channel, out XmlDocument xml, ref string errorMessage)
        {
            // The GetAuthentication answer decides the path. Without a Challenge node, the tablet
            // has already logged in the client and this answer is returned as it is.
            xml = channel.SendCommand(CommandType.GetAuthentication, null, true);
            if (xml == null)
            {
                errorMessage = "QNXDeviceInternal::ValidateAuthentication - no answer from the tablet";
                return false;
            }

            string ignored = null;
            // A missing Challenge node is the normal case with no password, so its error text goes
            // to a throwaway variable instead of errorMessage.
            string challenge = WebResultParser.getNodeString(xml, "Challenge", ref ignored);
            if (challenge == null)
            {
                return true;
            }

            SecureString password = null;
            // A cached password is tried first. The user is asked only when none is cached, and a
            // refusal ends the login.
            if (!GetCachedPassword("ControlChannel", ref password) && !HandlePasswordRequest("ControlChannel", null, 1, 1, ref password))
            {
                errorMessage = "QNXDeviceInternal::ValidateAuthentication - password required";
                return false;
            }

            // Salt, algorithm and iteration count share errorMessage, so any missing node adds its
            // error text there.
            string salt = WebResultParser.getNodeString(xml, "Salt", ref errorMessage);
            string algorithm = WebResultParser.getNodeString(xml, "Algorithm", ref errorMessage);
            string count = WebResultParser.getNodeString(xml, "ICount", ref errorMessage);
            // A missing algorithm defaults to 3 and a missing count to 1. NetworkCredential turns
            // the SecureString into a plain string for the response computation.
            string response = PasswordUtilities.GetChallengeResponseData(int.Parse(algorithm ?? "3"), uint.Parse(count ?? "1"), salt,
                new NetworkCredential(string.Empty, password).Password, challenge, ref errorMessage);
            // The response helper sets errorMessage itself when it returns null.
            if (response == null)
            {
                return false;
            }

            NameValueCollection data = new NameValueCollection();
            data.Add("challenge_data", response);
            // The xml out value is replaced by the answer to the challenge, so callers read
            // credentials and session ids from this second answer.
            xml = channel.SendCommand(CommandType.SendChallengeData, data, true);
            if (xml == null)
            {
                errorMessage = "QNXDeviceInternal::ValidateAuthentication - challenge not answered";
                return false;
            }
            // Any non-null answer counts as success here; judging its content is left to the
            // caller.
            return true;
        }

        /// <summary>The tablet's media share becomes the device's one network volume.</summary>
        internal void MountMassStorage()
        {
            lock (m_lockVolume)
            {
                // Only the first call adds a volume, so repeated connections keep a single volume.
                if (m_massStorageVolumes.Count == 0)
                {
                    // The share path has the form \\host\media, with the host taken without its
                    // port.
                    m_massStorageVolumes.Add(new NetworkMassStorageVolume(this, string.Format("\\\\{0}\\media", m_dtmClient.Host.Split(':')[0])));
                }
            }
        }
    }
}

/// <summary>The tablet's media share (Samba), reached by its UNC path.</summary>
internal unsafe partial class NetworkMassStorageVolume
{
    /// <summary>
    /// Records only the last successful SetMountedState call; no file system call is made.
    /// </summary>
    private bool m_mounted;

    internal NetworkMassStorageVolume(QNXDeviceInternal device, string networkPath)
    {
        m_device = device;
        // The UNC path is the identifier and, through the properties below, both the local and the
        // network path.
        m_identifier = networkPath;
        m_mountErrorCode = FileSystemDetailedErrorCode.None;
    }

    private void DisposeUnmanagedResources()
    {
        m_volume = null;
    }

    /// <summary>Mounting needs the share's credentials from the authenticated control channel.</summary>
    internal void SetMountedState(bool mount)
    {
        string userName = null;
        SecureString password = null;

        // Credentials are needed only for mounting, so unmounting never fails here.
        if (mount && !m_device.GetSambaCredentials(ref userName, ref password, false))
        {
            // The error code is recorded before the throw, so EnableErrorCode reports the failure
            // afterwards.
            m_mountErrorCode = FileSystemDetailedErrorCode.VolumeErrorAuthenticationFailed;
            throw new FileSystemException("Share credentials not available", FileSystemErrorCode.EnableUsbMassStorageFailed, m_mountErrorCode);
        }

        m_mounted = mount;
        // A successful mount or unmount clears any earlier error code.
        m_mountErrorCode = FileSystemDetailedErrorCode.None;
    }

    public virtual string LocalPath { get { return m_identifier; } }
    public virtual string NetworkPath { get { return m_identifier; } }
    public virtual MassStorageVolumeType Type { get { return MassStorageVolumeType.Network; } }
    public virtual MassStorageVolumeContentType ContentType { get { return MassStorageVolumeContentType.Media; } }
    public virtual MassStorageVolumeTransportType TransportType { get { return MassStorageVolumeTransportType.NetworkRndis; } }
    public virtual bool IsMounted { get { return m_mounted; } }
    public virtual bool IsEnabled { get { return true; } }
    public virtual DisableAgentType DisableAgent { get { return DisableAgentType.None; } }
    /// <summary>
    /// Status depends on the mounted flag alone.
    /// </summary>
    public virtual MassStorageVolumeStatus Status { get { return m_mounted ? MassStorageVolumeStatus.Present : MassStorageVolumeStatus.NotPresent; } }
    public virtual FileSystemDetailedErrorCode EnableErrorCode { get { return m_mountErrorCode; } }
}
