/*
 * Gives managed access to one device volume through the native file-access library.
 * DftpFileSystemInternal runs the service and access checks before every native call, refuses
 * changes when the volume was opened read-only, and turns a failed call into an exception built
 * from the connection's last error. The native read streams, write streams and file-stat records
 * it obtains are handed to DftpReadFileStream, DftpWriteFileStream and DftpFileInfo, which free
 * them in ReleaseNativeResources. The two stream wrappers reach their native stream only through a
 * Native property, which throws ObjectDisposedException once that pointer has been released.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CalneVio.Services.Device;
using CalneVio.Services.Device.Storage;
using CalneVio.Services.FileSystem;
using CalneVio.Services.Interfaces;
using NativeDevice;

/// <summary>Reads a device file through the native read stream (device_rfstream), which it owns.</summary>
internal unsafe partial class DftpReadFileStream
{
    /// <summary>
    /// Releases the native stream at most once. Nulling the pointer makes a second call do nothing,
    /// and any later use through Native throws instead of touching freed memory.
    /// </summary>
    private void ReleaseNativeResources()
    {
        if (m_stream != null)
        {
            device_file_access.device_rfstream.Release(m_stream);
            m_stream = null;
        }
    }

    /// <summary>
    /// Length, Read and Seek all go through this getter. A null pointer here means
    /// ReleaseNativeResources has already run.
    /// </summary>
    private device_file_access.device_rfstream* Native
    {
        get
        {
            if (m_stream == null)
            {
                throw new ObjectDisposedException("DftpReadFileStream");
            }
            return m_stream;
        }
    }

    /// <summary>
    /// Asks the native stream on every call, so a length that changes on the device is seen at
    /// once.
    /// </summary>
    public override long Length { get { return Native->GetLength(); } }

    public override int Read(byte[] buffer, int offset, int count)
    {
        return Native->Read(buffer, offset, count);
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        // nativeSeekPosition turns the .NET origin into the native one, and the position the
        // native Seek returns is passed straight back to the caller.
        return Native->Seek(offset, nativeSeekPosition(origin));
    }
}

/// <summary>Writes a device file through the native write stream (device_wfstream), which it owns.</summary>
internal unsafe partial class DftpWriteFileStream
{
    /// <summary>
    /// Follows the same release-once pattern as the read stream, using the write stream's own
    /// Release.
    /// </summary>
    private void ReleaseNativeResources()
    {
        if (m_stream != null)
        {
            device_file_access.device_wfstream.Release(m_stream);
            m_stream = null;
        }
    }

    private device_file_access.device_wfstream* Native
    {
        get
        {
            if (m_stream == null)
            {
                throw new ObjectDisposedException("DftpWriteFileStream");
            }
            return m_stream;
        }
    }

    public override long Length { get { return Native->GetLength(); } }

    /// <summary>Close flushes; after Dispose there is nothing left to flush.</summary>
    public override void Flush()
    {
        // Reads the field directly rather than through Native. A Flush on a released stream
        // therefore returns quietly, where Seek, SetLength or Write would throw
        // ObjectDisposedException.
        if (m_stream != null)
        {
            m_stream->Flush();
        }
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        return Native->Seek(offset, nativeSeekPosition(origin));
    }

    public override void SetLength(long value)
    {
        Native->SetLength(value);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        Native->Write(buffer, offset, count);
    }
}

public unsafe partial class DftpFileInfo
{
    /// <summary>
    /// Frees the file-stat record this info was built on. GetFileStat and ListDirectory allocate a
    /// separate record for each DftpFileInfo, so freeing one never affects another.
    /// </summary>
    private void ReleaseNativeResources()
    {
        if (m_dfo != null)
        {
            global::Module1.delete(m_dfo);
            m_dfo = null;
        }
    }
}

/// <summary>
/// The file-transfer (DFTP) access to one device volume. It shares the device's file-access
/// connection, rooted at the volume's device path; a read-only access refuses every change.
/// </summary>
internal unsafe partial class DftpFileSystemInternal
{
    /// <summary>
    /// Fixed at construction. ValidateWrite refuses only the Read mode, so any other value allows
    /// changes.
    /// </summary>
    private MassStorageVolumeAccessMode m_mode;

    internal DftpFileSystemInternal(IDeviceServiceValidator serviceValidator, DeviceInternal device, MassStorageVolume volume, MassStorageVolumeAccessMode mode)
        : base(serviceValidator)
    {
        m_device = device;
        m_volume = volume;
        m_mode = mode;
        m_lock = new object();
        // The volume's path in native form. GetRootInformation stats this path.
        m_root = new DftpOriginalToNativeConverter().ConvertTo(volume.DftpPath);
        // The connection is shared with the device. PutFile also hands it to each write stream it
        // creates.
        m_fileAccess = device.RequestFileAccessChannelConnection(volume);
        m_isValid = true;
    }

    /// <summary>
    /// Every operation reaches the connection through this getter, so the service and access checks
    /// run again on each call. Error reads m_fileAccess directly because it is only called after
    /// Access has already succeeded.
    /// </summary>
    private device_file_access* Access
    {
        get
        {
            ValidateService();
            ValidateAccess();
            return m_fileAccess;
        }
    }

    /// <summary>
    /// Write operations call this before Access, so a read-only refusal comes before any service
    /// check. Only the mode is tested; the path appears only in the message.
    /// </summary>
    private void ValidateWrite(string path)
    {
        if (m_mode == MassStorageVolumeAccessMode.Read)
        {
            throw new UnauthorizedAccessException(string.Format("Read-only access: {0}", path));
        }
    }

    private IOException Error(string operation, string path)
    {
        // Must be called straight after the failed native call so that the last error belongs to
        // that call. The exception is returned rather than thrown, which is why callers write
        // "throw Error(...)".
        device_file_access.dfa_error error = m_fileAccess->GetLastError();

        if (error == device_file_access.dfa_error.DFA_NOT_FOUND)
        {
            return new FileNotFoundException(string.Format("{0}: not found", operation), path);
        }
        return new IOException(string.Format("{0} {1} failed: {2}", operation, path, error));
    }

    private bool GetFileStat(string path, ref IDeviceFileInfo fileInfo, bool throwOnError)
    {
        // The native stat fills this record. On success the new DftpFileInfo keeps it; on failure
        // it is freed before the method throws or returns false, and fileInfo is left unchanged.
        device_file_object* dfo = global::NativeDevice.Native.Alloc<device_file_object>();

        if (!Access->GetFileStat(path, dfo))
        {
            global::Module1.delete(dfo);
            if (throwOnError)
            {
                throw Error("GetFileStat", path);
            }
            return false;
        }

        fileInfo = new DftpFileInfo(dfo);
        return true;
    }

    public virtual void GetRootInformation(ref IDeviceFileInfo fileInfo)
    {
        // Passing true for throwOnError makes a missing root raise FileNotFoundException, so the
        // bool result can be ignored.
        GetFileStat(m_root, ref fileInfo, true);
    }

    public virtual void SetPathAttributes(string path, ulong attributes)
    {
        ValidateWrite(path);
        // The cast to uint keeps only the low 32 bits. For example, 0x100000002 reaches the device
        // as 2.
        if (!Access->SetAttributes(path, (uint)attributes))
        {
            throw Error("SetPathAttributes", path);
        }
    }

    public virtual void CreateDirectory(string path)
    {
        ValidateWrite(path);
        if (!Access->CreateDirectory(path))
        {
            throw Error("CreateDirectory", path);
        }
    }

    /// <summary>Keys are the children's full device paths.</summary>
    public virtual IDictionary<string, IDeviceFileInfo> ListDirectory(string parentDirectory)
    {
        int count = 0;
        // The native call reports the number of entries through count and returns their array. A
        // null return means the listing failed.
        device_file_object* list = Access->ListDirectory(parentDirectory, &count);

        if (list == null)
        {
            throw Error("ListDirectory", parentDirectory);
        }

        Dictionary<string, IDeviceFileInfo> children = new Dictionary<string, IDeviceFileInfo>();
        try
        {
            for (int i = 0; i < count; i++)
            {
                // Each entry is copied into a record of its own because the native list is freed
                // below. The copy belongs to its DftpFileInfo. A zero count gives an empty
                // dictionary, and a repeated FullPath replaces the earlier entry.
                device_file_object* dfo = global::NativeDevice.Native.Alloc<device_file_object>();
                *dfo = list[i];
                DftpFileInfo info = new DftpFileInfo(dfo);
                children[info.FullPath] = info;
            }
        }
        finally
        {
            // The finally block frees the list even if an allocation or constructor throws partway
            // through. Entries copied before the failure stay with their infos.
            device_file_access.FreeList(list);
        }

        return children;
    }

    public virtual Stream GetFile(string path)
    {
        device_file_access.device_rfstream* stream = Access->OpenRead(path);

        if (stream == null)
        {
            throw Error("GetFile", path);
        }
        // The wrapper keeps the native stream and releases it when disposed.
        return new DftpReadFileStream(stream);
    }

    public virtual Stream PutFile(string path, bool overwrite)
    {
        ValidateWrite(path);
        device_file_access.device_wfstream* stream = Access->OpenWrite(path, overwrite);

        if (stream == null)
        {
            throw Error("PutFile", path);
        }
        // Unlike the read stream, the write stream is given the connection as well as the native
        // stream.
        return new DftpWriteFileStream(m_fileAccess, stream);
    }

    public virtual bool TryRemovePath(string path)
    {
        ValidateWrite(path);
        // A native failure becomes a plain false, with no error lookup. The same holds for
        // TryMovePath.
        return Access->RemovePath(path);
    }

    public virtual bool TryMovePath(string sourcePath, string destinationPath)
    {
        // Only the access mode is checked, and the source path plays no part in that check.
        ValidateWrite(destinationPath);
        return Access->MovePath(sourcePath, destinationPath);
    }

    public virtual void CopyFile(string sourcePath, string destinationPath)
    {
        ValidateWrite(destinationPath);
        if (!Access->CopyFile(sourcePath, destinationPath))
        {
            // The error is reported under the source path, not the destination.
            throw Error("CopyFile", sourcePath);
        }
    }

    /// <summary>The device's content protection encrypts the internal store; media encryption the card.</summary>
    public virtual bool IsEncryptionOn
    {
        get
        {
            // Each get makes a fresh native call. The properties record is freed as soon as the
            // one field has been read.
            device_file_access.device_properties* properties = Access->GetDeviceProperties();
            bool on = properties->contentProtection != 0;
            global::Module1.delete(properties);
            return on;
        }
    }

    public virtual bool IsMediaEncryptionOn
    {
        get
        {
            device_file_access.device_properties* properties = Access->GetDeviceProperties();
            bool on = properties->mediaEncryption != 0;
            global::Module1.delete(properties);
            return on;
        }
    }
}
