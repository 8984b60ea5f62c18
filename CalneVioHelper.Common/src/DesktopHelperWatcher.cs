/*
 * Keeps a helper executable running. The constructor subscribes to a process watcher's Terminated
 * event and makes one launch attempt, and each termination triggers another attempt. An attempt
 * does nothing once the object is disposed or while a process with the watched name already
 * exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Torrora.Common.Utilities;
using CalneVio.Common.Utils;


namespace CalneVioHelper.Common
{
    /// <summary>
    /// 桌面助手监视窗口
    /// </summary>
    public partial class DesktopHelperWatcher : DisposableBase
    {
        public DesktopHelperWatcher()
            : base(null)
        {
            this._watcher = new ProcessWatcher(DesktopHelperProcessName);
            this._watcher.Terminated += OnDesktopHelperTerminated;

            StartDesktopHelper();
        }

        private void OnDesktopHelperTerminated(object sender, EventArgs e)
        {
            StartDesktopHelper();
        }

        /// <summary>
        /// 启动桌面助手应用程序
        /// </summary>
        private void StartDesktopHelper()
        {
            // Without this check, a termination arriving after disposal would start the process
            // again.
            if (IsDisposed)
                return;

            using (var processListGroup = ProcessHelper.GetProcessesByName(DesktopHelperProcessName))
            {
                if (processListGroup.Count == 0)
                {
                    var filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "CalneVioHelper.exe");
                    // The returned Process handle is released at once and not waited on.
                    using (Process.Start(filePath, "/dts")) { }
                }
            }
        }
    }
}
