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

        // Kinds named by the callers of this version (004, 015, 028, 032).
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

        // Callers' names for the kinds above (028, 045).
        SystemConfiguration = SystemConfigOperation,
        Transfer = DataTransferOperation,
        FileTransfer = FileTransferOperation,
        Restore = DeviceRestoreOperation
    }
}
