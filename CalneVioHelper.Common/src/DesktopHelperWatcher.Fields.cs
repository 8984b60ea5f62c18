/*
 * Keeps the helper's process name and the process watcher used with it, and disposes the watcher
 * when the object is disposed explicitly.
 */
using Torrora.Common.Utilities;

namespace CalneVioHelper.Common
{
    public partial class DesktopHelperWatcher
    {
        /// <summary>Process name of CalneVioHelper.exe, as ProcessWatcher and GetProcessesByName compare it.</summary>
        private const string DesktopHelperProcessName = "CalneVioHelper";

        private readonly ProcessWatcher _watcher;

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                _watcher.Dispose();
            }
            base.Dispose(isDisposing);
        }
    }
}
