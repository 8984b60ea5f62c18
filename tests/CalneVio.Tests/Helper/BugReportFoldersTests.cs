using System.IO;
using System.Reflection;
using CalneVio.DiagnosticsReport.Model;
using CalneVio.Shell.Model;
using Xunit;
using ShellFolders = CalneVio.Common.Constants.ConstantFolders;

namespace CalneVio.Tests.Helper
{
    public class BugReportFoldersTests
    {
        private static object Constant(System.Type type, string name)
        {
            // Read without running the type initializer: the reporter's folders need Windows' special folders.
            return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).GetRawConstantValue();
        }

        [Fact]
        public void TheReportCollectsFromTheFoldersTheDesktopWritesTo_AndReadsTheDesktopsVersion()
        {
            // The Shell writes environment.xml, the screenshot, stacktrace.xml and the dump under
            // <AppData>\<company>\<product>, its logs under <LocalAppData>\<company>\<product>\Logs.
            foreach (string name in new[] { "WorkstationTorroraFolderName", "WorkstationProductFolderName", "LogFolderName" })
                Assert.Equal(Constant(typeof(ShellFolders), name), Constant(typeof(ConstantFolders), name));
            Assert.Equal(Path.GetFileName(typeof(DevicePasswordPrompter).Assembly.Location), BugReport.DesktopExe);
        }
    }
}
