using iAnywhere.SyncApi.General;

namespace iAnywhere.SyncApi.Configuration
{
    /// <summary>
    /// Severity of a message the preference groups write to the sync log, as the log level it is
    /// written at.
    /// </summary>
    public enum SyncSeverity : uint
    {
        Error = (uint)SyncLog.SyncLogLevel.LogLevelError,
    }

    /// <summary>
    /// The preference groups log with a severity passed as uint; the sync log takes the level as int.
    /// </summary>
    internal static class SyncLogSeverityExtensions
    {
        internal static void LogMessage(this SyncLog syncLog, uint logLevel, string logMessage)
        {
            syncLog.LogMessage((int)logLevel, logMessage);
        }
    }
}
