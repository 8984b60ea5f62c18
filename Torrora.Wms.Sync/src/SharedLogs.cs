using log4net;
using CalneVio.Services.Logging;

namespace Torrora.Wms.Sync
{
    internal static class LogService
    {
        /// <summary>
        /// A single shared logger, created when the class is first used.
        /// </summary>
        internal static ILog Logger = PlatformLogService.GetLogger("CalneVioHelper");
    }

    /// <summary>
    /// Numeric groups attached to log messages; these are public static fields, not const, so they
    /// can be reassigned.
    /// </summary>
    internal static class LogId
    {
        /// <summary>
        /// identifier for grouping log messages that inform users of Ape service events
        /// </summary>
        public static uint Environment = 2;

        /// <summary>
        /// identifier for grouping log messages for compnents, especially
        /// those that assist in the debugging of lifetime issues
        /// </summary>
        public static uint Lifetime = 1;
    }
}
