// Stand-in for the native device library: the backup group. A backup image holds copies of device
// databases (an XML file: <backup><database name=".." ..><record ..>..</record></database></backup>);
// an encrypted image keeps a hash of its password and opens only with it. The media-card backup is a
// zip archive of the device's SDCard folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using desktop_device_connection;
using NativeDevice;

/// <summary>A backup image file.</summary>
public unsafe struct IBackupContainer
{
    public IntPtr vtbl;

    internal BackupImage Impl { get { return (BackupImage)GCHandle.FromIntPtr(vtbl).Target; } }

    /// <summary>A new, empty image that Save writes to filename (a null password: not encrypted).</summary>
    public static IBackupContainer* Create(string filename, string password)
    {
        return Native.New<IBackupContainer>(new BackupImage(filename, password));
    }

    /// <summary>Opens an image; a missing file, another format or a wrong password fail.</summary>
    public static ddberror Open(string filename, string password, IBackupContainer** container)
    {
        BackupImage image;
        ddberror err = BackupImage.Read(filename, password, true, out image);
        if (err == ddberror.Ok) *container = Native.New<IBackupContainer>(image);
        return err;
    }

    /// <summary>Reads only the database list of an image (an encrypted one too).</summary>
    public static ddberror OpenInfo(string filename, IBackupContainer** container)
    {
        BackupImage image;
        ddberror err = BackupImage.Read(filename, null, false, out image);
        if (err == ddberror.Ok) *container = Native.New<IBackupContainer>(image);
        return err;
    }

    /// <summary>Whether the file is a backup image this library writes.</summary>
    public static bool IsBackupImage(string filename)
    {
        try { return File.Exists(filename) && XElement.Load(filename).Name == "backup"; }
        catch (Exception) { return false; }
    }

    public bool IsEncrypted() { return Impl.Encrypted; }
    public string GetDeviceVersion() { return Impl.DeviceVersion; }
    public int GetDatabaseCount() { return Impl.Databases.Count; }
    public IDeviceDatabase* GetDatabase(int index) { return Native.New<IDeviceDatabase>(Impl.Databases[index]); }
    public ddberror Save() { return Impl.Write(); }

    public static void Release(IBackupContainer* container) { Native.Release(container); }
}

/// <summary>A database of the device or of a backup image.</summary>
public unsafe struct IDeviceDatabase
{
    public IntPtr vtbl;

    private DeviceDatabase Db { get { return (DeviceDatabase)GCHandle.FromIntPtr(vtbl).Target; } }

    public string GetName() { return Db.Name; }
    public uint GetRecordCount() { return (uint)Db.Records.Count; }
    public ulong GetSize() { return (ulong)Db.Size; }

    public static void Release(IDeviceDatabase* database) { Native.Release(database); }
}

/// <summary>The databases of a device as one list.</summary>
public unsafe struct IDeviceDatabases
{
    public IntPtr vtbl;
}

/// <summary>A QNX backup category (the tablet writes these over HTTP).</summary>
public unsafe struct IBackupQNXCategory
{
    public IntPtr vtbl;
}

/// <summary>Progress of one database: name, its own progress and the whole operation's (0..1).</summary>
public unsafe struct IDeviceDatabaseProgress
{
    public IntPtr vtbl;

    internal sealed class State
    {
        public string Name;
        public float Database;
        public float Total;
    }

    private State S { get { return (State)GCHandle.FromIntPtr(vtbl).Target; } }

    public string GetDatabaseName() { return S.Name; }
    public float GetDatabaseProgress() { return S.Database; }
    public float GetTotalProgress() { return S.Total; }

    public static void Release(IDeviceDatabaseProgress* progress) { Native.Release(progress); }
}

/// <summary>Receives backup/restore/clear progress; vtbl refers to an object implementing Calls.</summary>
public unsafe struct IDeviceDatabaseLoaderNotify
{
    public IntPtr vtbl;

    public interface Calls
    {
        /// <summary>The receiver owns the progress record; false stops the operation.</summary>
        bool ReportDatabaseProgress(IDeviceDatabaseProgress* progress);
    }

    internal static bool Report(IDeviceDatabaseLoaderNotify* notify, string name, float database, float total)
    {
        Calls calls = (Calls)Native.Target(notify);
        if (calls == null) return true;
        return calls.ReportDatabaseProgress(Native.New<IDeviceDatabaseProgress>(new IDeviceDatabaseProgress.State { Name = name, Database = database, Total = total }));
    }
}

/// <summary>Per-database results of a backup, restore or clear.</summary>
public unsafe struct IDatabaseResults
{
    public IntPtr vtbl;

    /// <summary>Name (8-bit, 512 bytes) at 0, encoding-error flag at 512, failed records at 516, successful at 520.</summary>
    [StructLayout(LayoutKind.Explicit, Size = 524)]
    public struct tag_database_result
    {
        [FieldOffset(512)] public byte encodingError;
        [FieldOffset(516)] public int failed;
        [FieldOffset(520)] public int succeeded;
    }

