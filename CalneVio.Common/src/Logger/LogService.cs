namespace CalneVio.Common.Logger
{
    using log4net;
    using CalneVio.Services.Logging;

    /// <summary>
    /// This part's own logger, named after the part.
    /// </summary>
    internal static class LogService
    {
        internal static ILog Logger = PlatformLogService.GetLogger("CalneVio.Common");
    }
}
