using System;
using System.Collections.Generic;
using System.ComponentModel;
using Torrora.Common.Filesystem;
using CalneVio.Services.Common;
using CalneVio.Services.Common.Scheduler;
using CalneVio.Services.Device.Activation;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.Configuration;
using CalneVio.Services.Device.DataModem;
using CalneVio.Services.Device.DatabaseAPI;
using CalneVio.Services.Device.DataChannel;
using CalneVio.Services.Device.DesktopChannel;
using CalneVio.Services.Device.DeviceReboot;
using CalneVio.Services.Device.HttpControlChannel;
using CalneVio.Services.Device.DeviceCharacteristics;
using CalneVio.Services.Device.FileSystem;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.Device.Storage;
using CalneVio.Services.Device.Support;
using CalneVio.Services.Device.SoftwareLoading;

namespace CalneVio.Services.Device 
{
    /// <summary>
    /// Result reported by AcquireDeviceRequest and by its completion callback. Ok is the default.
    /// </summary>
    public enum DeviceAcquireResult
    {
        Ok,
        ErrorDeviceDetached,
        ErrorTransportNotAvailable,
        ErrorTimeoutExpired,
        ErrorDeviceOffline,
        ErrorUnknown,
        // Names the callers use.
        SoftwareError,
        InvalidConnectionState,
        InvalidDevice,
        DeviceBusy,
        Success = Ok,
        OK = Ok,
        DEV_ACQUIRE_SUCCESS = Ok,
        RESULT_SUCCESS = Ok,
        eSuccess = Ok,
        NoError = Ok,
        Completed = Ok,
        Available = Ok,
        ConnectedToExisting = Ok,
        ErrorDeviceTransportNotAttached = ErrorDeviceDetached,
        ErrorDeviceTransportNotSupported = ErrorTransportNotAvailable,
        NotAvailable = ErrorTransportNotAvailable,
        TransportNotActive = ErrorTransportNotAvailable,
        ErrorDeviceTimeout = ErrorTimeoutExpired,
        DataTransferTimeout = ErrorTimeoutExpired,
        ErrorDeviceRequestIncompatGoOnlineState = ErrorDeviceOffline,
        Failed = ErrorUnknown,
        Failure = ErrorUnknown
    };

    /// <summary>
    /// Receives the token the caller supplied, so it can match the callback to its request.
    /// </summary>
    public delegate void DeviceAcquiredCompleteDelegate(IDevice device, object token, DeviceAcquireResult result);
    /// <summary>
    /// exception is expected to be null when the connection succeeded.
    /// </summary>
    public delegate void DeviceConnectionResultDelegate(IDevice device, DeviceConnectionException exception);
    
    /// <summary>
    /// A single attached device. It raises PropertyChanged, so bindings can follow changes to state
    /// and identity.
    /// </summary>
    public interface IDevice : INotifyPropertyChanged
    {
        // 
        // Device Identity
        //

        /// <summary>
        /// PIN that uniquely identifies owner.
        /// </summary>
        uint PIN { get; }

        /// <summary>
        /// GUID of the device
        /// </summary>
        string GUID { get; }

		/// <summary>
		/// VendorID. 
		/// </summary>
		uint? VendorID { get; }

		/// <summary>
		/// HardwareID.
		/// </summary>
		uint? HardwareID { get; }
		
        /// <summary>
        /// Type of radio (or none).
        /// </summary>
        RadioType Radio { get; }

        /// <summary>
        /// Transport for using the device directly, without making an explicit request. 
        /// </summary>
        TransportType DefaultTransport { get; }


        // 
        // Device Properties
        //

        /// <summary>
        /// List of IMassStorageVolume objects indicating the volumes that are currently enabled for MSC
        /// </summary>
        IEnumerable<IMassStorageVolume> MassStorageVolumes { get; }

        /// <summary>
        /// The type of device (eg, Smartphone, or Playbook Tablet)
        /// </summary>
        DeviceClassType DeviceClass { get; }

