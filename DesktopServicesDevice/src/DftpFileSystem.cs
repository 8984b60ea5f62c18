/*
 * Provides seekable Stream wrappers over native device file streams, one read-only and one
 * write-only, and a file-system object that tracks whether its access channel is still usable.
 * Each stream keeps one native stream pointer and maps SeekOrigin onto the native position codes.
 * Timeouts, asynchronous calls and operations in the other direction are rejected with exceptions,
 * and the write stream flushes before it closes. DftpFileSystemInternal keeps a validity flag
 * under m_lock: Invalidate releases the device's file-access channel for the volume once and
 * clears the flag, after which ValidateAccess throws. Both file-stat lookups share one GetFileStat
 * overload and differ only in the flag they pass.
 */
using Microsoft.VisualC;
using CalneVio.Services.Device;
using CalneVio.Services.FileSystem;
using CalneVio.Services.Interfaces;
using System;
using System.IO;

internal unsafe partial class DftpReadFileStream : Stream
{
    /// <summary>
    /// Native read stream; both dispose paths hand it to ReleaseNativeResources.
    /// </summary>
    private device_file_access.device_rfstream* m_stream;

    internal DftpReadFileStream(device_file_access.device_rfstream* stream)
    {
        m_stream = stream;
    }

    ~DftpReadFileStream()
    {
        Dispose(false);
    }

    private void DisposeManagedResources()
    {
        ReleaseNativeResources();
    }

    /// <summary>
    /// Maps SeekOrigin to the read stream's position code; an origin outside the three named values
    /// falls through and returns the native enum's default value.
    /// </summary>
    private device_file_access.device_rfstream.STREAMPOSITION nativeSeekPosition(SeekOrigin origin)
    {
        device_file_access.device_rfstream.STREAMPOSITION position = default(device_file_access.device_rfstream.STREAMPOSITION);
        switch (origin)
        {
            case SeekOrigin.Begin:
                position = device_file_access.device_rfstream.STREAMPOSITION.POSITION_ABSOLUTE;
                break;
            case SeekOrigin.Current:
                position = device_file_access.device_rfstream.STREAMPOSITION.POSITION_CURRENT;
                break;
            case SeekOrigin.End:
                position = device_file_access.device_rfstream.STREAMPOSITION.POSITION_END;
                break;
        }
        return position;
    }

    public override bool CanRead
    {
        get
        {
            return true;
        }
    }

    public override bool CanSeek
    {
        get
        {
            return true;
        }
    }

    public override bool CanTimeout
    {
        get
        {
            return false;
        }
    }

    public override bool CanWrite
    {
        get
        {
            return false;
        }
    }

    public override long Position
    {
        get
        {
            // Stream.Seek returns the new absolute position, so a zero-byte seek from Current
            // reads the position without moving it.
            return Seek(0, SeekOrigin.Current);
        }
        set
        {
            // Setting the position is an absolute seek, so Position = 100 seeks to byte 100 from
            // the start.
            Seek(value, SeekOrigin.Begin);
        }
    }

    public override int ReadTimeout
    {
        get
        {
            // CanTimeout is false, so both timeout properties throw on get and on set.
            throw new InvalidOperationException("No timeouts");
        }
        set
        {
            throw new InvalidOperationException("No timeouts");
        }
    }

    public override int WriteTimeout
    {
        get
        {
            throw new InvalidOperationException("No timeouts");
        }
        set
        {
            throw new InvalidOperationException("No timeouts");
        }
    }

    public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
    {
        // Asynchronous reads and writes are refused up front, so callers must use the synchronous
        // methods.
        throw new NotSupportedException("Async streaming not supported");
    }

    public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
    {
        throw new NotSupportedException("Async streaming not supported");
    }

    /// <summary>
    /// Stream.Close runs Dispose(true), which reaches ReleaseNativeResources for the native stream.
    /// </summary>
    public override void Close()
    {
        base.Close();
    }

    public override int EndRead(IAsyncResult asyncResult)
    {
        // No IAsyncResult can come from this stream, because BeginRead and BeginWrite always
        // throw, so any result passed in is treated as a bad argument.
        throw new ArgumentException("EndRead not supported");
    }

    public override void EndWrite(IAsyncResult asyncResult)
    {
        throw new ArgumentException("EndWrite not supported");
    }

    public override void Flush()
    {
        // Throws instead of doing nothing, so code that flushes every stream by habit gets an
        // IOException from a read stream.
        throw new IOException("Flush called from read stream");
    }

    public override void SetLength(long value)
    {
        throw new IOException("SetLength called for read stream");
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        throw new IOException("Write called for read stream");
    }

    public override void WriteByte(byte value)
    {
        throw new IOException("WriteByte called for read stream");
    }

    /// <summary>
    /// Both branches call the base in finally, so Stream's own cleanup still runs if releasing the
    /// native stream throws.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            try
            {
                DisposeManagedResources();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            try
            {
                ReleaseNativeResources();
            }
            finally
            {
                base.Dispose(false);
            }
        }
    }
}

internal unsafe partial class DftpWriteFileStream : Stream
{
    private device_file_access.device_wfstream* m_stream;
    private device_file_access* m_fileAccess;

