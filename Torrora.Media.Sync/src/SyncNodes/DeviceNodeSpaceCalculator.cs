/*
 * Keeps a running, lock-protected tally of the device space that queued transfers will take or
 * free. Copies add their local file size and deletes subtract the size the device reports. Each
 * finished or cancelled work item removes its entry and returns a signed adjustment, which
 * MemoryInfo applies to its library totals. IsSpaceAvailable checks a batch against drive free
 * space minus that tally and a fixed reserve, and ClearQueuedSpaceRequirements drops every pending
 * entry at once. Entries are keyed by media ref, so an item queued twice counts once until its
 * completion removes it.
 */
using System.Collections.Generic;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Notification;
using CalneVio.Services.Common.Scheduler;
using Torrora.Media.Device;
using Torrora.Media.Source.Device;
using Torrora.Media.Sync.SyncEngine;
using Torrora.Media.Transport.Commands;
using Torrora.Media.Transport;
using WorkType = Torrora.Media.Sync.SyncEngine.WorkType;

namespace Torrora.Media.Sync.SyncNodes
{
    /// <summary>
    /// Listens to job completion events to keep an accurate calculation of GallaVia free space.
    /// 
    /// It also tracks pending sync operations that affect the device space.
    /// </summary>
    public class DeviceNodeSpaceCalculator : DisposableBase
    {
        /// <summary>
        /// A reserve of 100 MiB (104,857,600 bytes); IsSpaceAvailable fails unless strictly more
        /// than this would remain after the batch.
        /// </summary>
        private const long MinimumFreeSpaceInBytes = 100L * 1024 * 1024;

        /// <summary>
        /// Net pending bytes: queued copies add to it and queued deletes subtract, so it goes
        /// negative when deletes outweigh copies. It and both dictionaries are only touched under
        /// _queueLock.
        /// </summary>
        private long _queuedSpaceRequirements;
        private readonly object _queueLock = new object();
        /// <summary>
        /// Records the size each item had when queued, so completion subtracts exactly what was
        /// added even if the file has since changed.
        /// </summary>
        private readonly Dictionary<IMediaRef, long> _queuedForCopy = new Dictionary<IMediaRef, long>();
        private readonly Dictionary<IMediaRef, long> _queuedForDelete = new Dictionary<IMediaRef, long>();

        #region Constructor

        internal DeviceNodeSpaceCalculator() {}

        #endregion

        #region Public Methods

        /// <summary>
        /// Only checks and reports: nothing is queued here, and spaceToAdd returns the batch total
        /// to the caller. Non-discrete items and items without a file path add nothing. Example:
        /// free 1000 MB, queued 300 MB, batch 650 MB leaves 50 MB, which is not above the 100 MB
        /// reserve, so the result is false.
        /// </summary>
        internal bool IsSpaceAvailable(IEnumerable<IMediaItem> itemsToSync, IGallaViaDriveInfo driveInfo, out long spaceToAdd)
        {
            spaceToAdd = 0;
            foreach (IMediaItem mediaItem in itemsToSync)
            {
                var discreteItem = mediaItem as IDiscreteMediaItem;
                if (discreteItem == null || discreteItem.FilePath == null)
                {
                    continue;
                }
                long filesize;
                // The success flag is not checked here, so whatever the call leaves in filesize is
                // added.
                discreteItem.FilePath.TryGetFileSizeInBytes(out filesize);
                spaceToAdd += filesize;
            }
            // Because the queued tally goes negative for pending deletes, those deletes raise the
            // space this check sees as available.
            return driveInfo.FreeSpace - QueuedSpaceRequirementsInBytes - spaceToAdd > MinimumFreeSpaceInBytes;
        }

        #endregion

        #region Internal Methods

        internal long QueuedSpaceRequirementsInBytes
        {
            get
            {
                lock (_queueLock)
                {
                    return _queuedSpaceRequirements;
                }
            }
        }

