namespace CalneVio.Services.Device.BackupRestore
{
    /// <summary>
    /// Represents the results of a device image backup/restore operation.
    /// </summary>
    public interface IDeviceImageBackupRestoreResults
    {
        /// <summary>
        /// Determines whether the device image backup/restore failed for any reason. This
        /// member is really for convience and may appear to be redundant when obtaining
        /// the results of the process. To determine definitive results of all the
        /// files that were backed up or restored, examine the object returned from
        /// IBackupRestoreResults.DeviceImageBackupRestoreResults.
        /// 
        /// The status of any individual items will also be present in the IProgress
        /// callback function of the IImageBackupProgress in IDeviceBackupRestoreEventHandler.
        /// Poorly written code, however, may obscure that handling and therefore the
        /// user may miss out on status of individual files as they are processed.
        /// 
        /// If the restore was executed with no device image data, this member shall return
        /// false no matter the actual state or data on the device.
        /// </summary>
        bool HasErrors { get; }   
    }
}