        /// <summary>
        /// provides access to the capabilities available on the device.
        /// </summary>
        IDeviceCharacteristics Characteristics { get; }

        /// <summary>
        /// The Core Application version on device. Will be null if lacking know-how to acquire the information
        /// </summary>
        Nullable<ushort> CoreApplicationVersion { get; }

        /// <summary>
        /// Platform version, or empty string if unknown (doesn't have know-how to get information).
        /// </summary>
        string PlatformVersion { get; }

        /// <summary>
        /// GallaVia display version. Empty if unknown.
        /// </summary>
        string GallaViaAppsVersion { get; }

        /// <summary>
        /// Properties of device software. Null if unknown
        /// </summary>
        Nullable<UInt32> BundleNumber { get; }

        /// <summary>
        /// Empty if unknown.
        /// </summary>
        string BundleVersion { get; }

        /// <summary>
        /// Short version text for display.
        /// </summary>
        string DisplayShortVersion { get; }

        /// <summary>
        /// Full version text for display.
        /// </summary>
        string DisplayFullVersion { get; }

        /// <summary>
        /// Internal device model name, empty if unknown.
        /// </summary>
        string DeviceModelName { get; }

        /// <summary>
        /// Phone number reported by the device.
        /// </summary>
        string PhoneNumber { get; }

        // Non-null, if known.
        uint? ScreenHeight { get; }

        // Non-null, if known.
        uint? ScreenWidth { get; }

        // Non-null, if device supports best of national setting
        EncryptionState? MassStorageFileEncryptionSetting { get; }

        // 
        // Public device properties semi-naturally supported by above interfaces, but which may be equally well requested directly -- 
        //

        /// <summary>
        /// GallaVia Device Software Database IMEI
        /// </summary>
        string IMEI { get; }

        /// <summary>
        /// Device hardware serial number.
        /// </summary>
        string BoardSerialNumber { get; }

        /// <summary>
        /// String containing list of supported radio configurations and networks, perhaps.
        /// </summary>
        string NetworksSupported { get; }

        /// <summary>
        /// Size of device flash image installed.
        /// </summary>
        uint? FlashSize { get; }

        /// <summary>
        /// Display locale of the device.
        /// </summary>
        string DisplayLocale { get; }

        /// <summary>
        /// Legal locale of the device.
        /// </summary>
        string LegalLocale { get; }

        /// <summary>
        /// The only identity property that callers can set.
        /// </summary>
        string FriendlyName { get; set; }

        // 
        // Connection establishment
        //

        void RequestConnection(bool login, DeviceConnectionResultDelegate resultDelegate);

        /// <summary>
        /// Synchronous counterpart of RequestConnection.
        /// </summary>
        void Connect(bool login);

        /// <summary>
        /// returns the internal name of the device, used for things like cab downloads
        /// </summary>
        string ModelName { get;  }

        // 
        // Aggregate status variables.
        //

        bool IsAttached { get; }

        /// <summary>
        /// The four flags below summarise State and busy status. Check the matching one before
        /// using a service.
        /// </summary>
        bool IsOnline { get; }

        bool IsConnected { get; }

        /// <summary>
        /// True when the device cannot currently be used.
        /// </summary>
        bool Inoperative { get; }

        /// <summary>
        /// True while another client holds the device.
        /// </summary>
        bool IsBusy { get; }

        /// <summary>
        /// True when the device software is unusable and it needs a reload.
        /// </summary>
        bool IsBricked { get; }

        /// <summary>
        /// True for peripherals that accept only an image reload.
        /// </summary>
        bool IsImageReloadOnlyPeripheral { get; }

        /// <summary>
        /// This property indicates of the TI has requested notification of new versions via an email to the user.
        /// True indicates have been notified before and are interested in receiving updates (this value was
        /// at one point sent to us by the TI). False indicates been asked but not interested. Null indicates 
        /// not been asked or sent by TI.
        /// </summary>
        bool? DeviceUpdateEmailSubscribed { get; }

