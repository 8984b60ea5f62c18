namespace Torrora.Media.Transport
{
    /// <summary>
    /// How much a sync reports: nothing, progress only, or progress and errors.
    /// </summary>
    public enum ReportingStatus
    {
        NoReporting,
        ReportProgress,
        ReportProgressAndError
    };
}
