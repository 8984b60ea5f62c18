namespace CalneVio.Services.Common.Scheduler
{
    /// <summary>
    /// Reasons a queued device job can report when it cannot proceed.
    /// </summary>
    public enum DeviceWorkBlockedReason
    {
        VolumesFailed,
        Unknown,

        // The name CalneVio.Services.DeviceManager uses for VolumesFailed.
        VolumeMountFailed = VolumesFailed
    }
}