        /// <summary>
        /// Settable, so the caller can record that an update check has already run.
        /// </summary>
        bool DeviceUpdateChecked { get; set; }

        /// <summary>
        /// Determines whether or not the device is in a working state or whether it has temporarily crashed, bricked, locked etc.
        /// </summary>
        bool DeviceSupported { get; }

        ///<summary>
        /// This property returns true if the details for the device have not yet been set by the user. Typically, this relates to 
        /// the USB Enumeration debug flag set on the device which resets all preset user settings
        /// </summary>
        bool DeviceSetupRequired { get; }

        /// <summary>
        /// Moves through Offline, Connecting, Connected and Online.
        /// </summary>
        DeviceState State { get; }

        /// <summary>
        /// Gets an object that exposes the current data modem connection for the device
        /// </summary>
        /// <returns>The current connection</returns>
        /// <remarks>Use this property when monitoring the availability of or activity of the data modem connection.
        /// Use RequestDataModemConnection if you need to establish a TORRORA Data Modem connection with this device.</remarks>
        IDataModemConnection DataModemConnection { get; }

		/// <summary>
		/// Requests the Data Modem attempt to connect to the wireless network
		/// </summary>
		/// <param name="token">The reference token for the caller to use to track who requested the connection</param>
        /// <param name="profile">When the device attempts to establish the connection, this the profile to modify or use</param>
        /// <param name="connectionEventHandler">The connection event handler for the Data Modem</param>
        /// <param name="eventHandlerConnection">The handler to notify when there is a change in status of the connection</param>
		/// <returns>The connection according to the profile settings</returns>
		/// <remarks>Use this method when the TORRORA Desktop software needs to communicate with the device and the device 
		/// needs to be connected to the wireless network to facilitate that action. Use DataModemConnection if you
		/// need to monitor the communication channel activity and state.
		/// The Data Modem will change or use the profile settings for the device having established a connection without 
		/// altering any profiles setting. Once GlobalRoaming is entered and a profile is used where there is and APN
		/// set, the Data Modem will attempt to reset the APN to empty string upon exit of Global Roaming.
		/// Global Roaming will only be entered with the users prior agreement (via a Connection Event notification
		/// and the provided method) given the potential for incurring significant costs on the device unintentionally.
		/// The Data Modem will set the APN to the settings in the profile where that setting is not empty.
		/// The recommended way of preventing the device entering Global Roaming without prior user agreement is to use 
		/// the profile and provide a different, non-null APN value. The Data Modem will not attempt to reset the APN to
		/// empty string when Global Roaming is exited in this case and will in fact always error.</remarks>
		IDataModemConnection RequestDataModemConnection(object token, IDataModemConnectionProfile profile, IDataModemConnectionEventNotify connectionEventHandler, EventHandler<ConnectionEventArgs> eventHandlerConnection);

		/// <summary>
		/// Requests the volume file system object
		/// </summary>
		/// <param name="token">The reference token for the caller that use to track who requested the connection</param>
        /// <param name="volume">The mass storage volume to request the file system object for</param>
		/// <returns>The interface to a file system object for the mass storage volume</returns>
		/// <exception cref="FileSystemException">There was a fatal file system error</exception> 
        IFileSystem RequestVolumeFileSystemDepreciated(object token, IMassStorageVolume volume);

        /// <summary>
        /// Requests the volume file system object with an access mode applied to the volume
        /// </summary>
        /// <param name="token">The reference token for the caller that use to track who requested the connection</param>
        /// <param name="volume">The mass storage volume to request the file system object for</param>
        /// <param name="mode">The volume access mode to apply to requests for the file system object</param>
        /// <returns>The interface to a file system object for the mass storage volume</returns>
        /// <exception cref="FileSystemException">There was a fatal file system error</exception> 
        IFileSystem RequestVolumeFileSystem(object token, IMassStorageVolume volume, MassStorageVolumeAccessMode mode);
        
