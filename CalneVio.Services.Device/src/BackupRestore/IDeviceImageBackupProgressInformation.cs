using System;
using CalneVio.Services.Common;

namespace CalneVio.Services.Device.BackupRestore
{
    /// <summary>
    /// Progress information for device image operations
    /// </summary>
    public interface IDeviceImageBackupProgressInformation : IDatabaseBackupProgressInformation
    {
        /// <summary>
        /// Gets the human readable name of the image partition being backed up
        /// </summary>
        String DisplayName { get; }

        /// <summary>
        /// Gets the total number of bytes in the partition
        /// </summary>
        UInt64 TotalImageBytes { get; }

        /// <summary>
        /// Gets the number of bytes currently backed up
        /// </summary>
        UInt64 CurrentImageBytes { get; }
    }
}
