/*
 * Checks that loggers from PlatformLogService stamp each logged event with the numeric id given to
 * that one call, by catching the events in a MemoryAppender on one named logger and rendering them
 * with a pattern that prints the LogID property.
 */
using System.IO;
using System.Linq;
using CalneVio.Services.Logging;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using Xunit;

namespace CalneVio.Tests.Logging
{
    public class LogExtensionsTests
    {
        [Fact]
        public void EventIdIsWrittenIntoTheLogLineForThatCallOnly()
        {
            const string name = "CalneVio.Tests.LogExtensions";
            var appender = new MemoryAppender();
            appender.ActivateOptions();
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            var logger = (Logger)hierarchy.GetLogger(name);
            logger.AddAppender(appender);
            // Level.All keeps the custom UberDebug level from being filtered out.
            logger.Level = Level.All;
            // log4net treats an unconfigured hierarchy as disabled, so without this no event
            // reaches the appender.
            hierarchy.Configured = true;

            ILog log = PlatformLogService.GetLogger(name);
            log.Info(4711u, "copied");
            log.Info("plain");
            log.UberDebug(12u, "deep");
            log.Error(new System.InvalidOperationException("failed"), 4712u);

            var layout = new PatternLayout("%property{LogID} %level %message");
            layout.ActivateOptions();
            var lines = appender.GetEvents().Select(e =>
            {
                var writer = new StringWriter();
                layout.Format(writer, e);
                return writer.ToString();
            }).ToArray();
            // "0 INFO plain" shows that the 4711 of the call before did not stay on the logger.
            Assert.Equal(new[] { "4711 INFO copied", "0 INFO plain", "12 UBERDEBUG deep", "4712 ERROR System.InvalidOperationException: failed" }, lines);
        }
    }
}
