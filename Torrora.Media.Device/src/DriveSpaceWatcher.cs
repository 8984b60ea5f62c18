using System;
using System.IO;
using System.Threading;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;

namespace Torrora.Media.Device
{
    /// <summary>
    /// Watches a drive's media folder tree and raises DriveSpaceWatcherEvent once changes have settled,
    /// so the drive's free space is read again. The timer starts at dueTime (-1: only after a change)
    /// and each change moves it to period milliseconds later. Paused, changes are not reported.
    /// </summary>
    public class DriveSpaceWatcher : DisposableBase
    {
        private readonly IFolderPath _folder;
        private readonly int _dueTime;
        private readonly int _period;
        private FileSystemWatcher _watcher;
        private Timer _timer;

        public event EventHandler DriveSpaceWatcherEvent;

        public DriveSpaceWatcher(IFolderPath folder, int dueTime, int period)
        {
            _folder = folder;
            _dueTime = dueTime;
            _period = period;
        }

        public void CreateWatcher()
        {
            this.NotDisposed();
            _timer = new Timer(OnTimer, null, _dueTime, Timeout.Infinite);
            _watcher = new FileSystemWatcher(_folder.NativePath) { IncludeSubdirectories = true };
            _watcher.Changed += OnChanged;
            _watcher.Created += OnChanged;
            _watcher.Deleted += OnChanged;
            _watcher.Renamed += OnChanged;
        }

        public void Resume()
        {
            this.NotDisposed();
            _watcher.EnableRaisingEvents = true;
        }

        public void Pause()
        {
            this.NotDisposed();
            _watcher.EnableRaisingEvents = false;
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            _timer.Change(_period, Timeout.Infinite);
        }

        private void OnTimer(object state)
        {
            this.Raise(DriveSpaceWatcherEvent);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_watcher != null)
                {
                    _watcher.Dispose();
                }
                if (_timer != null)
                {
                    _timer.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
