using System;
using System.Runtime.InteropServices;

using CalneVio.Services.QNXDevice.HttpControlChannel;

/// <summary>
/// DatabasesReader is used to query all the databases and get them ready
/// to download.
/// </summary>
public partial class DatabasesReader : ITorroraTabletInputStm, IDisposable
{
    #region Data Members
    /// <summary>
    /// Neither field is assigned in this class.
    /// </summary>
    unsafe private IDeviceDatabases* m_deviceDatabases;
    private ITorroraTabletInputStm progress;
    #endregion

    #region ITorroraTabletInputStm Members

    /// <summary>
    /// refer to the ITorroraTabletInputStm interface
    /// </summary>
    public virtual int Read(byte[] chunk, ref int chunkSize, [MarshalAs(UnmanagedType.I8)] ref Int64 streamSize)
    {
        // Always reports 0 bytes read and leaves chunkSize and streamSize untouched.
        return 0;
    }
    #endregion

    #region IDisposable Members

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this); // Stop destructor from being called.
    }

    #endregion
}
