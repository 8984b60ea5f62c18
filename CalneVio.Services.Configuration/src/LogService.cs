namespace CalneVio.Services.Configuration
{
    /// <summary>
    /// Provides the logger of the configuration service.
    /// </summary>
    internal static class LogService
    {
        /// <summary>
        /// The logger of the configuration service.
        /// </summary>
        internal static log4net.ILog Logger = CalneVio.Services.Logging.PlatformLogService.GetLogger("CalneVio.Services.Configuration");
    }
}
