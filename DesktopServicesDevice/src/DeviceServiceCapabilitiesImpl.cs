/*
 * Answers capability queries for a device, and only DeviceSwitchedByLoaderClient depends on the
 * device. Its flag is remembered per PIN in a static dictionary shared by every instance: building
 * from a live device asks the device and records the answer, and building from a PIN later reads
 * that answer back. This lets a caller learn the loader-switch setting of a device that has since
 * detached.
 */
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
/// report true. Only device-image backup and transfer size estimates report false, and whether the
/// loader switches the device comes from the device.
/// </summary>
class DeviceServiceCapabilitiesImpl : IDeviceServiceCapabilities
{
    /// <summary>Whether the loader carries a device's data in a device switch, as each device (by PIN) said while attached.</summary>
    private static readonly System.Collections.Generic.Dictionary<uint, bool> s_switchedByLoader = new System.Collections.Generic.Dictionary<uint, bool>();
    /// <summary>
    /// Fixed for the life of the instance: copied from the device or the dictionary by the
    /// constructor, and left false by the parameterless constructor.
    /// </summary>
    private readonly bool m_switchedByLoader;

    public DeviceServiceCapabilitiesImpl()
    {
    }

    internal unsafe DeviceServiceCapabilitiesImpl(desktop_device_connection.IDevice* device)
    {
        // Chained assignment: the device is asked once, and the answer goes to the field and then
        // into the dictionary under that PIN, replacing any earlier answer for the same PIN. The
        // lock serialises access because all instances share the dictionary.
        lock (s_switchedByLoader) s_switchedByLoader[device->GetPin()] = m_switchedByLoader = device->IsSwitchedByLoader();
    }

    /// <summary>The capabilities of a device that is not attached: what it said while it was.</summary>
    internal DeviceServiceCapabilitiesImpl(uint pin)
    {
        // An unknown PIN leaves TryGetValue's default, so the flag reads false. For example, if a
        // device with PIN 7 reported true while attached, this constructor later yields true for
        // 7, while PIN 8, never seen, yields false.
        lock (s_switchedByLoader) s_switchedByLoader.TryGetValue(pin, out m_switchedByLoader);
    }

    #region IDeviceServiceCapabilities Members

    /// <summary>
    /// Each Supported property ignores the device and returns a constant; U1 marshals the bool as
    /// one byte.
    /// </summary>
    public bool BackupDatabaseBackupSupported
    {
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
            return false;
        }
    }

    public bool BackupTransferSizeEstimatesSupported
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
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
            return m_switchedByLoader;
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

    /// <summary>
    /// Always null, in line with BackupTransferSizeEstimatesSupported returning false, so callers
    /// get no estimates object.
    /// </summary>
    public ITransferRateEstimates TransferRateEstimates
    {
        get
        {
            return null;
        }
    }

    #endregion
}
