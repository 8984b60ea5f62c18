/*
 * Carries the tablet's backup and restore over the HTTP control channel and supplies fixed or
 * derived property values for several tablet types. A backup authenticates, sends BackupStart,
 * writes each category's file into a new zip through CategoryStream, adds a manifest entry and
 * then sends BackupEnd. A restore reads the chosen entries from the zip and sends each one between
 * RestoreStart and RestoreEnd. DatabasesReader.ReadInto and QNXCategoryWriter.Write move stream
 * data in 64 KiB chunks through the chunk-based Read and Write overloads. Other members log in
 * control channels, name the authentication certificate, parse a DER INTEGER header and read
 * software and radio values from the device's dynamic properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Xml.Linq;
using System.Security;
using System.Xml;
using CalneVio.Services.Common;
using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.DeviceReboot;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.QNXDevice;
using CalneVio.Services.QNXDevice.HttpControlChannel;
using Torrora.Common.Filesystem;

namespace CalneVio.Services.QNXDevice.BackupRestore
{
    /// <summary>The tablet restores whole categories and reboots on its own; it is no migration source.</summary>
    partial class QNXBackupRestoreDeviceService
    {
        public virtual IBackupRestoreResults RestoreDevice(List<IBackupDatabaseInformation> listDatabase, IBackupMediaCardInformation mediaCardBackup, string filename, SecureString password, ref IDeviceRebootService rebootService)
        {
            // The reboot service is cleared, so the caller has none to wait on, and the call goes
            // to the four-argument RestoreDevice.
            rebootService = null;
            return RestoreDevice(listDatabase, mediaCardBackup, filename, password);
        }

        public virtual IMigrationResults MigrateDevice(Dictionary<string, IDatabaseInformation> databases, bool includeMediaCard, string filename, SecureString password, ref IDeviceRebootService rebootService)
        {
            throw new NotSupportedException("Call not supported");
        }

        public virtual IInstalledAppList InstalledApplications()
        {
            throw new NotSupportedException("Call not supported");
        }
    }

    public partial class DeviceImageBackupProgress
    {
        public virtual BackupRestoreOperation Operation { get { return BackupRestoreOperation.Backup; } }

        /// <summary>
        /// Example: 25 of 100 bytes gives 0.25. A zero total gives 0 instead of dividing by zero.
        /// </summary>
        public virtual float Progress { get { return _totalBytes == 0 ? 0f : (float)_currentBytes / _totalBytes; } }

        /// <summary>
        /// Same ratio for the current category only, also 0 while that category's total is zero.
        /// </summary>
        public virtual float ProgressSubTask { get { return _totalCategoryBytes == 0 ? 0f : (float)_currentCategoryBytes / _totalCategoryBytes; } }
    }
}

namespace CalneVio.Services.QNXDevice
{
    public partial class DownloadLogsProgress
    {
        /// <summary>
        /// Same ratio as the backup progress, 0 while the total is zero.
        /// </summary>
        public virtual float Progress { get { return _totalBytes == 0 ? 0f : (float)_currentBytes / _totalBytes; } }
    }

    internal partial class DeviceNetworkAddressImpl
    {
        public virtual string IpAddress { get { return null; } }
        public virtual DeviceNetworkAddress.Type Type { get { return DeviceNetworkAddress.Type.Ipv4; } }
        public virtual DeviceNetworkAddress.Interface Interface { get { return DeviceNetworkAddress.Interface.Rndis; } }
        public virtual DeviceNetworkAddress.Transport Transport { get { return DeviceNetworkAddress.Transport.Usb; } }
        /// <summary>
        /// The address reports itself as not valid and gives no IP string, while its type,
        /// interface and transport stay fixed.
        /// </summary>
        public virtual bool IsValid { get { return false; } }
    }

    /// <summary>The data-sync control channel is the tablet's; the native device opens none.</summary>
    public partial class DataSyncChannel
    {
        public virtual CalneVio.Services.Device.DataChannel.DataSyncChannelResponse SendRequest(Dictionary<string, object> parameters, string request)
        {
            throw new NotSupportedException("Data sync control channel not available");
        }

        public virtual CalneVio.Services.Device.DataChannel.DataSyncChannelResponse SendFile(Dictionary<string, object> parameters, string request, string fileName, string mimeType, string fullFilePath)
        {
            throw new NotSupportedException("Data sync control channel not available");
        }
    }
}

namespace CalneVio.Services.Device.FileSystem
{
    internal partial class InterruptibleFileSystem
    {
        public virtual PathType GetPathType(string path)
        {
            // Each call checks access before delegating, so a call that ValidateAccess rejects
            // never reaches the wrapped file system.
            ValidateAccess();
            return _filesystem.GetPathType(path);
        }

        public virtual PathValidationResult ValidatePath(string path)
        {
            ValidateAccess();
            return _filesystem.ValidatePath(path);
        }
    }
}

/// <summary>The stream overloads move the same bytes through the chunk overloads.</summary>
public partial class DatabasesReader
{
    public virtual int Read(Stream s, long n)
    {
        // This stream overload hands the chunk overload to ReadInto, which does the looping.
        return ReadInto(s, n, (byte[] chunk, ref int size, ref long total) => Read(chunk, ref size, ref total));
    }

    /// <summary>
    /// The reader receives a buffer with its capacity in chunkSize. It sets chunkSize to the number
    /// of bytes it produced, may update streamSize, and returns 0 on success.
    /// </summary>
    internal delegate int ChunkReader(byte[] chunk, ref int chunkSize, ref long streamSize);

    /// <summary>
    /// Chunks are written as they arrive until one comes back shorter than the buffer. Example: 150
    /// KiB arrives as 64, 64 and 22 KiB and stops after the third chunk; exactly 128 KiB takes a
    /// third call that returns 0 bytes.
    /// </summary>
    internal static int ReadInto(Stream s, long n, ChunkReader read)
    {
        // A single 64 KiB buffer is reused for every chunk.
        byte[] chunk = new byte[64 * 1024];
        long total = n;
        int status;
        int size;
        do
        {
            // The capacity is reset before each call because the reader overwrites size.
            size = chunk.Length;
            status = read(chunk, ref size, ref total);
            if (status != 0)
            {
                // A non-zero status ends the copy at once. The failing chunk is not written, but
                // earlier chunks already are.
                return status;
            }
            s.Write(chunk, 0, size);
        }
        while (size > 0 && size == chunk.Length);
        return 0;
    }
}

public partial class QNXCategoryReader
{
    public virtual int Read(Stream s, long n)
    {
        // Uses the same chunk loop as DatabasesReader.
        return DatabasesReader.ReadInto(s, n, (byte[] chunk, ref int size, ref long total) => Read(chunk, ref size, ref total));
    }
}

public partial class QNXCategoryWriter
{
    public virtual bool Write(Stream s, long n)
    {
        byte[] chunk = new byte[64 * 1024];
        int size;
        // Reads until the source stream is exhausted, passing each chunk with the same total n.
        // The first false from the chunk Write stops further reads.
        while ((size = s.Read(chunk, 0, chunk.Length)) > 0)
        {
            if (!Write(chunk, size, n))
            {
                return false;
            }
        }
        return true;
    }
}

/// <summary>The rest of the tablet's hardware comes from the device's identity.</summary>
internal partial class DeviceHardwareImpl
{
    /// <summary>
    /// A missing identity value becomes 0.
    /// </summary>
    public virtual uint HardwareId { get { return m_device.HardwareId ?? 0; } }
    public virtual uint VendorId { get { return m_device.VendorId ?? 0; } }
    public virtual ulong FlashSize { get { return 0; } }
    public virtual uint ColorDepth { get { return 0; } }
    public virtual uint ResolutionHorizontal { get { return 0; } }
    public virtual uint ResolutionVertical { get { return 0; } }
    public virtual uint ScreenWidth { get { return 0; } }
    public virtual uint ScreenHeight { get { return 0; } }
    public virtual bool SecureBootrom { get { return false; } }
    public virtual string Pin { get { return m_device.sPin; } }
    public virtual string BootromVersion { get { return string.Empty; } }
    /// <summary>
    /// The model name and the supported networks both return the radio name.
    /// </summary>
    public virtual string ModelName { get { return m_RadioName; } }
    public virtual string NetworksSupported { get { return m_RadioName; } }
}

partial class DevicePersonalPerimeter
{
    public PerimeterType Type { get { return PerimeterType.Personal; } }
}

internal partial class QNXBackupRestoreResults
{
    /// <summary>The results carry the device image's outcome only, not per category.</summary>
    public virtual ICategoryResults CategoryResults { get { return null; } }
}

internal partial class BaseBackupFileError
{
    public virtual BackupFileError Error { get { return m_errorCode; } }
}

internal partial class InitializationProgress
{
    public virtual BackupRestoreOperation Operation { get { return BackupRestoreOperation.Restore; } }
}

/// <summary>Tablet categories carry their state; the rest is the personal perimeter's.</summary>
internal partial class DeviceImageDeviceDatabaseInformation
{
    private CategoryState m_state;

    public virtual CategoryType Type { get { return CategoryType.DATABASE; } }
    /// <summary>
    /// Only the state is stored and can be set; the other members return fixed values.
    /// </summary>
    public virtual CategoryState State { get { return m_state; } set { m_state = value; } }
    public virtual CategoryPerimeterType PerimeterType { get { return CategoryPerimeterType.Personal; } }
    public virtual string KeyId { get { return null; } }
    /// <summary>
    /// Each get builds a new empty list, so items added to it are not kept.
    /// </summary>
    public virtual List<string> KeyIdList { get { return new List<string>(); } }
    public virtual List<ISubCategory> SubCategoryList { get { return new List<ISubCategory>(); } }
}

internal partial class DeviceImageBackupDatabaseInformation
{
    private CategoryState m_state;

    public virtual CategoryType Type { get { return CategoryType.DATABASE; } }
    public virtual CategoryState State { get { return m_state; } set { m_state = value; } }
    public virtual CategoryPerimeterType PerimeterType { get { return CategoryPerimeterType.Personal; } }
    public virtual string KeyId { get { return null; } }
    public virtual List<string> KeyIdList { get { return new List<string>(); } }
    public virtual List<ISubCategory> SubCategoryList { get { return new List<ISubCategory>(); } }
}

namespace CalneVio.Services.QNXDevice.BackupRestore
{
    /// <summary>
    /// The tablet backup over the control channel: BackupStart with the chosen categories, one
    /// BackupGetFile per category into the backup file (a zip of the category files), BackupEnd;
    /// a restore sends the chosen category files back between RestoreStart and RestoreEnd.
    /// </summary>
    partial class QNXBackupRestoreDeviceService
    {
        /// <summary>
        /// Lets the tablet client write into or read from a .NET Stream. Writes always report
        /// success, and reads always return status 0.
        /// </summary>
        private sealed class CategoryStream : ITorroraTabletOutputStm, ITorroraTabletInputStm
        {
            private readonly Stream m_stream;

            public CategoryStream(Stream stream) { m_stream = stream; }

            public bool Write(byte[] chunk, int chunkSize, long streamSize) { m_stream.Write(chunk, 0, chunkSize); return true; }
            /// <summary>
            /// The fileSize argument is not used; the whole source stream is copied.
            /// </summary>
            public bool Write(Stream s, long fileSize) { s.CopyTo(m_stream); return true; }

            public int Read(byte[] buffer, ref int chunksize, ref long streamSize)
            {
                // chunksize becomes the number of bytes actually read, which is 0 at the end of
                // the stream and ends a ReadInto-style loop.
                chunksize = m_stream.Read(buffer, 0, chunksize);
                return 0;
            }

            public int Read(Stream s, long fileSize) { m_stream.CopyTo(s); return 0; }
        }

        /// <summary>
        /// Only a Status node equal to "Success" passes. Anything else throws with the error text
        /// extracted from the answer.
        /// </summary>
        private void Check(XmlDocument result, string operation)
        {
            string error = null;
            if (WebResultParser.getNodeString(result, "Status", ref error) != "Success")
            {
                throw new BackupRestoreException(string.Format("{0} failed: {1}", operation, WebResultParser.extractXmlError(result)), BackupRestoreErrorCode.Error);
            }
        }

        private void Authenticate()
        {
            string error = null;
            // Reuses the device's cached credentials, so a device that is already logged in needs
            // no further exchange.
            if (!m_device.ValidateAuthentication(ref error))
            {
                throw new BackupRestoreException("Authentication failed - impossible to open a control channel", BackupRestoreErrorCode.CustomBackupUnable);
            }
        }

        private static NameValueCollection Options(string name, string value)
        {
            NameValueCollection options = new NameValueCollection();
            options.Add(name, value);
            return options;
        }

        private IBackupRestoreResults BackupDeviceInternal(bool includeMediaCard, Dictionary<string, BackupCategoryMetaData> categories, string filename, SecureString password)
        {
            Authenticate();
            WebClientTorroraTablet client = m_device.TorroraTabletClient;
            bool errors = false;

            // The chosen category keys go to the tablet comma-joined as the mode. BackupStart is
            // checked before the try, so a refused start throws without creating the zip or
            // sending BackupEnd.
            Check(client.SendCommand(CommandType.BackupStart, Options("mode", string.Join(",", categories.Keys)), true), "BackupStart");
            try
            {
                using (ZipArchive zip = ZipFile.Open(filename, ZipArchiveMode.Create))
                {
                    foreach (KeyValuePair<string, BackupCategoryMetaData> category in categories)
                    {
                        // Each category's file becomes one zip entry, named after the category's
                        // file name.
                        using (Stream entry = zip.CreateEntry(category.Value._filename).Open())
                        {
                            // The output stream is set before BackupGetFile so that the client
                            // writes the received file straight into this entry.
                            client.BackupOutputStream = new CategoryStream(entry);
                            XmlDocument result = client.SendCommand(CommandType.BackupGetFile, Options("type", category.Key), true);
                            string ignored = null;
                            // A failed category only sets the error flag, and the loop goes on
                            // with the next category.
                            errors |= WebResultParser.getNodeString(result, "Status", ref ignored) != "Success";
                        }
                    }

                    // The manifest follows the category files. It records id, name, count and byte
                    // size from the metadata passed in, not from the data received.
                    XElement manifest = new XElement("Categories");
                    foreach (KeyValuePair<string, BackupCategoryMetaData> category in categories)
                    {
                        manifest.Add(new XElement("Category", new XAttribute("id", category.Key), new XAttribute("name", category.Value._name ?? ""),
                            new XAttribute("count", category.Value._count), new XAttribute("bytesize", category.Value._filesize)));
                    }
                    using (Stream entry = zip.CreateEntry("manifest.xml").Open())
                    {
                        manifest.Save(entry);
                    }
                }
            }
            finally
            {
                // The output stream is detached before BackupEnd. BackupEnd is sent whether or not
                // the loop completed, and its answer is not checked.
                client.BackupOutputStream = null;
                client.SendCommand(CommandType.BackupEnd, Options("status", errors ? "error" : "success"), true);
            }

            return new QNXBackupRestoreResults(errors);
        }

        private IBackupRestoreResults RestoreDeviceInternal(bool includeMediaCard, List<RestoreCategoryMetaData> categories, string filename, SecureString password)
        {
            Authenticate();
            WebClientTorroraTablet client = m_device.TorroraTabletClient;
            bool errors = false;

            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(filename))
                {
                    // The total is the sum of the uncompressed entry lengths, with missing entries
                    // counting 0. Example: entries of 3000 and 5000 bytes plus one missing entry
                    // give 8000.
                    long total = 0;
                    foreach (RestoreCategoryMetaData category in categories)
                    {
                        ZipArchiveEntry entry = zip.GetEntry(category._filename);
                        total += entry == null ? 0 : entry.Length;
                    }

                    NameValueCollection start = Options("mode", "restore");
                    start.Add("totalsize", total.ToString());
                    // RestoreStart is checked inside the try, so even a refused start is followed
                    // by RestoreEnd.
                    Check(client.SendCommand(CommandType.RestoreStart, start, true), "RestoreStart");

                    foreach (RestoreCategoryMetaData category in categories)
                    {
                        ZipArchiveEntry entry = zip.GetEntry(category._filename);
                        if (entry == null)
                        {
                            // A missing entry marks the restore as failed, and the next category
                            // is tried.
                            errors = true;
                            continue;
                        }

                        using (Stream data = entry.Open())
                        {
                            // The entry's data becomes the input stream before RestoreSendFile,
                            // and the category id and the entry length are sent as options.
                            client.RestoreInputStream = new CategoryStream(data);
                            NameValueCollection send = Options("type", category._id);
                            send.Add("size", entry.Length.ToString());
                            XmlDocument result = client.SendCommand(CommandType.RestoreSendFile, send, true);
                            string ignored = null;
                            // As in the backup, a failed category only sets the error flag.
                            errors |= WebResultParser.getNodeString(result, "Status", ref ignored) != "Success";
                        }
                    }
                }
            }
            finally
            {
                client.RestoreInputStream = null;
                client.SendCommand(CommandType.RestoreEnd, Options("status", errors ? "error" : "success"), true);
                // If the device is still locked at the end, it is unlocked with _lockCookie after
                // RestoreEnd has been sent.
                if (m_device.Locked)
                {
                    m_device.UnlockDevice(_lockCookie);
                }
            }

            return new QNXBackupRestoreResults(errors);
        }
    }
}

namespace CalneVio.Services.QNXDevice
{
    internal partial class QNXDeviceInternal
    {
        /// <summary>
        /// Logs a control channel in: the tablet answers with its share credentials, or with a
        /// challenge that the device password answers. The session id comes with the answer.
        /// </summary>
        internal bool AuthenticateDevice(WebClientTorroraTablet channel, ref string sessionId, bool force)
        {
            XmlDocument xml = null;
            string error = null;
            // Uses the same login exchange as ValidateAuthentication, but skips the
            // cached-credentials check and does not extract share credentials.
            if (!Authenticate(channel, out xml, ref error))
            {
                return false;
            }
            // The session id is read from the final answer, which is the answer to the challenge
            // when the tablet asked for a password.
            sessionId = WebResultParser.getNodeString(xml, "SessionId", ref error);
            return true;
        }

        /// <summary>The finalizer path: only the native device reference is dropped.</summary>
        private unsafe void SafeDispose()
        {
            m_device = null;
        }
    }

    /// <summary>The tablet's authentication certificate is named after its PIN.</summary>
    public partial class CertificateStore
    {
        private static string GetAuthenticationCertificateSubjectNamePrefix(uint pin)
        {
            // Example: PIN 0x2A1B3C gives "Tablet-002A1B3C".
            return string.Format("Tablet-{0:X8}", pin);
        }

        private static string GetAuthenticationCertificateSubjectName(uint pin)
        {
            // The machine name is appended to the prefix with a hyphen, as in "Tablet-002A1B3C-"
            // followed by the computer's name.
            return string.Format("{0}-{1}", GetAuthenticationCertificateSubjectNamePrefix(pin), Environment.MachineName);
        }
    }

    public partial class DataSyncChannel
    {
        private unsafe void ReleaseChannels()
        {
            m_controlChannel = null;
            m_dataSyncChannel = null;
        }
    }
}

namespace CalneVio.Services.QNXDevice.DeviceReboot
{
    internal partial class QNXDeviceRebootService
    {
        internal QNXDeviceRebootService(IDeviceServiceValidator serviceValidator, QNXDeviceInternal device)
            : base(serviceValidator)
        {
            m_device = device;
            // Both reboot events start unset.
            m_eventReboot = new ManualResetEvent(false);
            m_eventRebootAttached = new ManualResetEvent(false);
        }
    }
}

/// <summary>DER helpers of the certificate import.</summary>
internal static class ModuleFunctions
{
    /// <summary>Reads an INTEGER header (tag 0x02 and its length) and returns the value's length without leading zeros.</summary>
    internal static int GetIntegerSize(BinaryReader reader)
    {
        // When the tag is not INTEGER, only the tag byte has been consumed and 0 is returned.
        if (reader.ReadByte() != 0x02)
        {
            return 0;
        }

        int count;
        byte length = reader.ReadByte();
        // DER long-form lengths: 0x81 means one length byte follows and 0x82 means two. Any other
        // byte is taken as the length itself.
        if (length == 0x81)
        {
            count = reader.ReadByte();
        }
        else if (length == 0x82)
        {
            // Operands are evaluated left to right, so the first byte read is the high byte of the
            // length.
            count = (reader.ReadByte() << 8) | reader.ReadByte();
        }
        else
        {
            count = length;
        }

        // Leading zero bytes are read and dropped from the count. The read that finds a non-zero
        // byte consumes it, and the seek puts it back. Example: 02 03 00 01 00 gives a count of 3,
        // drops the 00, stops at 01, seeks back and returns 2.
        while (count > 0 && reader.ReadByte() == 0x00)
        {
            count--;
        }
        reader.BaseStream.Seek(-1, SeekOrigin.Current);
        return count;
    }
}

internal partial class DeviceUnlockRequestContext
{
    private unsafe void DisposeUnmanagedResources()
    {
        m_transport_instance = null;
    }
}

/// <summary>The tablet's software and radio as its dynamic properties give them (nodes named like the properties).</summary>
partial class DeviceSoftwareImpl
{
    public DeviceSoftwareImpl(QNXDeviceInternal device)
    {
        XmlDocument xml = new XmlDocument();
        string error = null;

        m_device = device;
        // GetDynamicProperties replaces the XML through the ref argument with the device's dynamic
        // properties.
        device.GetDynamicProperties(ref xml);
        // Each value comes from the node of the same name. The error variable collects lookup
        // errors but is not checked afterwards.
        m_PlatformVersion = WebResultParser.getNodeString(xml, "PlatformVersion", ref error);
        m_GallaViaVersion = WebResultParser.getNodeString(xml, "GallaViaVersion", ref error);
        m_DisplayLocale = WebResultParser.getNodeString(xml, "DisplayLocale", ref error);
        m_LegalLocale = WebResultParser.getNodeString(xml, "LegalLocale", ref error);
        m_CurrentNetwork = WebResultParser.getNodeString(xml, "CurrentNetwork", ref error);
        m_ScmBundle = WebResultParser.getNodeString(xml, "ScmBundle", ref error);
    }
}

partial class DeviceRadioImpl
{
    public DeviceRadioImpl(QNXDeviceInternal device)
    {
        XmlDocument xml = new XmlDocument();
        string error = null;

        m_device = device;
        device.GetDynamicProperties(ref xml);
        // Only the radio version is read from the dynamic properties.
        m_RadioVersion = WebResultParser.getNodeString(xml, "RadioVersion", ref error);
    }
}
