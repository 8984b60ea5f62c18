/*
 * Keeps a thumbnail database in step with media items. Each item is loaded from the database
 * session when an unexpired record exists; otherwise the subclass's service call generates it. A
 * priority run, started by the client's ThumbnailRequestsStarted event, uses two long-running
 * workers that take queued items and hand the images straight to the client. RefreshCache drains a
 * stack and pauses while a priority run is active. Generated records are saved in batches, and all
 * session access goes through _sessionLock. MarkRemoved and ReclaimRemoved pair a removed item
 * with a re-added item of the same signature so that the thumbnail is reused.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.Source.DesktopThumbnailDb;

namespace Torrora.Media.Source
{
    public abstract class ThumbnailCacheLoader<T> : DisposableBase, IThumbnailCacheLoader<T> where T : IMediaItem
    {
        #region Members
        /// <summary>
        /// RefreshCache saves once more than 20 records are pending, so a full batch holds 21.
        /// </summary>
        private const int RefreshCacheThreshold = 20;

        /// <summary>
        /// Guards every call into the database session and both signature dictionaries.
        /// </summary>
        private readonly object _sessionLock = new object();
        /// <summary>
        /// Makes starting a priority run and disposal exclusive, so no run starts once disposal is
        /// requested.
        /// </summary>
        private readonly object _isDisposingLock = new object();

        protected readonly IThumbnailService _thumbnailService;
        protected readonly IThumbnailLoaderClient _thumbnailClient;
        protected readonly IThumbnailDatabaseSession _thumbnailDatabaseSession;
        protected readonly IMediaLibrary _mediaLibrary;

        /// <summary>
        /// Null before the first run and left set after a run ends.
        /// </summary>
        private Task _loadPriorityThumbnailTask;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Removed items that still have a cached thumbnail, keyed by signature, waiting for a
        /// re-add with the same signature.
        /// </summary>
        private readonly IDictionary<IMatchSignature, IMediaRef> _removedItems;
        /// <summary>
        /// Re-added items that have no thumbnail, keyed by signature, waiting for a removal with
        /// the same signature.
        /// </summary>
        private readonly IDictionary<IMatchSignature, IMediaRef> _reclaimCandidates;
        #endregion

        #region Constructor
        protected ThumbnailCacheLoader(IThumbnailService thumbnailService, IThumbnailDatabaseSession thumbnailDatabaseSession,
                                       IThumbnailLoaderClient thumbnailLoaderClient, IMediaLibrary mediaLibrary)
        {
            _thumbnailService = thumbnailService;
            _thumbnailClient = thumbnailLoaderClient;
            _thumbnailDatabaseSession = thumbnailDatabaseSession;
            _mediaLibrary = mediaLibrary;

            _removedItems = new Dictionary<IMatchSignature, IMediaRef>();
            _reclaimCandidates = new Dictionary<IMatchSignature, IMediaRef>();
            RegisteredDirectLoad();
            SubscribeToEvents();
        }

        private void RegisteredDirectLoad()
        {
            // The client's cache must be a ThumbnailCache or the cast throws; its direct loads
            // then read the database without expiry checks or generation.
            var cache = (ThumbnailCache) _thumbnailClient.Thumbnails;
            cache.DirectLoadFunction = LoadFromCacheIgnoreExpiry;
        }
        #endregion

        #region Public Methods
        public void ForceAdd(T item, MemoryStream thumbnail)
        {
            // The client's loaded state is not checked, so the given image is always turned into a
            // record and saved.
            IThumbnailRecord retVal = CreateThumbnailRecord(item, thumbnail);
            SaveThumbnails(new[] { retVal });
        }

        public void ForceCopy(T sourceItem, T destinationItem)
        {
            IThumbnailRecord retVal = null;
            // Copying an item's thumbnail onto the same id would change nothing.
            if (sourceItem.Id.Equals(destinationItem.Id))
            {
                return;
            }

            lock (_sessionLock)
            {
                if (_thumbnailDatabaseSession.DoesCachedThumbnailExist(sourceItem.Id.AsInt64))
                {
                    DateTime lastModifiedTime = GetLastModifiedTime(sourceItem);
                    bool fromCache;
                    // The out flag is ignored, so the stored image is copied even when the session
                    // reports it as out of date; the save happens after the lock is released.
                    retVal = _thumbnailDatabaseSession.GetThumbnail(sourceItem.Id.AsInt64, lastModifiedTime, out fromCache);
                }
            }
            if (retVal != null)
            {
                ForceAdd(destinationItem, new MemoryStream(retVal.Thumbnail));
            }
        }

        public void MarkRemoved(IMatchSignature signature, IMediaRef itemId)
        {
            lock (_sessionLock)
            {
                // A removed item with no cached thumbnail has nothing to hand on, so it is not
                // recorded.
                if (!_thumbnailDatabaseSession.DoesCachedThumbnailExist(itemId.AsInt64))
                {
                    return;
                }

                IMediaRef candidate;
                // The re-add may come first. For example, ReclaimRemoved(S, B) on an uncached B
                // stores B under S; then MarkRemoved(S, A) on a cached A calls
                // TryReuseThumbnail(A, B) and drops S.
                if (_reclaimCandidates.TryGetValue(signature, out candidate))
                {
                    // Reuse is skipped when the candidate is the same item or already has a
                    // thumbnail, but the entry is removed either way.
                    if (!itemId.Equals(candidate) && !_thumbnailDatabaseSession.DoesCachedThumbnailExist(candidate.AsInt64))
                    {
                        _thumbnailDatabaseSession.TryReuseThumbnail(itemId.AsInt64, candidate.AsInt64);
                    }
                    _reclaimCandidates.Remove(signature);
                }
                else
                {
                    // A later removal with the same signature replaces the earlier one.
                    _removedItems[signature] = itemId;
                }
            }
        }

        public void ReclaimRemoved(IMatchSignature signature, IMediaRef itemId)
        {
            lock (_sessionLock)
            {
                // An item that already has a thumbnail needs nothing reclaimed.
                if (_thumbnailDatabaseSession.DoesCachedThumbnailExist(itemId.AsInt64))
                {
                    return;
                }

                IMediaRef reclaimed;
                if (_removedItems.TryGetValue(signature, out reclaimed))
                {
                    // The argument order is removed item first, then new item, as in MarkRemoved.
                    _thumbnailDatabaseSession.TryReuseThumbnail(reclaimed.AsInt64, itemId.AsInt64);
                    _removedItems.Remove(signature);
                }
                else
                {
                    _reclaimCandidates[signature] = itemId;
                }
            }
        }

        public void RefreshCache(ConcurrentStack<T> items, CancellationToken cancellationToken)
        {
            
            var thumbnailsToSave = new Dictionary<IMediaRef, IThumbnailRecord>();

            T mediaItem;
            while (items.TryPop(out mediaItem))
            {
                // Blocks before each item while a priority run is active; a cancellation request
                // ends the wait early.
                WaitForPriorityTask(cancellationToken);

                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                
                LoadThumbnail(mediaItem, thumbnailsToSave);
                // A batch is written when it grows past the threshold; whatever is left is saved
                // after the loop, even after cancellation.
                if (thumbnailsToSave.Count > RefreshCacheThreshold)
                {
                    SaveThumbnails(thumbnailsToSave.Values);
                    thumbnailsToSave.Clear();
                }
            }

            // Save anything left over
            SaveThumbnails(thumbnailsToSave.Values);    
        }
        #endregion

        #region Non-Public Methods
        #region Loading of thumbnails
        /// <summary>
        /// Returns null for items the client already has loaded. Only freshly generated images are
        /// queued for saving, and a later entry for the same id replaces an earlier one.
        /// </summary>
        private MemoryStream LoadThumbnail(T mediaItem, IDictionary<IMediaRef, IThumbnailRecord> thumbnailsToSave)
        {
            MemoryStream retVal = null;

            if (!_thumbnailClient.Thumbnails[mediaItem.Id].IsLoaded)
            {
                bool isLoadedFromSource;
                retVal = LoadThumbnail(mediaItem, out isLoadedFromSource);
                if (retVal != null)
                {
                    if (isLoadedFromSource)
                    {
                        thumbnailsToSave[mediaItem.Id] = CreateThumbnailRecord(mediaItem, retVal);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the cached image when a record exists and the session reports it unexpired for
        /// the item's modification time; otherwise it generates one and sets isLoadedFromSource. An
        /// unexpired lookup that yields a null record returns null without generating.
        /// </summary>
        private MemoryStream LoadThumbnail(T item, out bool isLoadedFromSource)
        {
            MemoryStream retVal;
            isLoadedFromSource = false;

            long id = item.Id.AsInt64;

            // Generation runs after this lock is released, so other session calls are not held up
            // by the service.
            lock (_sessionLock)
            {
                if (_thumbnailDatabaseSession.DoesCachedThumbnailExist(id))
                {
                    DateTime lastModifiedTime = GetLastModifiedTime(item);
                    bool hasExpired;
                    IThumbnailRecord thumbnailRecord = _thumbnailDatabaseSession.GetThumbnail(id, lastModifiedTime,
                                                                                              out hasExpired);
                    if(!hasExpired)
                    {
                        retVal = thumbnailRecord == null ? null : new MemoryStream(thumbnailRecord.Thumbnail);
                        return retVal;
                    }
                }
            }

            isLoadedFromSource = true;
            retVal = GetSourceThumbnail(item);

            return retVal;
        }
        #endregion

        #region Various
        private void WaitForPriorityTask(CancellationToken cancellationToken)
        {
            // The field is read once into a local because the start handler can replace it from
            // another thread.
            Task priorityTask = _loadPriorityThumbnailTask;
            if (priorityTask != null)
            {
                try
                {
                    // The wait only ends the blocking; cancellation is acted on by RefreshCache's
                    // own check.
                    priorityTask.Wait(cancellationToken);
                }
                catch (OperationCanceledException) { } // Let main loop handle the cancellation request
                catch (AggregateException) { } // A cancelled or faulted session must not stop the refresh
            }
        }

        private void LoadThumbnails()
        {
            // A concurrent dictionary is needed because both workers add to it at the same time.
            IDictionary<IMediaRef, IThumbnailRecord> thumbnailsToSave = new ConcurrentDictionary<IMediaRef, IThumbnailRecord>();

            // Both workers take from the same client queue and share one token source, so a single
            // Cancel stops both.
            Task[] taskArray = 
            {
                Task.Factory.StartNew(() => LoadThumbByPriority(thumbnailsToSave, _cancellationTokenSource),
                                      TaskCreationOptions.LongRunning),
                Task.Factory.StartNew(() => LoadThumbByPriority(thumbnailsToSave, _cancellationTokenSource),
                    TaskCreationOptions.LongRunning)
            };

            try
            {
                Task.WaitAll(taskArray);
            }
            catch (AggregateException ex)
            {
                // Any exception other than cancellation is rethrown, and then the save and cleanup
                // below are skipped.
                ex.Flatten().Handle(e => e is OperationCanceledException);
            }
            // update the DB
            SaveThumbnails(thumbnailsToSave.Values);
            // The cleanup check runs once at the end of each priority run.
            CleanCacheIfRequired();
        }

        private void LoadThumbByPriority(IDictionary<IMediaRef, IThumbnailRecord> thumbnailsToSave, CancellationTokenSource tokenSource)
        {
            // The loop ends only through the cancellation check.
            while (true)
            {
                IMediaItem mediaItem;
                _thumbnailClient.Take(out mediaItem, tokenSource.Token);
                
                // If we were asked to stop, and there was some thumb in the queue, put it back there so we
                // don't change the cache state
                if (tokenSource.IsCancellationRequested)
                {
                    if (mediaItem != null)
                    {
                        // The item is queued again so that it is still pending for the next run.
                        _thumbnailClient.QueueThumbnailToLoad(mediaItem);
                    }
                    break;
                }

                if (mediaItem != null)
                {
                    // The cast throws if the client queued an item that is not a T.
                    MemoryStream stream = LoadThumbnail((T) mediaItem, thumbnailsToSave);

                    if (stream != null)
                    {
                        // The client gets the image at once; the database write waits until the
                        // run ends.
                        _thumbnailClient.Thumbnails[mediaItem.Id].Set(stream);
                    }
                }
            }
        }

        private MemoryStream GetSourceThumbnail(T mediaItem)
        {
            Stream stream = GetThumbnailFromService(mediaItem);
            // The raw service stream is passed through the shared formatting step before it is
            // used or cached.
            return ThumbnailCacheUtilities.GetFormattedThumbnail(stream);
        }

        /// <summary>
        /// Called by the client's cache through DirectLoadFunction. It passes DateTime.Now and
        /// ignores the expiry flag, and it returns null when no record exists.
        /// </summary>
        private MemoryStream LoadFromCacheIgnoreExpiry(IMediaRef id)
        {
            MemoryStream retVal;

            lock (_sessionLock)
            {
                long sqlId = id.AsInt64;
                bool hasExpired; // we ignore the fact that it has expired and we don't want to generate a thumbnail!
                if (_thumbnailDatabaseSession.DoesCachedThumbnailExist(sqlId))
                {
                    IThumbnailRecord thumbnailRecord = _thumbnailDatabaseSession.GetThumbnail(sqlId, DateTime.Now, out hasExpired);
                    if (thumbnailRecord != null)
                    {
                        retVal = thumbnailRecord == null ? null : new MemoryStream(thumbnailRecord.Thumbnail);
                        return retVal;
                    }
                }
            }

            return null;
        }

        private void SaveThumbnails(IEnumerable<IThumbnailRecord> items)
        {
            // If the session has already been disposed, the save ends without error.
            try
            {
                lock (_sessionLock)
                {
                    // CanSave is asked once for the whole batch; an empty batch skips the session
                    // entirely.
                    if (items.Count() > 0 && _thumbnailDatabaseSession.CanSave(items))
                    {
                        foreach (DesktopThumbnailDb.ThumbnailRecord record in items)
                        {
                            bool retVal = _thumbnailDatabaseSession.SaveThumbnail(record);
                            if (!retVal)
                            {
                                // The first failed save stops the batch, and the remaining records
                                // are not written.
                                break;
                            }
                        }
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                
            }
        }
        #endregion

        #region Handlers
        private void OnThumbnailRequestsStarted(object sender, EventArgs e)
        {
            lock (_isDisposingLock)
            {
                // Once disposal is requested, start events no longer begin a run.
                if (IsDisposeRequested)
                {
                    return;
                }
                // Each run gets its own token source, which the stop event cancels; the task also
                // takes this token, so it does not start if the token is already cancelled.
                _cancellationTokenSource = new CancellationTokenSource();
                _loadPriorityThumbnailTask = new Task(LoadThumbnails, _cancellationTokenSource.Token, TaskCreationOptions.LongRunning);
                _loadPriorityThumbnailTask.Start(TaskScheduler.Default);
            }
        }

        private void OnThumbnailRequestsStopped(object sender, EventArgs e)
        {
            // Cancels the current run; the workers re-queue any item they have just taken and the
            // run saves what it has.
            _cancellationTokenSource.Cancel();
        }
        #endregion

        #region Cleanup / Subscribe / Dispose
        private void CleanCacheIfRequired()
        {
            bool isNeedToClean;
            lock (_sessionLock)
            {
                // Only the check is done under the lock; reading the library's items happens
                // outside it.
                isNeedToClean = _thumbnailDatabaseSession.DoesThumbnailCacheRequireCleanup();
            }
            if (isNeedToClean)
            {
                // Cleanup keeps thumbnails only for current leaf items. Each id must be an
                // IntegerMediaId, or the cast throws. The ids are read outside the session lock,
                // because the library calls MarkRemoved while it holds its own item lock.
                var ids = _mediaLibrary.GetLeafMediaItems().Select(item => (IntegerMediaId) item.Id).ToList();
                lock (_sessionLock)
                {
                    _thumbnailDatabaseSession.CleanThumbnails(ids);
                }
            }
        }

        private void SubscribeToEvents()
        {
            _thumbnailClient.ThumbnailRequestsStarted += OnThumbnailRequestsStarted;
            _thumbnailClient.ThumbnailRequestsStopped += OnThumbnailRequestsStopped;
        }

        private void UnsubscribeFromEvents()
        {
            _thumbnailClient.ThumbnailRequestsStarted -= OnThumbnailRequestsStarted;
            _thumbnailClient.ThumbnailRequestsStopped -= OnThumbnailRequestsStopped;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing first stops new start and stop events from arriving during
                // disposal.
                UnsubscribeFromEvents();
                lock (_isDisposingLock)
                {
                    // Only a run that was actually started has anything to cancel.
                    if (_cancellationTokenSource != null && _loadPriorityThumbnailTask != null)
                    {
                        _cancellationTokenSource.Cancel();
                    }
                }
                
            }

            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Subclasses return the raw image stream for an item.
        /// </summary>
        protected abstract Stream GetThumbnailFromService(IMediaItem mediaItem);

        /// <summary>
        /// Subclasses build the database record, choosing its id, paths and stored time.
        /// </summary>
        protected abstract IThumbnailRecord CreateThumbnailRecord(T item, MemoryStream thumbnail);

        /// <summary>
        /// The value is compared against the stored record to decide whether a cached thumbnail has
        /// expired.
        /// </summary>
        protected abstract DateTime GetLastModifiedTime(T item);
        #endregion
    }
}
