/*
 * Keeps one running free-space total across several network drive-space watchers and re-raises it
 * as a single event. The constructor seeds each watcher's last value and the sum, then subscribes;
 * Dispose unsubscribes from the same watchers.
 */
namespace Torrora.Common.Filesystem
{
    using System;
    using System.Collections.Generic;
    using Utilities;
    using Utilities.Events;

    public class UnifiedDriveSpaceWatcher : DisposableBase
    {
        private readonly object _freeSpaceLock = new object();

        /// <summary>
        /// Last free space reported per watcher; the keys also serve as the subscription list that
        /// Dispose walks.
        /// </summary>
        private readonly IDictionary<NetworkDriveSpaceWatcher, long> _lastFreeSpace;
        private          long                                        _totalFreeSpace;

        public event EventHandler<DriveSpaceEventArgs> FreeSpaceUpdated;

        public UnifiedDriveSpaceWatcher(IEnumerable<NetworkDriveSpaceWatcher> watchers)
        {
            _lastFreeSpace = new Dictionary<NetworkDriveSpaceWatcher, long>();
            foreach(var watcher in watchers)
            {
                var freeSpace = watcher.FreeSpace;
                // Dictionary.Add throws on a repeated watcher, so each watcher can appear only
                // once.
                _lastFreeSpace.Add(watcher, freeSpace);
                _totalFreeSpace += freeSpace;
                watcher.FreeSpaceUpdated += OnFreeSpaceUpdated;
            }
        }

        private void OnFreeSpaceUpdated(object sender, DriveSpaceEventArgs e)
        {
            var args = new DriveSpaceEventArgs();

            lock(_freeSpaceLock)
            {
                var watcher = (NetworkDriveSpaceWatcher)sender;
                // Applying the difference keeps the total current without re-summing: with a total
                // of 300, one watcher going from 100 to 80 gives 280.
                _totalFreeSpace      += e.FreeSpace - _lastFreeSpace[watcher];
                _lastFreeSpace[watcher] = e.FreeSpace;
                args.FreeSpace       = _totalFreeSpace;
            }
            // The event is raised after the lock is released, so handlers run without holding it.
            Eventer.Raise<DriveSpaceEventArgs, DriveSpaceEventArgs>(this, FreeSpaceUpdated, args);
            return;
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                foreach(var watcher in _lastFreeSpace.Keys)
                {
                    watcher.FreeSpaceUpdated -= OnFreeSpaceUpdated;
                }
            }
            base.Dispose (disposing);
            return;
        }
    }
}