        /// <summary>
        /// Returns 0 for non-discrete items and for an Id already queued, so repeated requests do
        /// not inflate the tally. The whole check-and-add runs under the lock so two callers cannot
        /// both queue the same Id.
        /// </summary>
        private long AddToCopyQueue(IMediaItem itemForCopy)
        {
            long fileSize=0;
            var discreteItem = itemForCopy as IDiscreteMediaItem;
            lock (_queueLock)
            {
                if ((discreteItem != null) &&
                    (!_queuedForCopy.ContainsKey(discreteItem.Id)) &&
                    (discreteItem.FilePath.TryGetFileSizeInBytes(out fileSize)))
                {
                    _queuedSpaceRequirements += fileSize;
                    _queuedForCopy[discreteItem.Id] = fileSize;
                }
            }
            return fileSize;
        }

        /// <summary>
        /// The returned total is what MemoryInfo charges to the library and deducts from FreeSpace
        /// right away.
        /// </summary>
        internal long AddToCopyQueue(IEnumerable<IMediaItem> itemsForCopy)
        {
            long queuedSpace = 0;
            foreach (IMediaItem mediaItem in itemsForCopy)
            {
                queuedSpace+=AddToCopyQueue(mediaItem);
            }
            return queuedSpace;
        }

        /// <summary>
        /// Deletes use the size known on the device rather than a local file. Items whose size is
        /// unknown (0) are not recorded, so their later completion releases nothing.
        /// </summary>
        private long AddToDeleteQueue(IMediaItem itemForDeletion)
        {
            long size=0;
            var discreteItem = itemForDeletion as IDiscreteMediaItem;
            lock (_queueLock)
            {
                if ((discreteItem != null) && (!_queuedForDelete.ContainsKey(discreteItem.Id)))
                {
                    size = GetDeviceMediaItemSize(discreteItem);
                    if (size > 0)
                    {
                        _queuedSpaceRequirements -= size;
                        _queuedForDelete.Add(discreteItem.Id, size);
                    }
                }
            }
            return size;
        }

        /// <summary>
        /// DeviceMediaItem is tested first; a DeviceMusicTrack with no estimate, or any other type,
        /// yields 0.
        /// </summary>
        private long GetDeviceMediaItemSize(IDiscreteMediaItem discreteItem)
        {
            long size = 0;

            var deviceItem = discreteItem as DeviceMediaItem;
            if (deviceItem != null)
            {
                size = deviceItem.FileSize;
            }
            else
            {
                var musicTrack = discreteItem as DeviceMusicTrack;
                if (musicTrack != null)
                {
                    if (musicTrack.EstimatedSizeInBytes != null)
                    {
                        size = musicTrack.EstimatedSizeInBytes.Value;
                    }
                }
            }
            return size;
        }

        /// <summary>
        /// Sums local file sizes without touching any queue state.
        /// </summary>
        internal long GetSpaceForItems(IEnumerable<IMediaItem> mediaItems)
        {
            long size = 0;
            foreach (IMediaItem item in mediaItems)
            {
                var discrete = item as IDiscreteMediaItem;
                if (discrete == null)
                    continue;
                long fileSize;
                if (discrete.FilePath.TryGetFileSizeInBytes(out fileSize))
                    size += fileSize;
            }
            return size;
        }

        internal long AddToDeleteQueue(IEnumerable<IMediaItem> itemsForDeletion)
        {
            long queuedSpace = 0;
            foreach (IMediaItem mediaItem in itemsForDeletion)
            {
                queuedSpace+=AddToDeleteQueue(mediaItem);
            }
            return queuedSpace;
        }

