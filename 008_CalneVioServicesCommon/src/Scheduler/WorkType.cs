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
        DeviceRestoreOperation
    }
}
