/*
 * Holds one shared log4net logger, named after the module, for the module's error messages.
 */
namespace CalneVio.BackupRestore
{
    using log4net;
    using CalneVio.Services.Logging;

    /// <summary>
    /// LogService class
    /// </summary>
    internal static class LogService
    {
        internal static ILog Logger = PlatformLogService.GetLogger("CalneVio.BackupRestore");
    }
}
