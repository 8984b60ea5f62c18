/*
 * Feeds device media items to a thumbnail cache loader on a background task. Prime pushes items
 * onto a concurrent stack, so the most recently primed items are handed over first. It records
 * each Id, and since that set is never cleared, a given item is pushed at most once for the life
 * of this fetcher. Start launches one long-running task that passes the whole stack and a
 * cancellation token to RefreshCache, and Stop cancels that token. A lock over the running and
 * disposed flags keeps Start, Stop and Dispose from interleaving.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torrora.Common.Utilities;
using Torrora.Media.Device;

namespace Torrora.Media.Source.Device
{
    public class DeviceThumbnailFetcher<T>
        : DisposableBase, IDeviceThumbnailFetcher where T : IMediaItem
    {
        private readonly HashSet<IMediaRef> _stackedIds;
        private readonly ThumbnailCacheLoader<T> _cacheLoader;
        private readonly ConcurrentStack<T> _items;
        private CancellationTokenSource _tokenSource;
        private bool _isDisposed;
        private bool _isRunning;
        private readonly object _isRunningLock = new object();

        public DeviceThumbnailFetcher(ThumbnailCacheLoader<T> cacheLoader)
        {
            _cacheLoader = cacheLoader;
            _items = new ConcurrentStack<T>();
            _stackedIds = new HashSet<IMediaRef>();
        }

        public void Prime(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                if (!_stackedIds.Contains(item.Id))
                {
                    _stackedIds.Add(item.Id);
                    _items.Push(item);
                }
            }
        }

        public void Start()
        {
            lock (_isRunningLock)
            {
                if (_isRunning || _isDisposed)
                {
                    // If we're disposed, we must not start a new thread
                    return;
                }

                _isRunning = true;

                // With an empty stack no task starts, yet the fetcher still counts as running, so
                // a later Start does nothing until Stop is called.
                if (_items.Count > 0)
                {
                    _tokenSource = new CancellationTokenSource();

                    Task.Factory.StartNew(() =>
                        {
                            // Read into a local because Stop may null the field before the task
                            // runs; in that case the refresh is skipped.
                            var tokenSource = _tokenSource;
                            if (tokenSource != null)
                            {
                                _cacheLoader.RefreshCache(_items, tokenSource.Token);
                            }
                        }, TaskCreationOptions.LongRunning);
                }
            }
        }

        public void Stop()
        {
            lock (_isRunningLock)
            {
                if (!_isRunning)
                {
                    return;
                }

                _isRunning = false;

                if (_tokenSource != null)
                {
                    _tokenSource.Cancel();
                    _tokenSource = null;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_isRunningLock)
                {
                    _isDisposed = true;
                }

                Stop();
            }

            base.Dispose(disposing);
        }
    }
}
