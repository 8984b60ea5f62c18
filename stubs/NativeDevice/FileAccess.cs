// Stand-in for the native device library: device_file_access, the device file-transfer (DFTP) access to
// the device file system, and the mass-storage records. The device file system is the folder files/
// of the device: the device path /store/a/b.txt is files/store/a/b.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using desktop_device_connection;
using NativeDevice;

/// <summary>Native file record; the layout is the one the DFTP wrappers read.</summary>
[StructLayout(LayoutKind.Explicit, Size = 2176)]
public unsafe struct device_file_object
{
    public const int NameOffset = 8, PathOffset = 538, FullPathOffset = 1068;

    [FieldOffset(2128)] public ulong modified;
    [FieldOffset(2136)] public ulong size;
    [FieldOffset(2144)] public uint attributes;
    [FieldOffset(2152)] public ulong rootTotalSpace;
    [FieldOffset(2160)] public ulong rootFreeSpace;
    [FieldOffset(2168)] public ulong rootMaxFileSize;

    /// <summary>Native attribute bits.</summary>
    public const uint DfaRoot = 0x1, DfaFile = 0x2, DfaDirectory = 0x4, DfaNormal = 0x8, DfaReadOnly = 0x10, DfaHidden = 0x20;

    internal static void Fill(device_file_object* dfo, string devicePath, string hostPath, string root)
    {
        string name = devicePath.TrimEnd('/');
        int slash = name.LastIndexOf('/');
        Native.CopyWide((byte*)dfo + NameOffset, name.Substring(slash + 1), 265);
        Native.CopyWide((byte*)dfo + PathOffset, slash <= 0 ? "/" : name.Substring(0, slash), 265);
        Native.CopyWide((byte*)dfo + FullPathOffset, devicePath, 265);

        FileSystemInfo info = Directory.Exists(hostPath) ? (FileSystemInfo)new DirectoryInfo(hostPath) : new FileInfo(hostPath);
        bool isDirectory = info is DirectoryInfo;
        dfo->modified = (ulong)info.LastWriteTimeUtc.ToFileTimeUtc();
        dfo->size = isDirectory ? 0 : (ulong)((FileInfo)info).Length;
        dfo->attributes = isDirectory ? DfaDirectory : DfaFile | DfaNormal;
        if (hostPath.TrimEnd(Path.DirectorySeparatorChar) == root.TrimEnd(Path.DirectorySeparatorChar)) dfo->attributes |= DfaRoot;
        if ((info.Attributes & FileAttributes.ReadOnly) != 0) dfo->attributes |= DfaReadOnly;
        if ((info.Attributes & FileAttributes.Hidden) != 0) dfo->attributes |= DfaHidden;
        DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(hostPath)));
        dfo->rootTotalSpace = (ulong)drive.TotalSize;
        dfo->rootFreeSpace = (ulong)drive.AvailableFreeSpace;
        dfo->rootMaxFileSize = uint.MaxValue;
    }
}

/// <summary>The device's file access. Calls return false (and set the last error) on failure.</summary>
public unsafe struct device_file_access
{
    public IntPtr vtbl;

    public enum dfa_error { DFA_OK, DFA_NOT_FOUND, DFA_EXISTS, DFA_ACCESS_DENIED, DFA_DISCONNECTED }

    private FileAccessImpl Impl { get { return (FileAccessImpl)GCHandle.FromIntPtr(vtbl).Target; } }

    public dfa_error GetLastError() { return Impl.LastError; }

    public bool GetFileStat(string path, device_file_object* dfo)
    {
        string host;
        if (!Impl.Resolve(path, out host, true)) return false;
        device_file_object.Fill(dfo, path, host, Impl.Root);
        return true;
    }

