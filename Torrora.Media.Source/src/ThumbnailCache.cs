/*
 * Keeps a single Thumbnail per media ref, created on first lookup and never removed, and unloads
 * the bitmaps that have gone longest without a lookup. The indexer records a touch time only for
 * loaded thumbnails. A timer runs cleanup every 90 seconds on a thread-pool thread, so all access
 * to both dictionaries goes through one lock. The load delegate set through DirectLoadFunction
 * reaches every thumbnail through GetThumbnailFromDbCache and returns null until it is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using Torrora.Common.Utilities;

namespace Torrora.Media.Source
{
    public class ThumbnailCache : DisposableBase, IThumbnailCache
    {
        private const int InitialThumbKeepInMemoryCount = 40;
        private const int ThumbnailCleanupPeriod = 90 * 1000;
        private const int ThumbnailCleanupThreshold = 128;

        private readonly Dictionary<IMediaRef, IThumbnail> _thumbnails;
        private readonly Dictionary<IMediaRef, long> _touchTimes;
        private readonly Timer _cleanupTimer;
        private readonly object _thumbnailsLock = new object();

        private Func<IMediaRef, MemoryStream> _getThumbnailFromDbCache;

        public ThumbnailCache()
        {
            _thumbnails = new Dictionary<IMediaRef, IThumbnail>();
            _touchTimes = new Dictionary<IMediaRef, long>();

            _cleanupTimer = new Timer
                {
                    Interval = ThumbnailCleanupPeriod
                };
            _cleanupTimer.Elapsed += OnPerformCleanup;
            _cleanupTimer.Start();
        }

        private void OnPerformCleanup(object sender, ElapsedEventArgs e)
        {
            IEnumerable<KeyValuePair<IMediaRef, long>> sortedToKeep;
            int numThumbnailsInMemory;
            lock (_thumbnailsLock)
            {
                numThumbnailsInMemory = _touchTimes.Count;
                if (numThumbnailsInMemory <= ThumbnailCleanupThreshold) // don't bother cleaning up until this threshold is reached
                {
                    return;
                }

                // The copy is needed because OrderBy is evaluated lazily in the loop below,
                // outside the lock, oldest touch first.
                var touchTimesCopyAsReadOnly = new Dictionary<IMediaRef, long>(_touchTimes);
                sortedToKeep = touchTimesCopyAsReadOnly.OrderBy(index => index.Value);
            }

            int j = 0;
            foreach (var entry in sortedToKeep)
            {
                // Nothing is cleared below 256 touched thumbnails; at N of 256 or more, the oldest
                // N-255 are cleared. For example, 300 touched gives a bound of 300-256 = 44, so j
                // runs 0 through 44 and the 45 oldest are cleared, leaving 255.
                if (j++ > numThumbnailsInMemory - ThumbnailCleanupThreshold * 2)
                {
                    break;
                }

                lock (_thumbnailsLock)
                {
                    var id = entry.Key;
                    var touchTime = entry.Value;
                    // Skips entries looked up again since the copy was taken, because their touch
                    // time has changed.
                    if (_touchTimes[id] == touchTime)
                    {
                        // A pinned loaded thumbnail ignores this, but its touch time is still
                        // dropped until the next lookup.
                        _thumbnails[id].Set(null);
                        _touchTimes.Remove(id);
                    }
                }
            }
        }

        /// <summary>
        /// Indexer to get the Thumbnail for a media file, the file need not be in the library as yet.
        /// </summary>
        /// <param name="id">
        /// The <c>MediaFileRef</c> for the file.
        /// </param>
        /// <returns>
        /// The <c>Thumbnail</c> for the file.  The file is simply retrieved from cache rather than calculated from disk, if not found
        /// a default <c>Thumbnail</c> is supplied for the appropriate media type.
        /// </returns>
        /// <remarks>
        /// This method is not thread safe, use <c>IThumbnailQueueConsumer.GetThumbnail</c>.
        /// </remarks>
        public IThumbnail this[IMediaRef id]
        {
            get
            {
                lock (_thumbnailsLock)
                {
                    if (!_thumbnails.ContainsKey(id))
                    {
                        // Because entries are never removed, only the first 40 refs ever requested
                        // are pinned in memory.
                        var keepInMemory = _thumbnails.Count < InitialThumbKeepInMemoryCount;
                        // The method rather than the field is passed, so a load delegate set later
                        // also reaches existing thumbnails.
                        _thumbnails.Add(id, new Thumbnail(id, GetThumbnailFromDbCache) { KeepInMemory = keepInMemory });
                    }

                    if (_thumbnails[id].IsLoaded)
                    {
                        _touchTimes[id] = DateTime.Now.Ticks;
                    }

                    return _thumbnails[id];
                }
            }
        }

        public Func<IMediaRef, MemoryStream> DirectLoadFunction
        {
            set { _getThumbnailFromDbCache = value; }
        }

        private MemoryStream GetThumbnailFromDbCache(IMediaRef id)
        {
            var getThumbnailFromDbCache = _getThumbnailFromDbCache;
            return getThumbnailFromDbCache != null
                       ? getThumbnailFromDbCache(id)
                       : null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cleanupTimer.Stop();
                _cleanupTimer.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
