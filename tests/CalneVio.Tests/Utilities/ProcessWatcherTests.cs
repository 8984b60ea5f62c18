using System;
using System.Diagnostics;
using System.IO;
using Torrora.Common.Utilities;
using Xunit;

namespace CalneVio.Tests.Utilities
{
    public class ProcessWatcherTests
    {
        // A new watcher scans the process list at once, which updates every watcher.
        private static void Rescan()
        {
            new ProcessWatcher("rescan" + Guid.NewGuid().ToString("N")).Dispose();
        }

        [Fact]
        public void SeesAProcessStartAndEnd()
        {
            // Under Mono, GetProcesses gives ids and ProcessName is read later, so any process on
            // the machine that exits in between makes a scan throw (on Windows the names come with
            // the snapshot). Such a run is repeated with new names.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    WatchOnce();
                    return;
                }
                catch (InvalidOperationException e) when (attempt < 3 && e.Message.Contains("has exited"))
                {
                }
            }
        }

        private static void WatchOnce()
        {
            // A uniquely named copy of sleep, so no other process on the machine shares its name.
            string exe = Path.Combine(Path.GetTempPath(), "pw" + Guid.NewGuid().ToString("N").Substring(0, 8));
            File.Copy("/bin/sleep", exe);
            int started = 0, terminated = 0;
            try
            {
                using (var watcher = new ProcessWatcher(Path.GetFileName(exe).ToUpperInvariant() + ".exe"))
                {
                    watcher.Started += (s, e) => started++;
                    watcher.Terminated += (s, e) => terminated++;
                    Assert.False(watcher.IsRunning);

                    using (Process process = Process.Start(exe, "30"))
                    {
                        try
                        {
                            Rescan();
                            Assert.True(watcher.IsRunning);
                        }
                        finally
                        {
                            process.Kill();
                            process.WaitForExit();
                        }
                    }

                    Rescan();
                    Assert.False(watcher.IsRunning);
                }
            }
            finally
            {
                File.Delete(exe);
            }

            Assert.Equal(1, started);
            Assert.Equal(1, terminated);
        }
    }
}
