/*
 * Queues file info update events and re-raises them as InfoUpdatedEvent once a controller with a
 * proxy is present. Adding can happen from any thread. Processing copies and clears the queue
 * inside the lock, then raises the events outside it, so handlers never run while the lock is
 * held. Updates stay queued while the controller or proxy is null, and disposing discards them.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Media.FileSystem;
using Torrora.Media.Sync.SyncControllers;

namespace Torrora.Media.Sync
{
    public class VideoInfoUpdater : DisposableBase, IFileItemInfoUpdater
    {
        /// <summary>
        /// Contains a list of VideoInfoUpdates that need to be propogated down to the SyncController
        /// in a thread safe manner.
        /// </summary>
        private readonly List<FileItemInfoUpdatedEventArgs> _videoInfoUpdates;
        /// <summary>
        /// Guards every read and write of _videoInfoUpdates.
        /// </summary>
        private readonly object _videoInfoUpdatesLocker = new object();
        public event EventHandler<FileItemInfoUpdatedEventArgs> InfoUpdatedEvent;

        internal VideoInfoUpdater()
        {
            _videoInfoUpdates = new List<FileItemInfoUpdatedEventArgs>();
        }

        public void AddInfoUpdate(FileItemInfoUpdatedEventArgs e)
        {
            lock (_videoInfoUpdatesLocker)
            {
                _videoInfoUpdates.Add(e);
            }
        }

        public void ProcessInfoUpdates(ISyncController controller)
        {
            // An early return here leaves queued updates in place for a later call.
            if (controller == null)
            {
                return;
            }

            var proxy = controller.Proxy;
            if (proxy == null)
            {
                return;
            }

            IList<FileItemInfoUpdatedEventArgs> videoInfoUpdates;

            lock (_videoInfoUpdatesLocker)
            {
                // Copying the list and then clearing it lets new updates be added while the copy
                // is raised.
                videoInfoUpdates = new List<FileItemInfoUpdatedEventArgs>(_videoInfoUpdates);
                _videoInfoUpdates.Clear();
            }

            foreach (var videoInfoUpdate in videoInfoUpdates)
            {
                // Events are raised in the order they were added.
                Eventer.Raise(this, InfoUpdatedEvent, videoInfoUpdate);
            }       
        }

        /// <summary>
        /// The flag value to distinguish between a disposing call vs. a non-disposing
        /// call from DisposeImpl
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Pending updates are dropped and never raised.
                lock (_videoInfoUpdatesLocker)
                {
                    _videoInfoUpdates.Clear();
                }
            }

            base.Dispose(disposing);
        }
    }
}
