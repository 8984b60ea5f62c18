/*
 * Queues media items for thumbnail loading and hands them one at a time to a consumer that calls
 * Take, dropping items that leave the view before they load. Requests record the item's id in a
 * pending set and push a wrapper onto a blocking collection; Take skips any wrapper whose id is no
 * longer pending. Started is raised when a request arrives while idle, and Stopped only after the
 * queue has stayed empty for StopLoadingInterval. _addingLock guards the running, stop-pending and
 * disposed flags, and events raised under it run with that lock held.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Media.FileSystem;
using Torrora.Media.Source.DesktopThumbnailDb;
using Torrora.Media.Music;
using System.Timers;
using System.Threading.Tasks;
using System.Linq;
using Timer = System.Timers.Timer;

namespace Torrora.Media.Source
{
    public class ThumbnailLoaderClient : DisposableBase, IThumbnailLoaderClient, IThumbnailAccess
    {
        #region Events

        private event EventHandler ThumbnailRequestsStartedInternal;

        /// <summary>
        /// Subscribing while loading is already running invokes the new handler at once, so a late
        /// subscriber still learns loading has started.
        /// </summary>
        public event EventHandler ThumbnailRequestsStarted
        {
            add
            {
                lock (_addingLock)
                {
                    ThumbnailRequestsStartedInternal += value;
                    if (_isRunning)
                    {
                        value(this, null);
                    }
                }
            }
            remove
            {
                ThumbnailRequestsStartedInternal -= value;
            }
        }

        public event EventHandler ThumbnailRequestsStopped;

        #endregion

        #region Constants

        // The time it takes after we've received a request to stop loading, 
        // to actually stop the loading. Beyond this time we don't raise load requests.
        private const int StopLoadingInterval = 10000;

        #endregion

        #region Private Fields

        private readonly BlockingCollection<MediaItemWrapper> _priorityCollection;
        private readonly Timer _stopLoadingTimer;
        private bool _isRunning;
        private bool _isStopPending;
        private bool _isDisposed;

        private readonly object _addingLock = new object();

        //List of thumbnails we have requested to load
        private readonly HashSet<IMediaRef> _pendingItemsToLoad = new HashSet<IMediaRef>();
        private readonly object _removingLock = new object();

        private readonly object _loadItemsInViewLock = new object();
        private readonly object _loadItemsCancelTokensLock = new object();
        #endregion

        #region Init

        public ThumbnailLoaderClient()
        {
            Thumbnails = new ThumbnailCache();
            _priorityCollection = new BlockingCollection<MediaItemWrapper>();
            _stopLoadingTimer = new Timer();
            _stopLoadingTimer.Interval = StopLoadingInterval;
            _stopLoadingTimer.Elapsed += OnStopLoadingTimerElapsed;
            _loadItemsCancelTokens = new HashSet<CancellationTokenSource>();
            _previousItemsInView = new HashSet<IMediaItem>();
            _itemsNotLoaded = new HashSet<IMediaItem>();
        }

        #endregion

        #region IDeviceThumbnailFetcher Members

        public IThumbnailCache Thumbnails { get; private set; }

        /// <summary>
        /// A duplicate request adds a second wrapper but keeps one pending id, so the first Take
        /// consumes the id and later copies are skipped.
        /// </summary>
        public void QueueThumbnailToLoad(IMediaItem item)
        {
            lock (_removingLock)
            {
                if (!_pendingItemsToLoad.Contains(item.Id))
                {
                    _pendingItemsToLoad.Add(item.Id);
                }
            }

            lock (_addingLock)
            {
                if (_isDisposed) { return; }

                if (!_isRunning)
                {
                    Eventer.Raise(this, ThumbnailRequestsStartedInternal);
                }
                // A request inside the 10 s stop window cancels the countdown, so no Stopped event
                // is raised and the client keeps running.
                if (_isStopPending)
                {
                    _stopLoadingTimer.Stop();
                    _isStopPending = false;
                }

                _isRunning = true;
            }

            _priorityCollection.Add(new MediaItemWrapper(item));
        }
        #endregion

        #region Events

        private HashSet<IMediaItem> _previousItemsInView;
        private HashSet<IMediaItem> _itemsNotLoaded;
        private readonly HashSet<CancellationTokenSource> _loadItemsCancelTokens;

        public void UpdateThumbnailsInView(IList<IMediaItem> items)
        {
            // Each call cancels the tokens of all earlier calls still in progress, so only the
            // newest view keeps queueing.
            var currentToken = new CancellationTokenSource();

            lock (_loadItemsCancelTokensLock)
            {
                foreach (var token in _loadItemsCancelTokens)
                {
                    token.Cancel();
                }
                _loadItemsCancelTokens.Add(currentToken);
            }

            lock (_addingLock)
            {
                if (_isDisposed) { return; }
            }
            
            //This calculation might take a while. Do it on a different thread
            var task = Task.Factory.StartNew(() =>
            {
                IList<IMediaItem> itemsInView;

                // The task is not awaited, so the method returns before anything is queued; this
                // lock serializes the tasks so each sees the view left by the previous one.
                lock (_loadItemsInViewLock)
                {
                    itemsInView = ChangeItemsInView(items, _itemsNotLoaded);
                    _itemsNotLoaded = new HashSet<IMediaItem>();

                    foreach (var currentItem in itemsInView)
                    {
                        // Once a newer view has arrived, the rest of this list goes to
                        // _itemsNotLoaded, and the next call returns those items again if they are
                        // still in view.
                        if (currentToken.IsCancellationRequested)
                        {
                            _itemsNotLoaded.Add(currentItem);
                        }
                        else
                        {
                            QueueThumbnailToLoad(currentItem);
                        }
                    }
                }

                lock (_loadItemsCancelTokensLock)
                {
                    _loadItemsCancelTokens.Remove(currentToken);
                }
            });
        }

        // returns the list of items which are new in the view or were not loaded before
        public IList<IMediaItem> ChangeItemsInView(IList<IMediaItem> currentItemsInView, HashSet<IMediaItem> itemsNotLoaded)
        {
            // Example: previous view {A, B, C}, itemsNotLoaded {C}, current view [B, C, D] gives
            // [C, D]. A is left over, so its pending id is removed and any queued wrapper for A is
            // skipped by Take.
            var newItemsInView = new List<IMediaItem>();

            // This is the same set, not a copy, so the removals below change _previousItemsInView
            // until it is replaced at the end.
            var tempPreviousItemsInView = _previousItemsInView;
            foreach (var currentItem in currentItemsInView)
            {
                if (!_previousItemsInView.Contains(currentItem) || itemsNotLoaded.Contains(currentItem))
                {
                    newItemsInView.Add(currentItem);
                }
                tempPreviousItemsInView.Remove(currentItem);
            }

            lock (_removingLock)
            {
                foreach (var lastItemId in tempPreviousItemsInView)
                {
                    _pendingItemsToLoad.Remove(lastItemId.Id);
                }
            }
            _previousItemsInView = new HashSet<IMediaItem>(currentItemsInView);

            return newItemsInView;
        }

        #endregion

        /// <summary>
        /// Returns a still-pending item through item, or null when the token is cancelled, the
        /// collection is completed or disposed, the client is disposed, or only wrappers for
        /// dropped items remained.
        /// </summary>
        public void Take(out IMediaItem item, CancellationToken token)
        {
            item = null;
            MediaItemWrapper wrapper;

            while (item == null && !IsDisposed)
            {
                try
                {
                    wrapper = _priorityCollection.Take(token);
                }
                catch (Exception)
                {
                    return;
                }
                
                lock (_addingLock)
                {
                    if (_isDisposed) { return; }
                }
                
                lock (_removingLock)
                {
                    if (!_pendingItemsToLoad.Contains(wrapper.Item.Id))
                    {
                        // A skipped wrapper with nothing behind it ends the loop with a null item,
                        // so the idle check below still runs.
                        if (_priorityCollection.Count == 0)
                        {
                            break;
                        }
                        continue;
                    }
                    
                    _pendingItemsToLoad.Remove(wrapper.Item.Id);

                    item = wrapper.Item;

                    wrapper.Dispose();
                }
            }

            StopRunningWhenIdle();
        }

        /// <summary>
        /// An empty queue starts the 10 s countdown; Stopped follows only if no request arrives
        /// before the timer fires.
        /// </summary>
        private void StopRunningWhenIdle()
        {
            lock (_addingLock)
            {
                if(_isDisposed){ return; }

                if (_priorityCollection.Count == 0)
                {
                    _isStopPending = true;
                    _stopLoadingTimer.Start();
                }
            }
        }

        private void OnStopLoadingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The flag is rechecked because a request may have cancelled the stop after the timer
            // fired; stopping the timer keeps it from firing again.
            lock (_addingLock)
            {
                if (_isStopPending)
                {
                    _isRunning = false;
                    _isStopPending = false;
                    _stopLoadingTimer.Stop();
                    Eventer.Raise(this, ThumbnailRequestsStopped);
                }
            }
        }

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_addingLock)
                {
                    // Marking disposed stops further queueing and makes Take return; a running
                    // client is stopped at once, raising Stopped synchronously with null event
                    // args.
                    _isDisposed = true;
                    if (_isRunning)
                    {
                        _isStopPending = true;
                        OnStopLoadingTimerElapsed(this, null);
                    }
                }
                // Completing adding releases Take calls blocked on an empty queue, which then end
                // with a null item.
                _priorityCollection.CompleteAdding();
                _priorityCollection.Dispose();
                Thumbnails.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Queue entry for one item; disposing it clears the reference once Take has handed the
        /// item out.
        /// </summary>
        private class MediaItemWrapper : DisposableBase
        {
            public MediaItemWrapper(IMediaItem item)
            {
                Item = item;
            }

            public IMediaItem Item { get; private set; }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    Item = null;
                }
                base.Dispose(disposing);
            }
        }
    }
}
