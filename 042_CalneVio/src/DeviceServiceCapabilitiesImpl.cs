using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.Configuration;
using CalneVio.Services.Device.DatabaseAPI;
using CalneVio.Services.Device.FileSystem;
using CalneVio.Services.Device.HandheldAgent;

using NativeDevice;
using System.Runtime.InteropServices;

/// <summary>
/// A fixed capability set: every answer is a constant, whichever device is connected. All services
/// report true. Only device-image backup and transfer size estimates report false.
/// </summary>
class DeviceServiceCapabilitiesImpl : IDeviceServiceCapabilities
{
    public DeviceServiceCapabilitiesImpl()
    {
    }

    #region IDeviceServiceCapabilities Members

    public bool BackupDatabaseBackupSupported
    {
        // U1 marshals the bool as a single byte for native callers, and every getter in this class
        // does the same.
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return true;
        }
    }

    public bool BackupMediacardBackupSupported
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return true;
        }
    }

    public bool BackupDeviceImageBackupSupported
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            // Device-image backup is always reported as unsupported.
            return false;
        }
    }

    public bool BackupTransferSizeEstimatesSupported
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            // Reported as unsupported, which matches TransferRateEstimates returning null.
            return false;
        }
    }

    public bool LoaderApplicationManagementSupported
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return true;
        }
    }

    public bool DeviceSwitchedByLoaderClient
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return true;
        }
    }

    public bool ServiceDatamodemSupported
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return true;
        }
    }

    public bool ServiceBackupSupported
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return true;
        }
    }

    public bool ServiceHandheldAgentSupported
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return true;
        }
    }

    public bool ServiceDatabaseSupported
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return true;
        }
    }

    public bool ServiceLoaderClientSupported
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return true;
        }
    }

    public bool ServiceActivationSupported
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return true;
        }
    }

    public bool ServiceConfigurationSupported
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return true;
        }
    }

    public bool ServiceDesktopChannelSupported
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return true;
        }
    }

    public bool ServiceAlxLoaderSupported
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return true;
        }
    }

    public bool ServiceIsEmailSubscriptionSupported
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return true;
        }

    }

    public ITransferRateEstimates TransferRateEstimates
    {
        get
        {
            // Always null, so callers must check for it before use.
            return null;
        }
    }

    #endregion
}
