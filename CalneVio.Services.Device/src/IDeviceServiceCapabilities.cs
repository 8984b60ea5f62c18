using System;

namespace CalneVio.Services.Device 
{
    /// <summary>
    /// Rates used to turn data sizes into time estimates for progress bars.
    /// </summary>
    public interface ITransferRateEstimates
    {
        UInt32 DatabaseBackupTransferRate { get; }
        UInt32 DatabaseRestoreTransferRate { get; }
    }

    /// <summary>
    /// Reports which services the connected device's OS offers. Check the matching flag before
    /// calling a Get or Create method.
    /// </summary>
    public interface IDeviceServiceCapabilities
    {
        // Provides access to estimates of xfer rate of large segments of data
        // Important for calculating progress bars
        ITransferRateEstimates TransferRateEstimates
        {
            get;
        }

        /// <summary>
        /// Backup.
        /// </summary>
        bool BackupDatabaseBackupSupported { get; }

        /// <summary>
        /// Media card backup is supported.
        /// </summary>
        bool BackupMediacardBackupSupported { get; }

        /// <summary>
        /// Device image backup is supported.
        /// </summary>
        bool BackupDeviceImageBackupSupported { get; }

        /// <summary>
        /// Transfer size estimates are available.
        /// </summary>
        bool BackupTransferSizeEstimatesSupported { get; }

        /// <summary>
        /// Loader
        /// </summary>
        bool LoaderApplicationManagementSupported { get; }

        /// <summary>
		/// Anodna devices are switched by loader client into MTP (Google TV) for reloading, so allow that logic to happen.
        /// </summary>
        bool DeviceSwitchedByLoaderClient { get; }


        //
        // Device services /handheld agent
        //

        /// <summary>
        /// DataModem service: within the device connection transport (typically BBMTP).  Some devices rely on the appearance of a virtual com port.
        /// </summary>
        bool ServiceDatamodemSupported { get; }

        /// <summary>
        /// Smart Phone and TI
        /// </summary>
        bool ServiceBackupSupported { get; }

        /// <summary>
        /// HandheldAgent service.
        /// </summary>
        bool ServiceHandheldAgentSupported {get; }

        /// <summary>
        /// Database.
        /// </summary>
        bool ServiceDatabaseSupported { get; }

        /// <summary>
        /// Loader.
        /// </summary>
        bool ServiceLoaderClientSupported { get; }

        /// <summary>
        /// Configuration.
        /// </summary>
        bool ServiceConfigurationSupported { get; }

        /// <summary>
        /// Activation 
        /// </summary>
        bool ServiceActivationSupported { get; }

        /// <summary>
        /// Desktop Channel
        /// </summary>
        bool ServiceDesktopChannelSupported { get; }

        /// <summary>
        /// AlxLoader (ALX)
        /// </summary>
        bool ServiceAlxLoaderSupported { get; }

        /// <summary>
        /// Checks whether or not the smartphone device supports the Email Subscription feature
        /// </summary>
        bool ServiceIsEmailSubscriptionSupported { get; }
    }
}
