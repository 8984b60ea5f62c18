/*
 * Checks that PlatformLogService.Initialize applies the log4net settings in the given config file
 * and sets their DesktopLogPath property from the folder and the desktop log name, so the Desktop
 * file appender writes TestDesktop.log in that folder.
 */
using System.IO;
using CalneVio.Services.Logging;
using CalneVio.Tests.Services;
using Torrora.Common.Filesystem;
using Xunit;

namespace CalneVio.Tests.Logging
{
    public class PlatformLogServiceTests
    {
        [Fact]
        public void InitializeWritesTheDesktopLogNamedInTheConfig()
        {
            string folder = TempFolderFileSystem.CreateFolder();
            string config = Path.Combine(folder, "CalneVio.exe.config");
            File.WriteAllText(config,
                "<log4net><appender name=\"Desktop\" type=\"log4net.Appender.FileAppender\">" +
                "<file type=\"log4net.Util.PatternString\" value=\"%property{DesktopLogPath}\" />" +
                "<layout type=\"log4net.Layout.PatternLayout\"><conversionPattern value=\"%level %message%newline\" /></layout>" +
                "</appender><logger name=\"CalneVio\"><level value=\"INFO\" /><appender-ref ref=\"Desktop\" /></logger></log4net>");

            PlatformLogService.Initialize(new FilePath(config), new FolderPath(folder), "TestDesktop", "TestUsage", "TestException");
            PlatformLogService.DefaultLogger.Info("desktop started");

            // The logger's INFO level lets the Info call through, and the layout writes the level,
            // a space and the message.
            Assert.Contains("INFO desktop started", File.ReadAllText(Path.Combine(folder, "TestDesktop.log")));
        }
    }
}
