/*
 * Concrete scheduler that keeps all base behaviour and logs under the ID "Desktop".
 */
using log4net;

namespace CalneVio.Services.Common.Scheduler
{
    public class DesktopWorkScheduler : WorkScheduler
    {
        public DesktopWorkScheduler(ILog logger)
            : base(logger, "Desktop")
        {
        }
    }
}
