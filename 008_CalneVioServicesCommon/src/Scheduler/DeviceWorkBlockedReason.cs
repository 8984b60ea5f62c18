namespace CalneVio.Services.Common.Scheduler
{
    /// <summary>
    /// Reasons a queued device job can report when it cannot proceed.
    /// </summary>
    public enum DeviceWorkBlockedReason
    {
        VolumesFailed
    }
}
