/*
 * Checks LogFileCollector.CollectLogFiles, which packs matching files from each LogFileSource,
 * plus explicit extra files, into one zip. The temp folder holds a log written now, a log dated
 * two hours back, a non-log text file and an extra XML file. A second source points at a folder
 * that does not exist. Only the extra file and the fresh log must come out of the archive.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CalneVio.DiagnosticsReport.Model;
using Xunit;

namespace CalneVio.Tests.Helper
{
    public class DiagnosticsReportTests
    {
        [Fact]
        public void TheReportArchiveHoldsTheExtraFilesAndTheRecentLogsOfEachSource()
        {
            string folder = Path.Combine(Path.GetTempPath(), "DiagReport-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "Desktop.log"), "recent log");
                string old = Path.Combine(folder, "Old.log");
                File.WriteAllText(old, "old log");
                // With its write time two hours back, Old.log is expected to stay out of the
                // archive while Desktop.log, written just now, goes in.
                File.SetLastWriteTime(old, DateTime.Now.AddHours(-2));
                File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a log");
                string extra = Path.Combine(folder, "BugReport.xml");
                File.WriteAllText(extra, "<bugreport/>");
                string zip = Path.Combine(folder, "DesktopLogs.zip");

                // The source for the missing folder must not stop the collection, since the test
                // expects a zip to be produced.
                LogFileCollector.CollectLogFiles(
                    new[] { new LogFileSource(folder, "*.log", 60), new LogFileSource(Path.Combine(folder, "missing"), "*", 60) },
                    new[] { new FileInfo(extra) }, zip);

                string unpacked = Path.Combine(folder, "unpacked");
                ZipFile.ExtractToDirectory(zip, unpacked);
                // The parts are named ".\<file>": Windows makes that "/<file>", Mono keeps the backslash in the name.
                string[] parts = Directory.GetFiles(unpacked).Select(Path.GetFileName).Where(name => name != "[Content_Types].xml").OrderBy(name => name).ToArray();
                Assert.Equal(new[] { "BugReport.xml", "Desktop.log" }, parts.Select(name => name.Substring(name.LastIndexOf('\\') + 1)).ToArray());
                // After sorting, parts[1] is the Desktop.log entry, whatever prefix Mono left on
                // its name.
                Assert.Equal("recent log", File.ReadAllText(Path.Combine(unpacked, parts[1])));
            }
            finally
            {
                // The finally block removes the zip and its unpacked copy along with the folder,
                // even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }
    }
}