    private List<IntPtr> L { get { return (List<IntPtr>)GCHandle.FromIntPtr(vtbl).Target; } }

    public static IDatabaseResults* Create() { return Native.New<IDatabaseResults>(new List<IntPtr>()); }

    public int GetCount() { return L.Count; }
    public tag_database_result* Get(int index) { return (tag_database_result*)L[index]; }

    internal void Add(string name, int succeeded, int failed)
    {
        tag_database_result* r = Native.Alloc<tag_database_result>();
        Native.CopyAnsi((byte*)r, name, 512);
        r->succeeded = succeeded;
        r->failed = failed;
        L.Add((IntPtr)r);
    }

    public static void Release(IDatabaseResults* results)
    {
        foreach (IntPtr r in ((List<IntPtr>)Native.Target(results))) Native.Free((void*)r);
        Native.Release(results);
    }
}

/// <summary>Backup, restore and clear of device databases.</summary>
public unsafe struct IDeviceDatabaseLoader
{
    public IntPtr vtbl;

    private DeviceImpl Device { get { return (DeviceImpl)GCHandle.FromIntPtr(vtbl).Target; } }

    public static IDeviceDatabaseLoader* Create(IDevice* device)
    {
        return Native.New<IDeviceDatabaseLoader>(Native.Target(device));
    }

    /// <summary>Copies the named device databases into the image (which Save then writes); a progress report answered with stop cancels.</summary>
    public ddberror Backup(IBackupContainer* container, string[] names, IDeviceDatabaseLoaderNotify* notify, IDatabaseResults* results)
    {
        if (!Device.Attached) return ddberror.DbErrConnectionError;
        for (int i = 0; i < names.Length; i++)
        {
            DeviceDatabase db = Device.Image.Database(names[i]);
            if (db == null) { results->Add(names[i], 0, 1); continue; }
            container->Impl.DeviceVersion = Device.Image.Get("os", null);
            container->Impl.Databases.RemoveAll(d => d.Name == db.Name);
            container->Impl.Databases.Add(DeviceDatabase.FromXml(db.ToXml()));
            results->Add(db.Name, db.Records.Count, 0);
            if (!IDeviceDatabaseLoaderNotify.Report(notify, db.Name, 1f, (i + 1f) / names.Length)) return ddberror.DbErrOperationCancelled;
        }
        return ddberror.Ok;
    }

    /// <summary>Replaces the named device databases (all of the image's when names is null) with the image's copies.</summary>
    public ddberror Restore(IBackupContainer* container, string[] names, IDeviceDatabaseLoaderNotify* notify, IDatabaseResults* results)
    {
        if (!Device.Attached) return ddberror.DbErrConnectionError;
        List<DeviceDatabase> source = container->Impl.Databases.Where(d => names == null || names.Contains(d.Name)).ToList();
        for (int i = 0; i < source.Count; i++)
        {
            DeviceDatabase db = Device.Image.Database(source[i].Name) ?? Device.Image.AddDatabase(source[i].Name);
            if (db.ReadOnly) { results->Add(db.Name, 0, source[i].Records.Count); continue; }
            db.Records = DeviceDatabase.FromXml(source[i].ToXml()).Records;
            results->Add(db.Name, db.Records.Count, 0);
            if (!IDeviceDatabaseLoaderNotify.Report(notify, db.Name, 1f, (i + 1f) / source.Count)) { Device.Image.Save(); return ddberror.DbErrOperationCancelled; }
        }
        Device.Image.Save();
        return ddberror.Ok;
    }

    public ddberror Clear(string[] names, IDeviceDatabaseLoaderNotify* notify, IDatabaseResults* results)
    {
        if (!Device.Attached) return ddberror.DbErrConnectionError;
        for (int i = 0; i < names.Length; i++)
        {
            DeviceDatabase db = Device.Image.Database(names[i]);
            if (db == null || db.ReadOnly) { results->Add(names[i], 0, 1); continue; }
            results->Add(db.Name, db.Records.Count, 0);
            db.Records.Clear();
            if (!IDeviceDatabaseLoaderNotify.Report(notify, db.Name, 1f, (i + 1f) / names.Length)) { Device.Image.Save(); return ddberror.DbErrOperationCancelled; }
        }
        Device.Image.Save();
        return ddberror.Ok;
    }

    public static void Release(IDeviceDatabaseLoader* loader) { Native.Release(loader); }
}

internal sealed class BackupImage
{
    public readonly string FileName;
    public readonly bool Encrypted;
    private readonly string m_check;
    public List<DeviceDatabase> Databases = new List<DeviceDatabase>();
    public string DeviceVersion;

