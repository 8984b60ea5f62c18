/*
 * Holds one shared log4net logger for this assembly. The logger is created once, when the class is
 * first used.
 */
using CalneVio.Services.Device;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.Logging;
using log4net;

namespace CalneVio.Services.DeviceManager
{
    internal static class LogService
    {
        internal static ILog Logger = PlatformLogService.GetLogger("CalneVio.Services.DeviceManager");
    }
}
