using log4net;

namespace CalneVio.Services.Logging
{
    /// <summary>
    /// The logger of the services namespace, named after it; used by callers that alias this class.
    /// </summary>
    public static class LogService
    {
        public static ILog Logger = PlatformLogService.GetLogger(typeof(LogService).Namespace);
    }
}
