/*
 * Stands in for a device that is known only from cached data and is not attached. The cached
 * software and hardware descriptions are wrapped in one cached handheld agent. That agent backs
 * the DeviceHardware, DeviceSoftware and DeviceStatus getters and is the only service handed out.
 * Identity and settings are plain auto-properties that an owner fills after construction.
 * Operations that would reach the device throw DeviceConnectionException with DeviceNotConnected,
 * while a few probes answer without throwing so callers can query state first. Capabilities asks
 * the application-wide device monitor service on every read.
 */
using System;
using CalneVio.Services.Device;
using CalneVio.Services.Device.Configuration;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.Device.Activation;
using CalneVio.Services.Device.DatabaseAPI;
using CalneVio.Services.Device.DataModem;
using CalneVio.Services.Device.SoftwareLoading;
using CalneVio.Services.Device.Storage;
using CalneVio.Services.Device.DesktopChannel;
using System.Security;
using Torrora.Common.Filesystem;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.Support;
using System.ComponentModel;
using CalneVio.Common;

namespace CalneVio.Services.DeviceManager
{
    /// <summary>
    /// Can be held wherever IDeviceInternal is expected. After construction its state reads as
    /// never contacted: Attached is false and TimeLastContact is DateTime.MinValue.
    /// </summary>
    internal class CachedDeviceInternal : IDeviceInternal, INotifyPropertyChanged
    {
        /// <summary>
        /// Serves hardware, software and status from cached data only, so none of these calls
        /// reaches the device.
        /// </summary>
        private CachedHandheldAgent hhImpl;

        #region Constructor

        public CachedDeviceInternal(CachedDeviceSoftware deviceSoftware, CachedDeviceHardware devicehardware)
        {
            // The two cached objects are passed to the agent as given. Every later hardware,
            // software or status read goes through that agent rather than through fields of this
            // class.
            hhImpl = new CachedHandheldAgent(deviceSoftware, devicehardware);
            // Starts detached. The setter lets an owner change this flag, but the throwing
            // operations below do not check it, so they throw whatever its value.
            Attached = false;
            // DateTime.MinValue marks that no contact time is known yet. Later values can only
            // come through the public setter.
            TimeLastContact = DateTime.MinValue;            
            // Gives readers a volume collection instead of null, even though volumes cannot be
            // refreshed while disconnected.
            MassStorageVolumes = new CalneVio.Services.Device.MassStorageVolumes();
        }

        #endregion

        #region ITransaction methods

