/*
 * Presents a native device file record as IDeviceFileInfo by reading fields straight from the
 * native structure at fixed byte offsets. The constructor only stores the pointer, so every
 * property read goes back to native memory. String properties build a new managed string from a
 * null-terminated UTF-16 run. Numeric properties reinterpret eight or four bytes at their offset.
 */
using CalneVio.Services.Interfaces;
using System;

public unsafe partial class DftpFileInfo : IDeviceFileInfo, IDisposable
{
    private device_file_object* m_dfo;

    internal DftpFileInfo(device_file_object* dfo)
    {
        m_dfo = dfo;
    }

    ~DftpFileInfo()
    {
        Dispose(false);
    }

    private void DisposeManagedResources()
    {
        ReleaseNativeResources();
    }

    public virtual string Name
    {
        get
        {
            // Each call allocates a fresh string, so a caller reading the name in a loop pays for
            // a new copy every time.
            return new string((char*)((byte*)m_dfo + 8));
        }
    }

    public virtual string Path
    {
        get
        {
            return new string((char*)((byte*)m_dfo + 538));
        }
    }

    public virtual string FullPath
    {
        get
        {
            return new string((char*)((byte*)m_dfo + 1068));
        }
    }

    public virtual string Modified
    {
        get
        {
            return new string((char*)((byte*)m_dfo + 1598));
        }
    }

    public virtual ulong Modified64
    {
        get
        {
            // Reads the eight bytes as an unsigned value in the machine's byte order; every offset
            // here has to match the native layout exactly.
            return *(ulong*)((byte*)m_dfo + 2128);
        }
    }

    public virtual ulong Size
    {
        get
        {
            return *(ulong*)((byte*)m_dfo + 2136);
        }
    }

    public virtual uint Attributes
    {
        get
        {
            return *(uint*)((byte*)m_dfo + 2144);
        }
    }

    public virtual ulong RootTotalSpace
    {
        get
        {
            return *(ulong*)((byte*)m_dfo + 2152);
        }
    }

    public virtual ulong RootFreeSpace
    {
        get
        {
            return *(ulong*)((byte*)m_dfo + 2160);
        }
    }

    public virtual ulong RootMaxFileSize
    {
        get
        {
            return *(ulong*)((byte*)m_dfo + 2168);
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            DisposeManagedResources();
        }
        else
        {
            ReleaseNativeResources();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
