/*
 * Internal contract for one connected device: identity and hardware ids, transport, mass-storage
 * and lock state, a native device pointer, and factory methods that hand out per-device services.
 * Each service factory, and the loader, ALX, access-check and wipe calls, takes an
 * IDeviceServiceValidator, so every service handed out is tied to the validity object of whoever
 * asked. Bool results and parameters carry MarshalAs U1, so they cross interop as single bytes.
 */
using System;
using System.Runtime.InteropServices;
using CalneVio.Services.Device.DataModem;
using CalneVio.Services.Device.SoftwareLoading;
using System.Management;
using System.ComponentModel;
using CalneVio.Services.Device.Events;
using CalneVio.Services.Device.Storage;
using CalneVio.Services.Device.Support;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.Device.FileSystem;
using CalneVio.Services.Device.BackupRestore;
using Torrora.Common.Filesystem;
using log4net.Appender;
using CalneVio.Services.Device.DatabaseAPI;
using CalneVio.Services.Device.Activation;
using CalneVio.Services.Device.Configuration;
using CalneVio.Services.Device.DesktopChannel;

namespace CalneVio.Services.Device
{
    /// <summary>
    /// Callback handed to LockDevice; each call carries one DeviceUpdateEventData.
    /// </summary>
    public delegate void DeviceUpdateEventDelegate(DeviceUpdateEventData update);

    /// <summary>
    /// Extends INotifyPropertyChanged, so implementers report property changes through
    /// PropertyChanged.
    /// </summary>
    public interface IDeviceInternal : INotifyPropertyChanged
    {
        DeviceClassType DeviceClass
        {
            get;
        }

        uint Pin
        {
            get;
        }

        /// <summary>
        /// sPin is a separate string property beside the numeric Pin; the interface itself does not
        /// link the two.
        /// </summary>
        string sPin
        {
            get;
        }

        bool Inoperative
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        string Guid
        {
            get;
        }

        /// <summary>
        /// VendorId, HardwareId, HardwareVariant and IPv4Address are nullable, so callers check
        /// HasValue before reading them.
        /// </summary>
        uint? VendorId
        {
            get;
        }

        uint? HardwareId
        {
            get;
        }

        uint? HardwareVariant
        {
            get;
        }

        uint? IPv4Address
        {
            get;
        }

        RadioType Radio
        {
            get;
        }
        
        TransportType DefaultTransport
        {
            get;
        }

        IDataModemConnection DataModemConnection
        {
            get;
        }

        bool Attached
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        IMassStorageVolumes MassStorageVolumes
        {
            get;
        }

        IExtendedProperties ExtendedProperties
        {
            get;
        }

		string Uid
		{
			get;
		}

		MassStorageModeType MassStorageMode
		{
			get;
		}

        /// <summary>
        /// Set-only: callers inject the provider, and the interface gives no way to read it back.
        /// </summary>
        IDeviceOperationContextStringProvider OperationContextStringProvider
        {
            set;
        }

        IDeviceServiceCapabilities Capabilities
        {
            get;
        }

        /// <summary>
        /// Native device pointer; reading it needs an unsafe context.
        /// </summary>
        unsafe desktop_device_connection.IDevice* RawDevice
        {
            get;
        }

        bool DeviceSupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        bool DeviceSetupRequired
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Nullable, so a device can report no core application version.
        /// </summary>
        ushort? CoreApplicationVersion
        {
            get;
        }

        void InitializeDevice([MarshalAs(UnmanagedType.U1)] bool reinitialize);

        void InvalidateDevice([MarshalAs(UnmanagedType.U1)]bool isShutdown);

        [return: MarshalAs(UnmanagedType.U1)]
        bool TransportSupported(TransportType transport);

        void TransportUpdate([MarshalAs(UnmanagedType.U1)]bool isLocked);

        void InstallEventsCompleted(DateTime timeScanStart);

        void UpdateVolumes();

        void RemoveVolumes();

        /// <summary>
        /// Mass storage can be switched for a whole volume type here or for one volume through
        /// EnableVolumeMassStorage.
        /// </summary>
        void EnableUsbMassStorage(MassStorageVolumeType type, [MarshalAs(UnmanagedType.U1)]bool enable);

        void EnableVolumeMassStorage(IMassStorageVolume volume, [MarshalAs(UnmanagedType.U1)]bool enable);