        public void InitializeDevice(bool reinitialize)
        {
            // Initialization needs a live connection, so the call fails with DeviceNotConnected
            // whether reinitialize is true or false.
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public void InvalidateDevice(bool isShutdown)
        {
            // Throws even when isShutdown is true, so a caller that invalidates every device sees
            // this exception for each cached one.
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        /// <summary>
        /// Left as a no-op without throwing, so callers can switch batch mode around work on any
        /// device.
        /// </summary>
        public void EnableBatchOperationMode(bool enable)
        {
        }

        #endregion

        #region ITransportDevice Members

        /// <summary>
        /// attributes of the last transport the device operated via
        /// </summary>
        public IDeviceOperationContextStringProvider OperationContextStringProvider
        {
            // Null until assigned, because nothing in this class sets it.
            get;
            set;
        }

        #endregion

        #region IDevice Members

        public bool Attached
        {
            get;
            set;
        }

        public IDataModemConnection DataModemConnection
        {
            // Null until assigned. RequestDataModemConnection cannot supply one while
            // disconnected, because it throws.
            get;
            set;
        }

        public TransportType DefaultTransport
        {
            // Starts at the enum's default value. TransportSupported reports false for this value
            // as it does for any other transport.
            get;
            set;
        }

        public DeviceClassType DeviceClass
        {
            get;
            set;
        }

        public IExtendedProperties ExtendedProperties
        {
            get;
            set;
        }

        public string Guid
        {
            // Null until the owner assigns it, as with Uid and DeviceName.
            get;
            set;
        }

        public uint? HardwareId
        {
            // Stays null until assigned, so an unknown id can be told apart from a real id of 0.
            get;
            set;
        }

        public uint? HardwareVariant
        {
            get;
            set;
        }

        public uint? IPv4Address
        {
            get;
            set;
        }

        public bool DeviceSupported
        {
            get;
            set;
        }

         public bool DeviceSetupRequired
        {
            get;
            set;
        }

        public MassStorageModeType MassStorageMode
        {
            get;
            set;
        }

        public IMassStorageVolumes MassStorageVolumes
        {
            get;
            set;
        }

        public uint Pin
        {
            // DevicePasswordCache keys cached passwords by this value. It stays 0 until set.
            get;
            set;
        }

        public string sPin
        {
            // Kept separately from Pin, and nothing here keeps the two values in step.
            get;
            set;
        }

        public bool Inoperative
        {
            // Fixed at false. Unlike most IDevice properties here, it cannot be set.
            get { return false; }
        }

        public RadioType Radio
        {
            get;
            set;
        }

        public string Uid
        {
            get;
            set;
        }

        public uint? VendorId
        {
            get;
            set;
        }

        public ushort? CoreApplicationVersion
        {
            get;
            set;
        }

        public IDeviceHardware DeviceHardware
        {
            // CachedOnly keeps these getters from loading anything from the device. They return
            // whatever the cached agent holds.
            get { return hhImpl.GetDeviceHardware(HandheldAgentLoadType.CachedOnly); }
        }

        public IDeviceSoftware DeviceSoftware
        {
            get { return hhImpl.GetDeviceSoftware(HandheldAgentLoadType.CachedOnly); }
        }

        public IDeviceStatus DeviceStatus
        {
            get { return hhImpl.GetDeviceStatus(HandheldAgentLoadType.CachedOnly); }
        }

        /// <summary>
        /// Backing delegate for PropertyChanged, written only through the synchronized add and
        /// remove accessors below.
        /// </summary>
        private PropertyChangedEventHandler propertyChangedHandler;
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized locks this instance for add and remove, so concurrent += and -= on the
            // delegate field cannot lose a subscriber.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add 
            {     
                propertyChangedHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove 
            {                             
                propertyChangedHandler -= value; 
            }    
        }

        /// <summary>
        /// Create a loader client to service loader operations iniciated from this device
        /// </summary>
        public ILoaderClient CreateLoaderClient(IDeviceServiceValidator validator, ILoaderClientEventHandler clientEventHandler, bool isBricked)
        {
            // isBricked does not change the outcome, and the validator and event handler are not
            // read before the throw.
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public bool ValidateDeviceAccess(IDeviceServiceValidator validator, ILoaderClient loaderClient)
        {
            // Throws rather than returning false, so a caller cannot mistake a cached device for
            // one that merely denied access.
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public IAlxLoader CreateAlxLoader(IDeviceServiceValidator validator, IAlxLoaderEventHandler clientEventHandler)
        {
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public void UnlockDevice(object cookie)
        {
            // Paired with LockDevice, which also throws, so no cookie obtained from this class can
            // reach here.
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public void RefreshHandheldAgentProperties( IDeviceServiceValidator serviceValidator, bool forceUpdate)
        {
            // forceUpdate does not change the outcome. Cached properties are read only through the
            // agent's cached-only getters.
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public void UpdateVolumes()
        {
            // MassStorageVolumes keeps the empty collection from the constructor unless an owner
            // replaces it through its setter.
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public void RemoveVolumes()
        {
            // Throws instead of clearing MassStorageVolumes, so the collection is left exactly as
            // it was.
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }
        #endregion

        #region DevicePasswordCacheManager
        public unsafe bool HandlePasswordRequest(string client, desktop_device_connection.ITransportInstance* transport_instance, uint attemptsRemaining, uint maxAttempts, ref System.Security.SecureString password)
        {
            // The method is unsafe only because of the native transport pointer in its signature.
            // The body never reads that pointer and throws straight away.
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected); 
        }

        public bool GetCachedPassword(string client, ref SecureString password)
        {
            // password is left as the caller passed it, because the throw comes before any
            // assignment to the ref argument.
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected); 
        }
        #endregion

        #region IDeviceInternal Members

        public void ReleaseDesktopChannelInterface(object service)
        {
            // Both release paths throw. DesktopChannel also throws, so this class never hands out
            // a channel that would need releasing.
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public void ForceDesktopChannelInterfaceRelease(object service)
        {
            // Forcing the release makes no difference, because the outcome is the same
            // DeviceNotConnected exception.
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        /// <summary>
        /// Reports unavailability instead of throwing, so callers can probe before asking for a
        /// channel.
        /// </summary>
        public bool IsDesktopChannelAvailable()
        {
            return false;
        }
        #endregion

        #region IDevice Services

        public IConfigurationService ConfigurationService( IDeviceServiceValidator validator)
        {
            // Each service accessor from here on, apart from HandheldAgentService, throws before
            // reading its validator or other arguments. So no service object besides the handheld
            // agent is ever created.
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public IHandheldAgentService HandheldAgentService(IDeviceServiceValidator serviceValidator)
        {
            // The one service handed out, since it runs from cached data. The validator is not
            // consulted.
            return hhImpl;
        }

        public IBackupRestoreDeviceService BackupRestoreService(IDeviceServiceValidator serviceValidator, IDeviceBackupRestoreEventHandler eventHandler)
        {
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public IFileSystem VolumeFileSystemDepreciated( IDeviceServiceValidator serviceValidator, IMassStorageVolume volume)
        {
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public IFileSystem VolumeFileSystem(IDeviceServiceValidator serviceValidator, IMassStorageVolume volume, MassStorageVolumeAccessMode mode)
        {
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public IInterruptibleFileSystem InterruptibleVolumeFileSystem(IDeviceServiceValidator serviceValidator, IMassStorageVolume volume, MassStorageVolumeAccessMode mode)
        {
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public IDatabaseService DatabaseService(IDeviceServiceValidator serviceValidator)
        {
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public IDeviceSupportService DeviceSupportService(IDeviceServiceValidator serviceValidator)
        {
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public IDesktopChannel DesktopChannel(IDeviceServiceValidator serviceValidator, IDesktopChannelEventHandler handler)
        {
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public IActivationService ActivationService(IDeviceServiceValidator serviceValidator)
        {
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public void EnableUsbMassStorage(MassStorageVolumeType type, bool enable)
        {
            // Changing USB mass storage needs the device, so both enable and disable requests
            // throw.
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public void EnableVolumeMassStorage(IMassStorageVolume volume, bool enable)
        {
            // The volume argument is not inspected, and the call throws for any volume, including
            // null.
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }
        #endregion       

        #region IDeviceInternal Members

        public bool LoadApplication(string xmlDeviceConfig, IntPtr hWnd)
        {
            // Neither the XML configuration nor hWnd is read. The call throws before any load
            // starts.
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public IDataModemConnection RequestDataModemConnection(CalneVio.Services.Device.DataModem.IDataModemConnectionProfile profile, IDataModemConnectionEventNotify connectionEventHandler, System.EventHandler<CalneVio.Services.Device.DataModem.ConnectionEventArgs> eventHandlerConnection)
        {
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected); 
        }

        /// <summary>
        /// No transport is supported while disconnected. Returning false lets callers check without
        /// catching an exception.
        /// </summary>
        public bool TransportSupported(TransportType transport)
        {
            return false;
        }

        public void TransportUpdate(bool isLocked)
        {
            // Throws for both locked and unlocked updates.
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public void InstallEventsCompleted(DateTime timeScanStart)
        {
            // timeScanStart is ignored, and TimeLastContact is not changed by this call.
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }
        #endregion

        #region IDeviceServiceMonitor services

        public DateTime TimeLastContact
        {
            // Only the constructor writes this here, setting DateTime.MinValue. Later values come
            // through the setter.
            get;
            set;
        }
        #endregion

        public unsafe desktop_device_connection.IDevice* RawDevice
        {
            // Returns a null native pointer without throwing, because no connection object stands
            // behind a cached device. Callers must check for null before dereferencing it.
            get { return null; }
        }

        public void LockDevice(object service, DeviceUpdateEventDelegate updateDeviceDelegate, ref object cookie)
        {
            // cookie stays as the caller passed it, because the throw comes before any write to
            // the ref argument.
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        public bool SecurityWipeDevice(IDeviceServiceValidator validator)
        {
            // Wiping needs the device, so the call throws instead of returning false.
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.DeviceNotConnected);
        }

        /// <summary>
        /// Set by the peer-device wrapper (VirtualPeerDevice).
        /// </summary>
        public DeviceOsType OsType
        {
            get;
            set;
        }

        public string DeviceName
        {
            // Null until assigned. ToString returns Uid, not this name.
            get;
            set;
        }

        /// <summary>
        /// A tablet class runs QNX; for other classes OsType stays as it is.
        /// </summary>
        public void UpdateDeviceCharacteristics()
        {
            // For example, a DeviceClass set to PlaybookTablet yields Qnx after this call, and
            // calling it again changes nothing further.
            if (DeviceClass == DeviceClassType.PlaybookTablet)
            {
                OsType = DeviceOsType.Qnx;
            }
        }

        public override string ToString()
        {
            // Uid is null until the owner assigns it.
            return this.Uid;
        }

        public IDeviceServiceCapabilities Capabilities
        {
            get 
            {
                // Resolved from the application-wide resolver on every read. The result reflects
                // the monitor service's current view and requires IDeviceMonitorService to be
                // registered.
                IDeviceMonitorService subscriber = DesktopApplication.Resolver.Resolve<IDeviceMonitorService>();
                // Passes this cached instance itself as the device whose capabilities the monitor
                // service reports.
                return subscriber.GetDeviceServiceCapabilities(this);
            }
        }
    }
}