        /// <summary>
        /// Requests the interruptible volume file system object with an access mode applied to the volume
        /// </summary>
        /// <param name="token">The reference token for the caller that use to track who requested the connection</param>
        /// <param name="volume">The mass storage volume to request the file system object for</param>
        /// <param name="mode">The volume access mode to apply to requests for the file system object</param>
        /// <returns>The interface to an interruptible file system object for the mass storage volume</returns>
        /// <exception cref="FileSystemException">There was a fatal file system error</exception> 
        IInterruptibleFileSystem RequestInterruptibleFileSystem(object token, IMassStorageVolume volume, MassStorageVolumeAccessMode mode);

        /// <summary>
        /// Gets the time of the last passed device transaction
        /// </summary>
        DateTime TimeLastContact { get; }

        /// <summary>
        /// Informs whether a transport is available with the device
        /// </summary>
        /// <param name="transport">The transport type to test for</param>
        /// <returns>If the transport is available</returns>
        bool TransportSupported(TransportType transport);

        /// <summary>
        /// Request access to the device
        /// </summary>
        /// <param name="client">The interface notified of access events to this device</param> 
        /// <param name="priority">When a device can be shared, this indicates the order in which it
        /// is shared. Higher priorities (lower numbers) are shared first</param>
        /// <param name="timeoutMilliseconds">How long to wait before failing the request for exclusive access</param>
        /// <param name="transport">The communications method to use for this device</param>
        /// <param name="onDeviceAcquired">The call back for when the result of the request for access is available</param>
        /// <returns>The result of the access request</returns>
        DeviceAcquireResult AcquireDeviceRequest(IDeviceClient client, int priority, int timeoutMilliseconds, TransportType transport, DeviceAcquiredCompleteDelegate onDeviceAcquired);

        /// <summary>
        /// Enables the mass storage volume for USB access. While enabled, the device will expose the mass
        /// storage volume while it is in the BBMTP mode.
        /// </summary>
        /// <param name="token">The reference token for the caller that use to track who initiated the change</param>
        /// <param name="volume">The volume to act on</param>
        /// <param name="enable">True to enable the volume False to disable the volume</param>
        /// <param name="force">True if an existing requires must be reset</param>
		/// <returns>The collection of volumes still enabled for external mass storage access upon completion of this request</returns>
        /// <remarks>Some devices, namely phones, may reject an attempt to enable both internal and 
        /// external volumes upon startup at the same time; in such a case, external should be 
        /// enabled first.</remarks>
        IEnumerable<IMassStorageVolume> EnableMassStorageVolume(object token, MassStorageVolumeType volume, bool enable, bool force);

        /// <summary>
        /// Returns the File System Service object
        /// </summary>
        /// <param name="token">The reference token for the caller that use to track who initiated the change</param>
        /// <param name="onProgress">The delegate to handle progress information from the asynchronous method calls of the service</param>
        IFileSystemService GetFileSystemService(object token, HandleProgressDelegate onProgress);

        /// <summary>
        /// Returns the Backup Restore Service object
        /// </summary>
        IBackupRestoreDeviceService GetBackupRestoreService(object token, IDeviceBackupRestoreEventHandler eventHandler);

        /// <summary>
        /// Returns the Desktop channel
        /// </summary>
        IDesktopChannel GetDesktopChannel(object token, IDesktopChannelEventHandler handler);

        /// <summary>
        /// Returns the Handheld Agent
        /// </summary>
        IHandheldAgentService GetHandheldAgentService(object token);

        /// <summary>
        /// Returns the Activation Service
        /// </summary>
        IActivationService GetActivationService(object token);

        /// <summary>
        /// Returns the Database Service
        /// </summary>
        IDatabaseService GetDatabaseService(object token);


        /// <summary>
        /// Returns the Device support service.
        /// </summary>
        /// <returns>A service for interacting with the device from the perspective of the device support library.</returns>
        IDeviceSupportService GetDeviceSupportService(object token);

