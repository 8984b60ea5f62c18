/*
 * Debounces FileSystemWatcher events on a dedicated worker thread started in the constructor.
 * QueueChangeDeleteCreate and QueueRename enqueue under a lock and signal an AutoResetEvent. The
 * worker then waits until the queue count stops changing over one interval and moves the queue
 * into _workQueueAsList. It then calls the subclass's FilterThenSendNotifications, which reads
 * that list through PeekNextQueueAsArrayItem and GetNextQueueAsArrayItem and raises NotifyOfChange
 * through SendNotification. Dispose wakes the worker so it can leave its loop and close the
 * handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Runtime.CompilerServices;

using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;

namespace Torrora.Common.Filesystem
{
    public abstract class FolderWatcherChangeEventQueue<T> : DisposableBase where T : EventArgs
    {
        protected IFolderOwner _folderOwner;
        /// <summary>
        /// When false, each notification sent discards every other event still queued or listed, so
        /// the rest of a burst is dropped after the first notification.
        /// </summary>
        protected readonly bool _processAllEvents;
        private readonly object _queueLocker;
        private readonly Thread _qWorkerThread;
        /// <summary>
        /// Length of each quiet-period check; the two shorter constructors use 500 ms.
        /// </summary>
        private readonly int _requiredDownTimeMillis;
        private EventWaitHandle _waitHandleWork;
        protected readonly Queue<FileSystemEventArgs> _workQueue;
        private int _queueCounter;
        protected IList<FileSystemEventArgs> _workQueueAsList;

        protected FolderWatcherChangeEventQueue(IFolderOwner folderOwner) : this(folderOwner, false, 500)
        {
        }

        protected FolderWatcherChangeEventQueue(IFolderOwner folderOwner, bool processAllEvents) : this(folderOwner, processAllEvents, 500)
        {
        }

        protected FolderWatcherChangeEventQueue(IFolderOwner folderOwner, bool processAllEvents, int requiredDownTimeMillis)
        {
            _folderOwner = folderOwner;

            _processAllEvents = processAllEvents;
            _requiredDownTimeMillis = requiredDownTimeMillis;

            _queueCounter = 0;
            _workQueue = new Queue<FileSystemEventArgs>();
            _workQueueAsList = new List<FileSystemEventArgs>();
            // Created signalled, so the worker's first wait returns at once and makes one pass
            // even before anything is queued.
            _waitHandleWork = new AutoResetEvent(true);
            _queueLocker = new object();

            _qWorkerThread = new Thread(WorkerThread);
            // A Thread is a foreground thread unless IsBackground is set, so this one keeps the
            // process alive until Dispose ends its loop.
            _qWorkerThread.Start();
        }

        public event EventHandler<T> NotifyOfChange;

        public void QueueChangeDeleteCreate(object sender, FileSystemEventArgs args)
        {
            Validate.NotDisposed(this);
            lock (_queueLocker)
            {
                _workQueue.Enqueue(args);
            }

            // signal thread that there is an item in the queue
            _waitHandleWork.Set();
        }

        public void QueueRename(object sender, RenamedEventArgs args)
        {
            Validate.NotDisposed(this);
            // RenamedEventArgs derives from FileSystemEventArgs, so renames share the same queue
            // and ordering as other changes.
            QueueChangeDeleteCreate(sender, args);
        }

        protected abstract void FilterThenSendNotifications();

        protected void SendNotification(T fseArgs)
        {
            Eventer.Raise(this, NotifyOfChange, fseArgs);
            if (!_processAllEvents)
            {
                // _workQueue is cleared here under _queueLocker, like every other writer.
                lock (_queueLocker)
                {
                    _workQueue.Clear();
                }
                _workQueueAsList = new FileSystemEventArgs[] { };
            }
        }

        /// <summary>
        /// Returns null on an empty list instead of throwing, so callers can loop until null.
        /// </summary>
        protected FileSystemEventArgs GetNextQueueAsArrayItem()
        {
            var nextEvent = PeekNextQueueAsArrayItem();
            if (nextEvent != null)
                _workQueueAsList.RemoveAt(0);

            return nextEvent;
        }

        protected FileSystemEventArgs PeekNextQueueAsArrayItem()
        {
            if (_workQueueAsList.Count <= 0)
                return null;

            return _workQueueAsList[0];
        }

        protected override void Dispose(bool disposing)
        {
            // The base disposal runs first so IsDisposed is already true when the handle is set;
            // the worker then returns from WaitOne, skips processing, leaves its loop and closes
            // the handle itself.
            base.Dispose(disposing);

            if (disposing)
            {
                _waitHandleWork.Set();
                _folderOwner = null;
            }
        }

        private void WorkerThread()
        {
            while (!IsDisposed)
            {
                _waitHandleWork.WaitOne();
                if (!IsDisposed)
                {
                    WaitForQueueToStabilize();
                    MoveQueueToList();
                    FilterThenSendNotifications();
                }
            }

            _waitHandleWork.Close();
            _waitHandleWork = null;
        }

        private void WaitForQueueToStabilize()
        {
            // Each check sleeps one interval. With the default 500 ms and three queued events, one
            // quiet interval ends the wait after 500 ms, while a fourth event arriving during the
            // sleep adds another 500 ms round.
            while (!QueueIsStable())
            {
                // wait while queue is being changed
            }
        }

        private bool QueueIsStable()
        {
            _queueCounter = _workQueue.Count;
            Thread.Sleep(_requiredDownTimeMillis);
            // Wait until queue is stable
            return _queueCounter == _workQueue.Count;
        }

        private void MoveQueueToList()
        {
            lock (_queueLocker)
            {
                // The snapshot and clear happen under the lock, so an event enqueued concurrently
                // lands either in this batch or in the next one and is not lost between them.
                _workQueueAsList = new List<FileSystemEventArgs>(_workQueue.ToArray());
                _workQueue.Clear();
            }
        }
    }

    internal class FolderWatcherEventQueueException : Exception
    {
        internal FolderWatcherEventQueueException(string message) : base(message)
        {
        }
    }
}
