namespace CalneVio.Services.Tasks
{
    /// <summary>
    /// Task and TaskDeprecated read the delayed-run minimum as Constants.TaskDelayMinimumMillis; the
    /// value (2000 ms) is the one in Torrora.Application.Utilities.Constants.Constants, which
    /// this part cannot reference because Torrora.Application.Utilities sits above CalneVio.Common.
    /// </summary>
    internal static class Constants
    {
        public const double TaskDelayMinimumMillis = 2000;
    }
}