        /// <summary>
        /// Returns a signed byte count that MemoryInfo adds to the item's library total; negative
        /// shrinks the library and raises FreeSpace. For copies, a queued 5 MB entry gives -5 MB on
        /// failure or a confirmed duplicate; on success it gives minus the CopyCommandEx original
        /// size, or 0 for other command types; an unqueued item gives 0.
        /// </summary>
        internal long OnWorkItemEnded(IWorkItem workitem)
        {
            long adjustAffectedSpace = 0;
            // Both casts throw if the work item or its parameter has another type; MemoryInfo
            // filters on both before calling.
            var description = (WorkDescription)((WorkItem)workitem).TaskParameter;
            if (description == null)
            {
                return 0;
            }

            switch (description.WorkType)
            {
                case WorkType.Copy:
                case WorkType.Sync:
                case WorkType.Update:
                    IMediaRef itemId = description.Command.SourceMediaItem.Id;
                    adjustAffectedSpace = HandleCopyCompletion(itemId);
                    if ((adjustAffectedSpace > 0) &&
                        (workitem.IsEngineWorkSuccessful()) &&
                        (description.TransportStatus.Message != DataTransportStatus.StatusMessage.CommandConfirmedDuplicateOnDevice))
                    {
                        adjustAffectedSpace = (description.Command as CopyCommandEx != null) ? ((CopyCommandEx)description.Command).OriginalSize : 0;
                    }
                    adjustAffectedSpace *= -1;//increase space on completed copy
                    break;
                case WorkType.Delete:
                    itemId = description.Command.SourceMediaItem.Id;
                    // The tally is always restored. A failed delete returns the queued size as a
                    // positive value so the library grows back, while a successful one returns 0
                    // as explained below.
                    adjustAffectedSpace = HandleDeleteCompletion(itemId);
                    if (workitem.IsEngineWorkSuccessful())
                    {
                        //do not increase space for deleted files, we will get an actual space update for deleted files
                        //for some reason, when we delete music from a folder (a media item within a container) via the native app (not us)
                        //we get an actual space update from the device, if we increase it, we end up with incorrect values
                        //because media item deletes use different commands than container deletes it seems. 
                        adjustAffectedSpace = 0; 
                    }
                    break;

                case WorkType.Notify:
                    adjustAffectedSpace = HandleNotifyCompletion(description);
                    break;
            }
            return adjustAffectedSpace;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Only an AutoSyncCancelOnCopy notification releases a copy entry; the value is negated so
        /// the cancelled copy's bytes come off the library.
        /// </summary>
        private long HandleNotifyCompletion(WorkDescription description)
        {
            var cmd = description.Command as NotificationCommand;
            if (cmd != null && description.Command.SourceMediaItem != null)
            {
                IMediaRef itemId = description.Command.SourceMediaItem.Id;
                NotificationId id = cmd.Notification.Id;
                if (id == NotificationId.AutoSyncCancelOnCopy)
                {
                    return HandleCopyCompletion(itemId) * -1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 when the Id is not queued, so a second completion for the same item changes
        /// nothing.
        /// </summary>
        private long HandleCopyCompletion(IMediaRef itemId)
        {
            long queuedSpace = 0;
            lock (_queueLock)
            {
                if (_queuedForCopy.ContainsKey(itemId))
                {
                    queuedSpace = _queuedForCopy[itemId];
                    _queuedSpaceRequirements -= queuedSpace;
                    _queuedForCopy.Remove(itemId);
                }
            }
            return queuedSpace;
        }

        /// <summary>
        /// Adds back what AddToDeleteQueue subtracted; returns 0 when the Id is not queued.
        /// </summary>
        private long HandleDeleteCompletion(IMediaRef itemId)
        {
            long queuedSpace = 0;
            lock (_queueLock)
            {
                if (_queuedForDelete.ContainsKey(itemId))
                {
                    queuedSpace = _queuedForDelete[itemId];
                    _queuedSpaceRequirements += queuedSpace;
                    _queuedForDelete.Remove(itemId);
                }
            }
            return queuedSpace;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Anything still pending is logged as an error before being reset. MemoryInfo calls this
        /// just before re-reading real library sizes, which already include finished work, so stale
        /// entries would otherwise be counted twice.
        /// </summary>
        public void ClearQueuedSpaceRequirements()
        {
            lock (_queueLock)
            {
                if ((_queuedSpaceRequirements != 0) || (_queuedForCopy.Count > 0) || (_queuedForDelete.Count > 0))
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_GENERAL_ERROR,
                                     string.Format("Discarding orphaned pending operations for device node space calculations. Queued space: {0}, queued copies: {1}, queued deletes: {2}",
                                         _queuedSpaceRequirements, _queuedForCopy.Count, _queuedForDelete.Count));
                }
                _queuedSpaceRequirements = 0;
                _queuedForCopy.Clear();
                _queuedForDelete.Clear();
            }
        }

        #endregion
    }
}
