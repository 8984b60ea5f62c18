/*
 * Holds per-category byte totals and free space for a device and raises MemoryChanged as they
 * move. Estimates are pushed in when work is queued and when scheduler work items end, with
 * DeviceNodeSpaceCalculator supplying the byte counts. After the scheduler has been idle for
 * IdleDelayBeforeRefresh, a timer re-reads actual library sizes from DeviceNode, discards the
 * calculator's pending entries and corrects FreeSpace by the differences. A cancel-all holds back
 * MemoryChanged until the queue next reports idle, and DeviceNode has to be set before the timer
 * fires.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Services.Common.Scheduler;
using Torrora.Media.Source;
using Torrora.Media.Source.Device;
using Torrora.Media.Sync.SyncEngine;

namespace Torrora.Media.Sync.SyncNodes
{
    /// <summary>
    /// Keeps track of the disk space used for a Gallavia device
    /// </summary>
    public class MemoryInfo : DisposableBase
    {
        public event EventHandler MemoryChanged;
        /// <summary>
        /// Serializes timer start, stop and disposal with the reconcile step of Refresh.
        /// </summary>
        private readonly object _refreshLock = new object();
        /// <summary>
        /// Set on cancel-all and cleared on idle; while set, RaiseMemoryChanged does nothing.
        /// </summary>
        private bool _isHoldingUpdates;
        /// <summary>
        /// Created stopped in the constructor and set to null on dispose.
        /// </summary>
        private Timer _refreshTimer;
        #region Properties

        public long FreeSpace { get; set; }
        public long Capacity { get; set; }
        public long MusicSize { get; set; }
        public long PictureSize { get; set; }
        public long VideoSize { get; set; }
        public long DocumentSize { get; set; }

        public IWorkScheduler WorkScheduler { get; private set; }
        public DeviceNodeSpaceCalculator SpaceCalculator { get; set; }
        /// <summary>
        /// Read only when the timer is restarted on idle, so a new value takes effect at the next
        /// idle event.
        /// </summary>
        public TimeSpan IdleDelayBeforeRefresh { get; set; }
        public IDeviceNode DeviceNode { get; set; }

        #endregion

        #region Constructor

        public MemoryInfo(DeviceNodeSpaceCalculator spaceCalculator, IWorkScheduler workScheduler)
        {
            SpaceCalculator = spaceCalculator;
            WorkScheduler = workScheduler;
            IdleDelayBeforeRefresh = TimeSpan.FromMinutes(1);
            // The timer is not started here; the first start happens when the queue reports idle.
            _refreshTimer = new Timer {Interval = IdleDelayBeforeRefresh.TotalMilliseconds};
            SubscribeToEvents();
        }
        
        #endregion

        #region Public Methods

        /// <summary>
        /// The newly queued copy bytes grow the matching library total and are deducted from
        /// FreeSpace immediately.
        /// </summary>
        public void AddToCopyQueue(MediaSource mediaSource, 
            IEnumerable<IMediaItem> itemsForCopy)
        {
            long affectedSpace = SpaceCalculator.AddToCopyQueue(itemsForCopy);
            UpdateLibrarySpace(mediaSource, affectedSpace);
        }

        /// <summary>
        /// Negated so the library shrinks and FreeSpace grows by the bytes the deletes will free.
        /// </summary>
        public void AddToDeleteQueue(MediaSource mediaSource, 
            IEnumerable<IMediaItem> itemsForDeletion)
        {
            long affectedSpace = SpaceCalculator.AddToDeleteQueue(itemsForDeletion);
            UpdateLibrarySpace(mediaSource, -affectedSpace);
        }

        /// <summary>
        /// Replaces one category with the library's real size and does not touch FreeSpace.
        /// </summary>
        public void UpdateLibrarySpace(MediaSource mediaSource, IMediaLibrary library)
        {
            RefreshLibrarySize(mediaSource, library.GetSizeInBytes());
            RaiseMemoryChanged();
        }

        /// <summary>
        /// Replaces one of the four totals and returns old minus new, which Refresh adds to
        /// FreeSpace. Example: MusicSize 800 and a new size of 700 return 100, raising FreeSpace by
        /// 100. A negative size (no library) and any other source leave all totals as they are and
        /// return 0.
        /// </summary>
        private long RefreshLibrarySize(MediaSource mediaSource, long librarySize)
        {
            if (librarySize < 0)
                return 0;

            long adjustedSpace = 0;
            switch (mediaSource)
            {
                case MediaSource.DataSourceMusic:
                    adjustedSpace = MusicSize - librarySize;
                    MusicSize = librarySize;
                    break;
                case MediaSource.DataSourcePictures:
                    adjustedSpace = PictureSize - librarySize;
                    PictureSize = librarySize;
                    break;
                case MediaSource.DataSourceVideos:
                    adjustedSpace = VideoSize - librarySize;
                    VideoSize = librarySize;
                    break;
                case MediaSource.DataSourceDocuments:
                    adjustedSpace = DocumentSize - librarySize;
                    DocumentSize = librarySize;
                    break;
            }
            if (adjustedSpace != 0 && adjustedSpace != librarySize)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_GENERAL_ERROR,
                    string.Format("Media source {0} memory bar adjusted by {1} bytes", mediaSource, adjustedSpace*-1));
            }
            return adjustedSpace;
        }

        /// <summary>
        /// Grouped sources such as playlists or albums are charged to one of the four totals, and
        /// FreeSpace moves opposite by the same amount. Example: MusicSize 3 MB and spaceToAdd -5
        /// MB clamp to -3 MB, leaving MusicSize 0 and FreeSpace 3 MB higher. An unlisted source
        /// changes FreeSpace by spaceToAdd without changing any total.
        /// </summary>
        public void UpdateLibrarySpace(MediaSource mediaSource, long spaceToAdd)
        {
            long adjustedSpace = spaceToAdd;
            switch (mediaSource)
            {
                case MediaSource.DataSourceMusic:
                case MediaSource.DataSourcePlaylists:
                case MediaSource.DataSourceSmartPlaylists:
                case MediaSource.DataSourceRingtones:
                    adjustedSpace = GetAdjustedSpaceToAdd(spaceToAdd, MusicSize);
                    MusicSize += adjustedSpace;
                    break;
                case MediaSource.DataSourcePictures:
                case MediaSource.DataSourceAlbums:
                    adjustedSpace = GetAdjustedSpaceToAdd(spaceToAdd, PictureSize);
                    PictureSize += adjustedSpace;
                    break;
                case MediaSource.DataSourceVideos:
                case MediaSource.DataSourceVideoPlaylists:
                    adjustedSpace = GetAdjustedSpaceToAdd(spaceToAdd, VideoSize);
                    VideoSize += adjustedSpace;
                    break;
                case MediaSource.DataSourceDocuments:
                case MediaSource.DataSourceSavedMessages:
                    adjustedSpace = GetAdjustedSpaceToAdd(spaceToAdd, DocumentSize);
                    DocumentSize += adjustedSpace;
                    break;
            }
            FreeSpace -= adjustedSpace;
            RaiseMemoryChanged();
        }

        /// <summary>
        /// Clamps a negative change so the total cannot drop below zero; positive changes pass
        /// unchanged.
        /// </summary>
        private static long GetAdjustedSpaceToAdd(long spaceToAdd, long existingLibrarySize)
        {
            long adjustedSpace = spaceToAdd;
            if (spaceToAdd < 0 && existingLibrarySize + spaceToAdd < 0)
            {
                adjustedSpace = existingLibrarySize * -1;
            }
            return adjustedSpace;
        }

        public void UpdateDriveSpace(long capacity, long freespace)
        {
            Capacity = capacity;
            UpdateDriveSpace(freespace);
        }

        /// <summary>
        /// The pending tally is subtracted so queued copies already count as used and queued
        /// deletes as freed. This raises MemoryChanged directly, so it is not held back by a
        /// cancel-all.
        /// </summary>
        public void UpdateDriveSpace(long freeSpace)
        {
            FreeSpace = freeSpace - SpaceCalculator.QueuedSpaceRequirementsInBytes;
            Eventer.Raise(this, MemoryChanged);
        }

        /// <summary>
        /// Work items that are not WorkItem, or have no WorkDescription, are ignored; otherwise the
        /// calculator's signed result goes to that item's media source.
        /// </summary>
        private void OnWorkItemEndedEvent(object sender, IWorkItem workItem)
        {
            var item = workItem as WorkItem;
            if (item != null)
            {
                var description = item.TaskParameter as WorkDescription;
                if (description != null)
                {
                    long affectedSpace = SpaceCalculator.OnWorkItemEnded(workItem);
                    UpdateLibrarySpace(description.MediaSource, affectedSpace);
                }
            }
        }

        private void OnCancelingAll(object sender, EventArgs e)
        {
            _isHoldingUpdates = true;
        }

        /// <summary>
        /// Releases any hold, publishes current totals and restarts the timer, so a full idle delay
        /// must pass again before a refresh.
        /// </summary>
        private void OnWorkQueueIdleEvent(object sender, EventArgs e)
        {
            _isHoldingUpdates = false;
            RaiseMemoryChanged();
            lock (_refreshLock)
            {
                _refreshTimer.Stop();
                _refreshTimer.Interval = IdleDelayBeforeRefresh.TotalMilliseconds;
                _refreshTimer.Start();
            }
        }

        private void OnRefreshTimerElapsed(object sender, ElapsedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Stopping here cancels a pending refresh, so a refresh happens only after an
        /// uninterrupted idle period.
        /// </summary>
        private void OnWorkQueueBusyEvent(object sender, EventArgs e)
        {
            lock (_refreshLock)
            {
                _refreshTimer.Stop();
            }
        }

        /// <summary>
        /// Sizes are read before taking the lock; if the timer was stopped meanwhile by new work,
        /// the readings are discarded.
        /// </summary>
        private void Refresh()
        {
            long musicSize = GetDataSourceSizeInBytes(MediaSource.DataSourceMusic);
            long pictureSize = GetDataSourceSizeInBytes(MediaSource.DataSourcePictures);
            long videoSize = GetDataSourceSizeInBytes(MediaSource.DataSourceVideos);
            long documentSize = GetDataSourceSizeInBytes(MediaSource.DataSourceDocuments);
            lock (_refreshLock)
            {
                if (!_refreshTimer.Enabled)
                    return;

                // Pending entries are dropped because the fresh library sizes already reflect the
                // device.
                SpaceCalculator.ClearQueuedSpaceRequirements();
                FreeSpace += RefreshLibrarySize(MediaSource.DataSourceMusic, musicSize);
                FreeSpace += RefreshLibrarySize(MediaSource.DataSourcePictures, pictureSize);
                FreeSpace += RefreshLibrarySize(MediaSource.DataSourceVideos, videoSize);
                FreeSpace += RefreshLibrarySize(MediaSource.DataSourceDocuments, documentSize);
                // Stopped after a single refresh, so nothing repeats until the next idle event.
                _refreshTimer.Stop();
            }
            RaiseMemoryChanged();
        }

        /// <summary>
        /// -1 means no library and makes RefreshLibrarySize leave that total unchanged.
        /// </summary>
        private long GetDataSourceSizeInBytes(MediaSource mediaSource)
        {
            IDataSource dataSource = DeviceNode.GetDataSource<IDataSource>(mediaSource);
            if (dataSource.Library == null)
                return -1;
            return dataSource.Library.GetSizeInBytes();
        }

        private void RaiseMemoryChanged()
        {
            if (!_isHoldingUpdates)
                Eventer.Raise(this, MemoryChanged);
        }

        #endregion

        #region Overrides of DisposableBase

        /// <summary>
        /// Handlers are detached first, then the timer is stopped and released under the lock.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnsubscribeFromEvents();
                lock (_refreshLock)
                {
                    _refreshTimer.Stop();
                    _refreshTimer = null;
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Called once from the constructor; UnsubscribeFromEvents removes the same handlers on
        /// dispose.
        /// </summary>
        private void SubscribeToEvents()
        {
            WorkScheduler.WorkItemEndedEvent += OnWorkItemEndedEvent;
            WorkScheduler.WorkQueueIdleEvent += OnWorkQueueIdleEvent;
            WorkScheduler.WorkQueueBusyEvent += OnWorkQueueBusyEvent;
            WorkScheduler.CancelingAll += OnCancelingAll;
            _refreshTimer.Elapsed += OnRefreshTimerElapsed;
        }

        private void UnsubscribeFromEvents()
        {
            _refreshTimer.Elapsed -= OnRefreshTimerElapsed;
            WorkScheduler.CancelingAll -= OnCancelingAll;
            WorkScheduler.WorkItemEndedEvent -= OnWorkItemEndedEvent;
            WorkScheduler.WorkQueueBusyEvent -= OnWorkQueueBusyEvent;
            WorkScheduler.WorkQueueIdleEvent -= OnWorkQueueIdleEvent;
        }

        #endregion
    }
}
