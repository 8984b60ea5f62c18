/*
 * Represents a mass-storage volume reached over the network for a QNX device. It holds a native
 * volume pointer, the owning device, a mount error code and an identifier. ToString shows the
 * identifier, and DftpPath always returns null. Both disposal paths end in
 * DisposeUnmanagedResources.
 */
using System;
using CalneVio.Services.Device.FileSystem;
using CalneVio.Services.Device.Storage;
using CalneVio.Services.QNXDevice;

internal partial class NetworkMassStorageVolume : IMassStorageVolume, IDisposable
{
    /// <summary>
    /// Native volume interface pointer; it is unmanaged, so releasing it belongs in the unmanaged
    /// cleanup path.
    /// </summary>
    private unsafe desktop_device_connection.IDeviceNetworkVolume* m_volume;
    private QNXDeviceInternal m_device;
    private FileSystemDetailedErrorCode m_mountErrorCode;
    private string m_identifier;

    ///////////////////////////////////////////////////////////////////////////
    // destruction

    private void DisposeManagedResources()
    {
        this.DisposeUnmanagedResources();
    }

    ///////////////////////////////////////////////////////////////////////////
    // public methods

    public override string ToString()
    {
        // Output looks like "[Volume:abc]" for identifier "abc", or "[Volume:]" when the
        // identifier is null.
        return string.Format("[Volume:{0}]", m_identifier);
    }


    ///////////////////////////////////////////////////////////////////////////
    // public properties

    /**
     * Get the DFTP path used to mount the volume on device.
     *
     * Not supported.
     * @return this property will always return NULL.
     */
    public virtual string DftpPath
    {
        get
        {
            return null;
        }
    }

    /// <summary>
    /// Explicit disposal goes through DisposeManagedResources, which forwards to the unmanaged
    /// cleanup, so both branches end at the same place.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            DisposeManagedResources();
        }
        else
        {
            DisposeUnmanagedResources();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
