/*
 * Wraps one device file record and reports it through the file-system info and drive-space
 * interfaces, converting raw values on each read rather than caching them. Timestamps come from a
 * single 64-bit modified value read as a Windows file time, so creation and last-write times are
 * always equal. Capacity, free space and maximum file size come from the record's root fields
 * through checked conversions to long. A value too large for long makes the property throw
 * OverflowException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Services.Interfaces;

namespace CalneVio.Services.FileSystem
{
    /// <summary>
    /// This class is used as the implementation of the <c>IFileSystemInfo</c>
    /// interface for the <c>DftpFileSystem</c> class.
    /// </summary>
    public class DftpFileSystemInfo : IFileSystemInfo, IFileSystemDriveSpace
    {
        #region Construction and cleanup

        /// <summary>
        /// Create a new instance of the DftpFileSystemInfo class for a known file or folder.
        /// </summary>
        /// <param name="info">DFTP metadata for a known file or folder on the device.</param>
        public DftpFileSystemInfo(IDeviceFileInfo info)
        {
            // The wrapped record is the only data source, so every getter depends on it being
            // non-null; the constructor is the one place this is checked.
            Validate.ParamNotNull(info, "info");
            Info = info;
        }

        #endregion

        #region IFileSystemInfo Members

        public DateTime LastWriteTimeUtc
        {
            get
            {
                // Zero means no modified time was recorded, and it is mapped to DateTime.MinValue
                // rather than converted to the file-time epoch.
                if (Info.Modified64 == 0) { return DateTime.MinValue; }
                // FromFileTimeUtc reads the value as 100-nanosecond ticks since the start of 1601
                // UTC; the checked cast throws OverflowException above long.MaxValue instead of
                // wrapping to a negative tick count.
                return DateTime.FromFileTimeUtc(checked((long)Info.Modified64));
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "This exception can only be returned by widely-scoped code as an indication of an invalid cast operation. It cannot be more directly indicated or nested within a more explicit exception, as only the FCL exception type is permitted to be thrown, so a generically-documentable exception type is used.")]
        public DateTime LastWriteTime
        {
            get
            {
                // Use a custom behavior for the modified time, since DftpFileSystem makes no distinction between modified times and accessed times.
                if (Info.Modified64 == 0) { return DateTime.MinValue; }
                // Same ticks as LastWriteTimeUtc, but FromFileTime converts the result to local
                // time.
                return DateTime.FromFileTime(checked((long)Info.Modified64));
            }
        }

        public DateTime CreationTime
        {
            // The record holds a single timestamp, so creation time repeats the last-write value
            // in local time, and CreationTimeUtc repeats it in UTC.
            get { return LastWriteTime; }
        }

        public DateTime CreationTimeUtc
        {
            get { return LastWriteTimeUtc; }
        }

        #endregion

        #region IFileSystemDriveSpace Members

        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "This exception can only be returned by widely-scoped code as an indication of an invalid cast operation. It cannot be more directly indicated or nested within a more explicit exception, as only the FCL exception type is permitted to be thrown, so a generically-documentable exception type is used.")]
        public long CapacityBytes
        {
            // Total space is taken from the root fields of the record, so any file or folder on
            // the same root reports the same capacity.
            get { return checked((long)Info.RootTotalSpace); }
        }

        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "This exception can only be returned by widely-scoped code as an indication of an invalid cast operation. It cannot be more directly indicated or nested within a more explicit exception, as only the FCL exception type is permitted to be thrown, so a generically-documentable exception type is used.")]
        public long FreeBytes
        {
            get { return checked((long)Info.RootFreeSpace); }
        }

        public int BytesPerCluster
        {
            // A fixed constant; it is not read from the device record.
            get { return 16384; }
        }

        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "This exception can only be returned by widely-scoped code as an indication of an invalid cast operation. It cannot be more directly indicated or nested within a more explicit exception, as only the FCL exception type is permitted to be thrown, so a generically-documentable exception type is used.")]
        public long MaxFileSize
        {
            get
            {
                long maxFileSize = checked((long)Info.RootMaxFileSize);
                // A zero from the device is mapped to long.MaxValue, so a caller comparing a file
                // size against this limit never treats zero as the maximum.
                return maxFileSize == 0L ? long.MaxValue : maxFileSize;
            }
        }

        #endregion

        #region Private/protected members

        private IDeviceFileInfo Info { get; set; }

        #endregion
    }
}