    internal DftpWriteFileStream(device_file_access* fileAccess, device_file_access.device_wfstream* stream)
    {
        m_stream = stream;
        m_fileAccess = fileAccess;
    }

    ~DftpWriteFileStream()
    {
        Dispose(false);
    }

    private void DisposeManagedResources()
    {
        ReleaseNativeResources();
    }

    /// <summary>
    /// The same mapping as the read stream, against the write stream's own position enum; unknown
    /// origins give that enum's default value.
    /// </summary>
    private device_file_access.device_wfstream.STREAMPOSITION nativeSeekPosition(SeekOrigin origin)
    {
        device_file_access.device_wfstream.STREAMPOSITION position = default(device_file_access.device_wfstream.STREAMPOSITION);
        switch (origin)
        {
            case SeekOrigin.Begin:
                position = device_file_access.device_wfstream.STREAMPOSITION.POSITION_ABSOLUTE;
                break;
            case SeekOrigin.Current:
                position = device_file_access.device_wfstream.STREAMPOSITION.POSITION_CURRENT;
                break;
            case SeekOrigin.End:
                position = device_file_access.device_wfstream.STREAMPOSITION.POSITION_END;
                break;
        }
        return position;
    }

    public override bool CanRead
    {
        get
        {
            return false;
        }
    }

    public override bool CanSeek
    {
        get
        {
            return true;
        }
    }

    public override bool CanTimeout
    {
        get
        {
            return false;
        }
    }

    public override bool CanWrite
    {
        get
        {
            return true;
        }
    }

    public override long Position
    {
        get
        {
            return Seek(0, SeekOrigin.Current);
        }
        set
        {
            Seek(value, SeekOrigin.Begin);
        }
    }

    public override int ReadTimeout
    {
        get
        {
            throw new InvalidOperationException("No timeouts");
        }
        set
        {
            throw new InvalidOperationException("No timeouts");
        }
    }

    public override int WriteTimeout
    {
        get
        {
            throw new InvalidOperationException("No timeouts");
        }
        set
        {
            throw new InvalidOperationException("No timeouts");
        }
    }

    public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
    {
        throw new NotSupportedException("Async streaming not supported");
    }

    public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
    {
        throw new NotSupportedException("Async streaming not supported");
    }

    public override void Close()
    {
        // Pending data is flushed before Close. The finally still closes, and so disposes, the
        // stream when Flush throws, and the flush exception then reaches the caller.
        try
        {
            Flush();
        }
        finally
        {
            base.Close();
        }
    }

    public override int EndRead(IAsyncResult asyncResult)
    {
        throw new ArgumentException("EndRead not supported");
    }

    public override void EndWrite(IAsyncResult asyncResult)
    {
        throw new ArgumentException("EndWrite not supported");
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        // Reading from the write-only stream throws IOException, matching the read stream's
        // refusal to write.
        throw new IOException("Read called for write stream");
    }

    public override int ReadByte()
    {
        throw new IOException("Read called for write stream");
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            try
            {
                DisposeManagedResources();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            try
            {
                ReleaseNativeResources();
            }
            finally
            {
                base.Dispose(false);
            }
        }
    }
}

internal unsafe partial class DftpFileSystemInternal : InternalDeviceServiceValidator, IDftpFileSystemInternal, IDisposable
{
    private DeviceInternal m_device;
    private MassStorageVolume m_volume;
    private device_file_access* m_fileAccess;
    private string m_root;
    /// <summary>
    /// Cleared only by Invalidate, under m_lock; ValidateAccess throws while it is false.
    /// </summary>
    private bool m_isValid;
    private object m_lock;

    private void DisposeManagedResources()
    {
        // Disposing goes through the same once-only path as an explicit Invalidate, so disposing
        // after invalidating releases nothing further.
        Invalidate();
    }

    public virtual void Invalidate()
    {
        lock (m_lock)
        {
            // The check and the clear happen under one lock, so repeated or concurrent calls reach
            // ReleaseFileAccessChannelConnection only once.
            if (m_isValid)
            {
                // The channel is released before the flag is cleared. If the release throws, the
                // flag stays true and a later Invalidate tries again.
                m_device.ReleaseFileAccessChannelConnection(m_volume);
                m_isValid = false;
            }
        }
    }

    public virtual string RootPath
    {
        get
        {
            return m_root;
        }
    }

    public virtual bool TryGetFileStat(string path, ref IDeviceFileInfo fileInfo)
    {
        // Returns the overload's boolean and passes false as its last argument, while
        // GetFileStat(string) passes true and discards the result.
        return GetFileStat(path, ref fileInfo, false);
    }

    public virtual IDeviceFileInfo GetFileStat(string path)
    {
        // The caller gets whatever the overload left in fileInfo, which is null if it was never
        // set.
        IDeviceFileInfo fileInfo = null;
        GetFileStat(path, ref fileInfo, true);
        return fileInfo;
    }

    private void ValidateAccess()
    {
        // Once Invalidate has run, every operation that calls this fails with IOException.
        if (!m_isValid)
        {
            throw new IOException("DftpAccess Invalid.");
        }
    }

    /// <summary>
    /// Does work only when disposing is true; a call with false releases nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            DisposeManagedResources();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
