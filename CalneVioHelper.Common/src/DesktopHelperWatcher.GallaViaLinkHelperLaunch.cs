/*
 * Keeps the desktop helper process running. The constructor subscribes to a process watcher's
 * termination event and then makes a first launch attempt, and each later termination makes
 * another attempt. An attempt looks for running processes with the helper's name and starts the
 * executable from the entry assembly's folder only when none exist. Once this object is disposed,
 * attempts return at once.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Torrora.Common.Utilities;
using CalneVio.Common.Utils;

namespace CalneVioHelper.Common
{
    public partial class DesktopHelperWatcher : DisposableBase
    {
        public DesktopHelperWatcher()
        {
            _watcher = ProcessWatcher.ProcessWatcherForApp(DesktopHelperProcessName);
            // The handler is attached before the first launch, so a termination right after that
            // launch still triggers a restart.
            _watcher.Terminated += OnDesktopHelperTerminated;

            StartDesktopHelper();
        }

        private void OnDesktopHelperTerminated(object sender, EventArgs e)
        {
            StartDesktopHelper();
        }

        private void StartDesktopHelper()
        {
            // when the process watcher is disposing it will alert even though the process itself hasn't closed
            if (IsDisposed)
                return;
            
            var processes = ProcessHelper.GetProcessesByName(DesktopHelperProcessName);
            try
            {
                // The name check stops the constructor and the restart handler from starting a
                // second copy while one is running.
                if (processes.Count == 0)
                {
                    string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    string processPath = Path.Combine(path, "GallaViaLink.Helper.exe");
                    // Only the handle is released here; the process keeps running and the watcher
                    // detects its exit.
                    var process = Process.Start(processPath, "/dts");
                    if (process != null)
                        process.Dispose();

                }
            }
            finally
            {
                // The process collection is released even when the start throws.
                if(processes != null)
                    processes.Dispose();
            }

        }
    }
}