    /// <summary>Lists a folder; the caller frees the returned array with FreeList.</summary>
    public device_file_object* ListDirectory(string path, int* count)
    {
        string host;
        *count = 0;
        if (!Impl.Resolve(path, out host, true) || !Directory.Exists(host)) { Impl.LastError = dfa_error.DFA_NOT_FOUND; return null; }
        string[] entries = Directory.GetFileSystemEntries(host);
        device_file_object* list = (device_file_object*)Native.Alloc(sizeof(device_file_object) * Math.Max(1, entries.Length));
        for (int i = 0; i < entries.Length; i++)
        {
            device_file_object.Fill(list + i, path.TrimEnd('/') + "/" + Path.GetFileName(entries[i]), entries[i], Impl.Root);
        }
        *count = entries.Length;
        return list;
    }

    public static void FreeList(device_file_object* list) { Native.Free(list); }

    public bool CreateDirectory(string path)
    {
        string host;
        if (!Impl.Resolve(path, out host, false)) return false;
        Directory.CreateDirectory(host);
        return true;
    }

    public bool RemovePath(string path)
    {
        string host;
        if (!Impl.Resolve(path, out host, true)) return false;
        if (Directory.Exists(host)) Directory.Delete(host, true); else File.Delete(host);
        return true;
    }

    public bool MovePath(string source, string destination)
    {
        string from, to;
        if (!Impl.Resolve(source, out from, true) || !Impl.Resolve(destination, out to, false)) return false;
        if (Directory.Exists(from)) Directory.Move(from, to); else File.Move(from, to);
        return true;
    }

    public bool CopyFile(string source, string destination)
    {
        string from, to;
        if (!Impl.Resolve(source, out from, true) || !Impl.Resolve(destination, out to, false)) return false;
        File.Copy(from, to, true);
        return true;
    }

    public bool SetAttributes(string path, uint attributes)
    {
        string host;
        if (!Impl.Resolve(path, out host, true)) return false;
        FileAttributes a = File.GetAttributes(host) & ~(FileAttributes.ReadOnly | FileAttributes.Hidden);
        if ((attributes & device_file_object.DfaReadOnly) != 0) a |= FileAttributes.ReadOnly;
        if ((attributes & device_file_object.DfaHidden) != 0) a |= FileAttributes.Hidden;
        File.SetAttributes(host, a);
        return true;
    }

    public device_rfstream* OpenRead(string path)
    {
        string host;
        if (!Impl.Resolve(path, out host, true) || !File.Exists(host)) { Impl.LastError = dfa_error.DFA_NOT_FOUND; return null; }
        return Native.New<device_rfstream>(new FileStream(host, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite));
    }

    public device_wfstream* OpenWrite(string path, bool createNew)
    {
        string host;
        if (!Impl.Resolve(path, out host, false)) return null;
        if (!createNew && !File.Exists(host)) { Impl.LastError = dfa_error.DFA_NOT_FOUND; return null; }
        return Native.New<device_wfstream>(new FileStream(host, createNew ? FileMode.Create : FileMode.Open, System.IO.FileAccess.Write, FileShare.Read));
    }

    /// <summary>The device's own settings as the file access reports them.</summary>
    public device_properties* GetDeviceProperties()
    {
        device_properties* p = Native.Alloc<device_properties>();
        p->contentProtection = Impl.Device.Image.Get("contentProtection", "false") == "true" ? (byte)1 : (byte)0;
        p->mediaEncryption = Impl.Device.Image.Get("mediaEncryption", "false") == "true" ? (byte)1 : (byte)0;
        p->contentStore = Directory.Exists(Path.Combine(Impl.Device.Image.FilesRoot, "store")) ? (byte)1 : (byte)0;
        return p;
    }

    public static void Release(device_file_access* access) { Native.Release(access); }

    [StructLayout(LayoutKind.Sequential)]
    public struct device_properties
    {
        public byte contentProtection;
        public byte mediaEncryption;
        public byte contentStore;
    }

    public unsafe struct device_rfstream
    {
        public IntPtr vtbl;

        public enum STREAMPOSITION { POSITION_ABSOLUTE, POSITION_CURRENT, POSITION_END }

