namespace CalneVio.Services.Common.Scheduler
{
    /// <summary>
    /// Kind of device operation a work item performs.
    /// </summary>
    public enum WorkType
    {
        SystemConfigOperation,
        SoftwareLoadOperation,
        DataTransferOperation,
        FileTransferOperation,
        DeviceRestoreOperation,

        // Kinds named by the callers of this version (CalneVio.SoftwareUpdates, CalneVio, CalneVio.BackupRestore, CalneVio.DataSync.Organizer).
        Background,
        VisibleOperation,
        StartNow,
        Capacity,
        Normal,
        USER,
        DeviceReliantRead,
        DeviceSwitch,
        DeviceSwitchRestore,
        LongRunning,
        Sync,

        // Callers' names for the kinds above (CalneVio.BackupRestore, CalneVio.Services.DeviceManager).
        SystemConfiguration = SystemConfigOperation,
        Transfer = DataTransferOperation,
        FileTransfer = FileTransferOperation,
        Restore = DeviceRestoreOperation
    }
}