        /// <summary>
        /// Launches process to install application for filesystem access.
        /// Caller must have mutex for device before making call.
        /// returns False if the user blocked this request.
        /// </summary>
        bool LoadApplication(object token, String appid, String providerRegPath);
        
        /// <summary>
        /// Returns true if application launched.
        /// </summary>
        bool LaunchAppLoader(object token, IntPtr hWnd);

        /// <summary>
        /// creates a valid new load seesion with the device
        /// </summary>
        ILoaderClient CreateLoaderClient(object token, ILoaderClientEventHandler clientEventHandler);
        /// <summary>
        /// Same shape as CreateLoaderClient, used for recovery loads.
        /// </summary>
        ILoaderClient CreateRecoveryLoaderClient(object token, ILoaderClientEventHandler clientEventHandler);

        /// <summary>
        /// Validate that the device can currently be accessed for writing via the Loader Client with which it will be controlled.
        /// </summary>
        bool ValidateDeviceAccess(object token, ILoaderClient loaderClient);

        /// <summary>
        /// Creates an ALX loader object
        /// </summary>
        IAlxLoader CreateAlxLoader(object token, IAlxLoaderEventHandler clientEventHandler);


        /// <summary>
        /// Securely wipes the connected device in a non-reversible manner incliding the mass storage volumes
        /// This wipes all of the devices programmable memory and can provide an overwrite of the memory data.
        /// For Handheld devices, this method can result in the user being forced to set a new password when
        /// the device is reloaded with software. This method does not remove any liscenes from the device
        /// and will reload the same version of software when the device is remotely reloaded.
        /// </summary>
        /// <returns>True if the device complied wiped the device in a non-reversible manner. False if the operation failed in 
        /// someway.</returns>
        bool SecurityWipeDevice(object token);

        /// <summary>
        /// Returns the Configuration Service
        /// </summary>
        IConfigurationService GetConfigurationService(object token);

        /// <summary>
        /// OS service availability  .
        /// </summary>
        IDeviceServiceCapabilities Capabilities { get; }

        //
        // Members the callers use.
        //

        /// <summary>
        /// PIN as text.
        /// </summary>
        string sPIN { get; }

        DeviceOsType OsType { get; }

        DeviceFormFactor FormFactor { get; }

        /// <summary>
        /// Battery level, null if unknown.
        /// </summary>
        uint? BatteryLevel { get; }

        bool IsBackupRestoreDisallowed { get; }

        bool IsComputerAccessDisallowed { get; }

        /// <summary>
        /// Id of the media card, null if there is none.
        /// </summary>
        long? SdCardId { get; }

        /// <summary>
        /// Raised once a new FriendlyName has been saved.
        /// </summary>
        event EventHandler FriendlyNameChangeSaved;

        /// <summary>
        /// Run after FriendlyName has been set, to save the new name.
        /// </summary>
        System.Windows.Input.ICommand FriendlyNameChangedCommand { get; }

        /// <summary>
        /// Serial queue of this device's work items.
        /// </summary>
        IWorkScheduler WorkScheduler { get; }

        /// <summary>
        /// Creates the work items for WorkScheduler.
        /// </summary>
        IDeviceWorkItemFactory WorkFactory { get; }

        /// <summary>
        /// Media metadata channel of the device, null where the device has none.
        /// </summary>
        MetadataCgiClient MetadataClient { get; }

        /// <summary>
        /// The target description used for software loading.
        /// </summary>
        TargetDeviceInformation GetTargetDeviceInfo(object token);

        /// <summary>
        /// Returns the Handheld Agent, reading its information with the given load type.
        /// </summary>
        IHandheldAgentService GetHandheldAgentService(object token, HandheldAgentLoadType type);

        /// <summary>
        /// Returns the data sync channel.
        /// </summary>
        IDataSyncChannel GetDataSyncChannel(object token);

        /// <summary>
        /// As SecurityWipeDevice(token); rebootService receives the service to wait for the reboot with.
        /// </summary>
        bool SecurityWipeDevice(object token, ref IDeviceRebootService rebootService);
    }
}