    public BackupImage(string filename, string password)
    {
        FileName = filename;
        Encrypted = password != null;
        m_check = password == null ? null : Check(password);
    }

    private BackupImage(string filename, bool encrypted, string check)
    {
        FileName = filename;
        Encrypted = encrypted;
        m_check = check;
    }

    private static string Check(string password)
    {
        using (SHA256 sha = SHA256.Create()) return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
    }

    public static ddberror Read(string filename, string password, bool verify, out BackupImage image)
    {
        image = null;
        if (!IBackupContainer.IsBackupImage(filename)) return ddberror.DbErrInvalidDeviceData;
        XElement xml = XElement.Load(filename);
        string check = (string)xml.Attribute("check");
        if (verify && check != null && (password == null || Check(password) != check)) return ddberror.DbErrInvalidDeviceData;
        image = new BackupImage(filename, check != null, check);
        image.DeviceVersion = (string)xml.Attribute("device");
        image.Databases = xml.Elements("database").Select(DeviceDatabase.FromXml).ToList();
        return ddberror.Ok;
    }

    public ddberror Write()
    {
        XElement xml = new XElement("backup", Databases.Select(d => d.ToXml()));
        if (m_check != null) xml.SetAttributeValue("check", m_check);
        if (DeviceVersion != null) xml.SetAttributeValue("device", DeviceVersion);
        xml.Save(FileName);
        return ddberror.Ok;
    }
}

/// <summary>Backup and restore of the media card (the device's SDCard folder) to a zip archive.</summary>
public unsafe struct internal_sd_backup
{
    public IntPtr vtbl;

    public enum result { OK, NO_MEDIA_CARD, FAILED }

    private DeviceImpl Device { get { return (DeviceImpl)GCHandle.FromIntPtr(vtbl).Target; } }

    public static internal_sd_backup* Create(IDevice* device) { return Native.New<internal_sd_backup>(Native.Target(device)); }

    public result Backup(string filename, internal_sd_backup_notify* notify)
    {
        string card = Device.VolumeFolder(2);
        if (!Device.Attached || !Directory.Exists(card)) return result.NO_MEDIA_CARD;
        if (File.Exists(filename)) File.Delete(filename);
        ZipFile.CreateFromDirectory(card, filename);
        foreach (string file in Directory.GetFiles(card, "*", SearchOption.AllDirectories))
        {
            if (!internal_sd_backup_notify.Report(notify, internal_sd_backup_notify.operation_type.BACKUP, file.Substring(card.Length + 1), true)) { File.Delete(filename); return result.FAILED; }
        }
        return result.OK;
    }

    public result Restore(string filename, internal_sd_backup_notify* notify)
    {
        string card = Device.VolumeFolder(2);
        if (!Device.Attached || !Directory.Exists(card)) return result.NO_MEDIA_CARD;
        if (!File.Exists(filename)) return result.FAILED;
        using (ZipArchive zip = ZipFile.OpenRead(filename))
        {
            foreach (ZipArchiveEntry entry in zip.Entries)
            {
                string target = Path.Combine(card, entry.FullName);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                entry.ExtractToFile(target, true);
                if (!internal_sd_backup_notify.Report(notify, internal_sd_backup_notify.operation_type.RESTORE, entry.FullName, true)) return result.FAILED;
            }
        }
        return result.OK;
    }

    /// <summary>Empties the media card.</summary>
    public result Clear(internal_sd_backup_notify* notify)
    {
        string card = Device.VolumeFolder(2);
        if (!Device.Attached || !Directory.Exists(card)) return result.NO_MEDIA_CARD;
        foreach (string entry in Directory.GetFileSystemEntries(card))
        {
            if (Directory.Exists(entry)) Directory.Delete(entry, true); else File.Delete(entry);
            if (!internal_sd_backup_notify.Report(notify, internal_sd_backup_notify.operation_type.CLEAR, Path.GetFileName(entry), true)) return result.FAILED;
        }
        return result.OK;
    }

    public static void Release(internal_sd_backup* backup) { Native.Release(backup); }
}

/// <summary>Receives media-card progress per file; vtbl refers to an object implementing Calls.</summary>
public unsafe struct internal_sd_backup_notify
{
    public IntPtr vtbl;

    public enum context_type { BC_CONTEXT_STATUS, BC_CONTEXT_WARNING, BC_CONTEXT_ERROR, BC_CONTEXT_COMPLETE }

    public enum operation_type { BACKUP, RESTORE, CLEAR }

    /// <summary>FileCompleted answers false to stop the operation.</summary>
    public interface Calls
    {
        bool FileCompleted(operation_type operation, string filename, bool succeeded);
    }

    internal static bool Report(internal_sd_backup_notify* notify, operation_type operation, string filename, bool succeeded)
    {
        Calls calls = (Calls)Native.Target(notify);
        return calls == null || calls.FileCompleted(operation, filename, succeeded);
    }
}
