/*
 * Three reporting levels, from none to progress plus errors; every other name is an alias sharing
 * one of those values.
 */
namespace Torrora.Media.Transport
{
    public enum ReportingStatus
    {
        NoReporting,
        ReportProgress,
        ReportProgressAndError,
        // Names the command runner (Torrora.Media.CommandRunner) uses.
        CopyReporting = ReportProgressAndError,
        PrepReporting = ReportProgress,
        NonReporting = NoReporting,
        Off = NoReporting
    };
}