        // requesting datamodem
        IDataModemConnection RequestDataModemConnection(IDataModemConnectionProfile profile, IDataModemConnectionEventNotify connectionEventHandler, EventHandler<ConnectionEventArgs> connectionStatusHandler);

        /// <summary>
        /// Takes the device configuration as an XML string plus a window handle, and reports
        /// success as a bool.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool LoadApplication(string xmlDeviceConfig, IntPtr hWnd);

        // creates a loader client
        ILoaderClient CreateLoaderClient(IDeviceServiceValidator validator, ILoaderClientEventHandler clientEventHandler, [MarshalAs(UnmanagedType.U1)] bool isBricked);

        /// <summary>
        /// Checks access using both the validator and a loader client, such as one from
        /// CreateLoaderClient.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool ValidateDeviceAccess(IDeviceServiceValidator validator, ILoaderClient loaderClient);

        // creates an ALX loader client
        IAlxLoader CreateAlxLoader(IDeviceServiceValidator validator, IAlxLoaderEventHandler clientEventHandler);

        [return: MarshalAs(UnmanagedType.U1)]
        bool SecurityWipeDevice(IDeviceServiceValidator validator);

        void EnableBatchOperationMode([MarshalAs(UnmanagedType.U1)] bool enable);

        /// <summary>
        /// Pairs with UnlockDevice: the cookie is passed by ref so LockDevice can hand back a value
        /// that UnlockDevice later takes.
        /// </summary>
        void LockDevice(object service, DeviceUpdateEventDelegate updateDeviceDelegate, ref object cookie);

        void UnlockDevice(object cookie);

        void RefreshHandheldAgentProperties(IDeviceServiceValidator serviceValidator, [MarshalAs(UnmanagedType.U1)] bool forceUpdate);

        /// <summary>
        /// Two release calls keyed by the requesting service object; the second is the forced
        /// variant.
        /// </summary>
        unsafe void ReleaseDesktopChannelInterface(object service);

        unsafe void ForceDesktopChannelInterfaceRelease(object service);

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe bool IsDesktopChannelAvailable();

        /// <summary>
        /// The password is passed by ref as a SecureString, and the attempt counts tell the handler
        /// how many tries remain out of maxAttempts.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe bool HandlePasswordRequest(string client, desktop_device_connection.ITransportInstance* transport_instance, uint attemptsRemaining, uint maxAttempts, ref System.Security.SecureString password);

        /// <summary>
        /// Uses the same ref SecureString pattern as HandlePasswordRequest, keyed by client name.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool GetCachedPassword(string client, ref System.Security.SecureString password);

        IDeviceStatus DeviceStatus
        {
            get;
        }

        IDeviceHardware DeviceHardware
        {
            get;
        }

        IDeviceSoftware DeviceSoftware
        {
            get;
        }

        /// <summary>
        /// Service factories: each takes the caller's validator; BackupRestoreService and
        /// DesktopChannel also take an event handler for that service.
        /// </summary>
        IDeviceSupportService DeviceSupportService(IDeviceServiceValidator serviceValidator);

		IHandheldAgentService HandheldAgentService(IDeviceServiceValidator serviceValidator);

        IBackupRestoreDeviceService BackupRestoreService(IDeviceServiceValidator serviceValidator, IDeviceBackupRestoreEventHandler eventHandler);

        IDatabaseService DatabaseService(IDeviceServiceValidator serviceValidator);

        IDesktopChannel DesktopChannel(IDeviceServiceValidator serviceValidator, IDesktopChannelEventHandler handler);

        IActivationService ActivationService(IDeviceServiceValidator serviceValidator);

        IConfigurationService ConfigurationService(IDeviceServiceValidator serviceValidator);
      
        /// <summary>
        /// VolumeFileSystemDepreciated takes no access mode, unlike VolumeFileSystem and
        /// InterruptibleVolumeFileSystem, which take a MassStorageVolumeAccessMode.
        /// </summary>
        IFileSystem VolumeFileSystemDepreciated(IDeviceServiceValidator serviceValidator, IMassStorageVolume volume);

        IFileSystem VolumeFileSystem(IDeviceServiceValidator serviceValidator, IMassStorageVolume volume, MassStorageVolumeAccessMode mode);

        IInterruptibleFileSystem InterruptibleVolumeFileSystem(IDeviceServiceValidator serviceValidator, IMassStorageVolume volume, MassStorageVolumeAccessMode mode);
    }
}