        private FileStream S { get { return (FileStream)GCHandle.FromIntPtr(vtbl).Target; } }

        public int Read(byte[] buffer, int offset, int count) { return S.Read(buffer, offset, count); }
        public long Seek(long offset, STREAMPOSITION origin) { return S.Seek(offset, (SeekOrigin)origin); }
        public long GetLength() { return S.Length; }

        public static void Release(device_rfstream* stream)
        {
            ((FileStream)Native.Target(stream)).Dispose();
            Native.Release(stream);
        }
    }

    public unsafe struct device_wfstream
    {
        public IntPtr vtbl;

        public enum STREAMPOSITION { POSITION_ABSOLUTE, POSITION_CURRENT, POSITION_END }

        private FileStream S { get { return (FileStream)GCHandle.FromIntPtr(vtbl).Target; } }

        public void Write(byte[] buffer, int offset, int count) { S.Write(buffer, offset, count); }
        public long Seek(long offset, STREAMPOSITION origin) { return S.Seek(offset, (SeekOrigin)origin); }
        public long GetLength() { return S.Length; }
        public void SetLength(long length) { S.SetLength(length); }
        public void Flush() { S.Flush(); }

        public static void Release(device_wfstream* stream)
        {
            ((FileStream)Native.Target(stream)).Dispose();
            Native.Release(stream);
        }
    }
}

/// <summary>Receives the file access's calls; vtbl refers to an object implementing Calls.</summary>
public unsafe struct device_file_access_notify
{
    public IntPtr vtbl;

    public interface Calls
    {
        void HandleDeviceDisconnected();
    }
}

internal sealed unsafe class FileAccessImpl
{
    public readonly DeviceImpl Device;
    public readonly IntPtr Notify;
    public device_file_access.dfa_error LastError;

    public FileAccessImpl(DeviceImpl device, device_file_access_notify* notify) { Device = device; Notify = (IntPtr)notify; }

    public string Root { get { return Device.Image.FilesRoot; } }

    /// <summary>Maps a device path (/store/a.txt) to the host path; fails when detached or outside the root.</summary>
    public bool Resolve(string devicePath, out string hostPath, bool mustExist)
    {
        hostPath = null;
        if (!Device.Attached) { LastError = device_file_access.dfa_error.DFA_DISCONNECTED; return false; }
        string relative = (devicePath ?? "").Replace('\\', '/').Trim('/');
        string full = Path.GetFullPath(Path.Combine(Root, relative.Replace('/', Path.DirectorySeparatorChar)));
        if (!full.StartsWith(Path.GetFullPath(Root))) { LastError = device_file_access.dfa_error.DFA_ACCESS_DENIED; return false; }
        if (mustExist && !File.Exists(full) && !Directory.Exists(full)) { LastError = device_file_access.dfa_error.DFA_NOT_FOUND; return false; }
        hostPath = full;
        LastError = device_file_access.dfa_error.DFA_OK;
        return true;
    }
}

/// <summary>
/// A volume the device presents as USB mass storage: the path vector at 0, the mounted flag at 28, the
/// device name at 32 and the volume type at 60 (88 bytes, the size the native vector steps by).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 88)]
public unsafe struct _tag_gallavia_mass_storage_information
{
    [FieldOffset(28)] public byte mounted;
    [FieldOffset(60)] public int type;

    internal static _tag_gallavia_mass_storage_information* Create(DeviceImpl device, int type)
    {
        _tag_gallavia_mass_storage_information* info = Native.Alloc<_tag_gallavia_mass_storage_information>();
        std.ElementVector.Assign((std.ElementVector*)info, new[] { device.VolumeFolder(type) });
        info->mounted = 1;
        std.StdWString.Assign((std.StdWString*)((byte*)info + 32), "\\\\.\\NativeDevice" + device.Image.Get("pin", "0") + "_" + type);
        info->type = type;
        return info;
    }
}
