/*
 * Keeps media in sync between one desktop node and one device node. It listens to load,
 * library-change, power, work-queue and import-path events from both nodes and turns them into
 * work items, most of them scheduled through a work scheduler. Relationship state lives in a
 * repository that hands out one relationship manager per media source. That state is updated when
 * work items complete or fail, and it is saved each time the device work queue goes idle. User
 * drops are checked against connection, load-failure, support and registration state; drops that
 * arrive before both libraries are registered are parked per desktop source and replayed once the
 * pair finishes loading. Tasks that need the device work queue run at once when it is connected;
 * otherwise they wait in a priority queue that is drained on connection and discarded on
 * disconnection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Collection;
using Torrora.Common.Utilities.Events;
using Torrora.Common.Utilities.Notification;
using CalneVio.Common;
using CalneVio.Common.Extensions;
using Torrora.Media.Device;
using Torrora.Media.FileSystem;
using Torrora.Media.Format;
using Torrora.Media.Import;
using Torrora.Media.Library;
using Torrora.Media.Music;
using Torrora.Media.Source;
using Torrora.Media.Source.Device;
using Torrora.Media.Sync.SyncNodes;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;
using Torrora.Media.Transport.Commands.CommandProperties;
using Torrora.Media.Transport.DataTransfer;
using Torrora.Media.Video;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using LibraryStructureChangeEventArgs = Torrora.Media.Library.LibraryStructureChangeEventArgs;
using FsdsLibrary = Torrora.Media.FileSystem.FsdsLibrary;

namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// Bit flags telling StartUpdateAndQueueTask which steps to run. HandleDataSourceLoadComplete
    /// combines them: UpdateRelationships | QueueSyncItems gives 0x03, and adding QueueUserItems
    /// gives 0x07. Power, sync-enabled and music-source events pass QueueSyncItems (0x02) alone.
    /// </summary>
    [Flags]
    enum SyncTaskDirectives
    {
        /// <summary>
        /// Re-baseline the relationships for the context before anything is queued, then raise
        /// SyncRelationshipsUpdated.
        /// </summary>
        UpdateRelationships = 0x01,
        /// <summary>
        /// Queue automatic sync work for the context and then for its reverse context.
        /// </summary>
        QueueSyncItems = 0x02,
        /// <summary>
        /// Drain the deferred user items for the desktop source and queue them at high priority.
        /// </summary>
        QueueUserItems = 0x04
    }

    /// <summary>
    /// One instance serves one desktop/device pair. The constructor subscribes to the events of
    /// both nodes and Dispose detaches them again, so an instance keeps reacting to either node
    /// until it is disposed.
    /// </summary>
    public class SyncEngine : DisposableBase, ISyncEngine
    {
        private readonly IDesktopNode _desktopNode;
        private readonly INode _deviceNode;
        /// <summary>
        /// Repository keyed by the device pin that hands out a SyncRelationshipManager per media
        /// source; every relationship read and write in this class goes through it.
        /// </summary>
        private readonly SyncRelationshipManagerRepository _syncRelationships;

        public event EventHandler<RequestCopyToStartEventArgs> RequestCopyToStartEvent;
        public event EventHandler<CopyStartingEventArgs> CopyStartingEvent;
        public event EventHandler<RequestCopyFailedEventArgs> RequestCopyFailed;
        public event EventHandler<SourceAndTargetRegisteredEventArgs> SourceAndTargetRegistered;
        public event EventHandler<SyncRelationshipsUpdatedEventArgs> SyncRelationshipsUpdated;


        /// <summary>
        /// Desktop/device media pairs already handled by HandleDataSourceLoadComplete. A pair in
        /// this set is not processed again on a later load-complete event until
        /// OnWorkQueueDisconnected clears the set.
        /// </summary>
        private readonly HashSet<SyncMediaPair> _sourceAndTargetLoaded = new HashSet<SyncMediaPair>();
        private readonly object _sourceAndTargetLoadedLock = new object();

        /// <summary>
        /// Media sources whose data source reported a load failure. PrepareForUserInitiatedCopy
        /// refuses drops whose source or target is in this set. Only the four device-side sources
        /// listed in OnWorkQueueDisconnected are removed again.
        /// </summary>
        private readonly HashSet<MediaSource> _sourceAndTargetFailed = new HashSet<MediaSource>();
        private readonly object _sourceAndTargetFailedLock = new object();

        /// <summary>
        /// Set by OnWorkQueueConnected and cleared by OnWorkQueueDisconnected;
        /// RunQueueDependentTask reads it to decide whether to run a task now or defer it.
        /// </summary>
        private bool IsWorkQueueConnected { get; set; }

        /// <summary>
        /// Tasks waiting for the device work queue, ordered by PriorityLevel. They are started in
        /// dequeue order on connection and thrown away on disconnection or dispose.
        /// </summary>
        private readonly PriorityQueue<Task> _pendingTasks = new PriorityQueue<Task>();
        private readonly object _pendingTasksLock = new Object();

        private readonly object _libraryUpdateQueuesLock = new object();
        /// <summary>
        /// Guards both pending user-item dictionaries. AddToDeferredUserItems is the only place
        /// that adds keys, and it creates both sets for a desktop source together. As a result,
        /// code holding this lock can index _pendingUserItemsToDirectCopy for any key found in
        /// _pendingUserItemsToCopy.
        /// </summary>
        private readonly object _pendingUserItemsToCopyLock = new object();

        private readonly SyncEngineController _controller;
        /// <summary>
        /// One library update queue per source media source, created on first use by
        /// GetSyncEngineUpdateQueue and disposed in Dispose.
        /// </summary>
        private readonly Dictionary<MediaSource, SyncEngineLibraryUpdateQueue> _libraryUpdateQueues = new Dictionary<MediaSource, SyncEngineLibraryUpdateQueue>();
        /// <summary>
        /// Deferred user items per desktop source. This dictionary holds items dropped as sync
        /// operations, and the next one holds items dropped as plain copies; AddToDeferredUserItems
        /// fills both while the libraries are not yet registered.
        /// </summary>
        private readonly IDictionary<MediaSource, HashSet<IMediaItem>> _pendingUserItemsToCopy = new Dictionary<MediaSource, HashSet<IMediaItem>>();
        private readonly IDictionary<MediaSource, HashSet<IMediaItem>> _pendingUserItemsToDirectCopy = new Dictionary<MediaSource, HashSet<IMediaItem>>();

        /// <summary>
        /// Used with Distinct to collapse equal media items before they are requested or queued.
        /// </summary>
        private readonly MediaItemEqualityComparer _mediaItemEqualityComparer = new MediaItemEqualityComparer();
        private readonly SyncEngineWorkScheduler _workScheduler;

        /// <summary>
        /// Records a friendly-name change that arrived before the device import paths existed, so
        /// OnImportPathsInitialized can apply it later.
        /// </summary>
        private bool _friendlyNameChanged;
            
        /// <summary>
        /// The device node is cast to IDeviceNode for the controller and the scheduler, so a node
        /// that does not implement it throws InvalidCastException here. Events are subscribed last,
        /// after every field has been set.
        /// </summary>
        internal SyncEngine(IDesktopNode desktopNode, INode deviceNode)
        {
            _syncRelationships = new SyncRelationshipManagerRepository(deviceNode.Pin, desktopNode);
            _desktopNode = desktopNode;
            _deviceNode = deviceNode;
            _controller = new SyncEngineController(this, (IDeviceNode)deviceNode);
            _workScheduler = new SyncEngineWorkScheduler( (IDeviceNode) _deviceNode );

            SubscribeToEvents();
        }

        /// <summary>
        /// Entry point for user drops. The items are materialized once, so the prepare step, the
        /// candidate set and direct copy all see the same list. A sync drop builds a
        /// SyncCandidateSet and queues it on a background task. A plain drop goes straight to
        /// QueueItemsForDirectCopy on the calling thread. Nothing is queued here when the prepare
        /// step reports not ready; that step may already have deferred the items or scheduled a
        /// retry.
        /// </summary>
        public void QueueUserInitiatedCopy(MediaSource sourceType, IEnumerable<IMediaItem> itemsToCopy, bool isSyncOperation)
        {
            var syncContext = SyncContext.CreateContextFromMediaSource(sourceType, _desktopNode, _deviceNode);

            bool isSyncReady;
            var originalItemsToCopy = itemsToCopy as IList<IMediaItem> ?? itemsToCopy.ToList();
            PrepareForUserInitiatedCopy(syncContext, originalItemsToCopy, out isSyncReady, isSyncOperation);
            if (!isSyncReady)
                return;

            if (isSyncOperation)
            {
                var relationshipManager = _syncRelationships.GetManager(sourceType);
                var syncCandidateSet = new SyncCandidateSet(syncContext, relationshipManager, originalItemsToCopy);
                // With enough power, the dragged items are merged with auto-sync candidates.
                // Without it, only the dragged items are considered from the start.
                var mergedWithAutoSyncItems = DoesDeviceHaveEnoughPowerForAutoSync();

                if (!mergedWithAutoSyncItems)
                {
                    syncCandidateSet.UserDraggedItemsOnlyMode = true;
                }

                TaskWithLogging.StartNew(() =>
                {
                    // If a RequestCopyToStartEvent handler cancels the merged request, the request
                    // is tried once more with the dragged items only. When the set was already in
                    // dragged-only mode, a cancellation simply ends the request.
                    bool queued = QueueItemsRequringUserInitiatedCopy(syncCandidateSet, syncContext, relationshipManager);
                    if (!queued)
                    {
                        if (mergedWithAutoSyncItems)
                        {
                            syncCandidateSet.UserDraggedItemsOnlyMode = true;
                            QueueItemsRequringUserInitiatedCopy(syncCandidateSet, syncContext, relationshipManager);
                        }
                    }
                }, "Start user initiated copy");
            }
            else
            {
                QueueItemsForDirectCopy( syncContext, originalItemsToCopy );
            }
        }

        /// <summary>
        /// Returns false only when the forward copy request is cancelled, and in that case no
        /// relationships are added. Otherwise every candidate item gets a relationship, and items
        /// needing action are queued forward. Items not needing action are queued in the reverse
        /// (backfill) context if that second request is not cancelled. The user-copied flag is set
        /// in both cases.
        /// </summary>
        private bool QueueItemsRequringUserInitiatedCopy(SyncCandidateSet syncCandidateSet, SyncContext syncContext, SyncRelationshipManager relationshipManager)
        {
            if (!RequestCopyToStart(syncContext, syncCandidateSet.CopiableItems))
                return false;

            // Registers relationships for every candidate item before they are grouped into those
            // needing action and those not.
            relationshipManager.AddItemsForSync(syncContext, syncCandidateSet.AllItems);

            List<SyncRelationship> relationshipsRequiringAction;
            List<SyncRelationship> relationshipsNotRequiringAction;
            syncCandidateSet.GroupItemsForQueuing(out relationshipsNotRequiringAction, out relationshipsRequiringAction);

            QueueItems(syncContext, relationshipsRequiringAction, relationshipManager, syncCandidateSet.GetItemWorkOrigin, true);

            // The backfill request uses the reverse context. With a desktop source, the reverse
            // side is the device, so RequestCopyToStart returns true without raising any event.
            // With a device source, the reverse context is desktop-sourced and its handlers can
            // cancel the backfill.
            SyncContext backfillContext = syncContext.GetReverseContext();
            if (RequestCopyToStart(backfillContext, syncCandidateSet.ExcludedItems))
                QueueItems(backfillContext, relationshipsNotRequiringAction, relationshipManager, syncCandidateSet.GetItemWorkOrigin, true);

            _desktopNode.SetUserHasCopiedMedia();
            return true;
        }

        /// <summary>
        /// Parks items under the context's desktop media source, whichever side is the source, so
        /// that HandleDataSourceLoadComplete can find them by desktop source. Sync items and
        /// direct-copy items go to separate sets. Callers such as PrepareForUserInitiatedCopy
        /// already hold the lock; Monitor locks are re-entrant, so the nested lock does not block.
        /// </summary>
        private void AddToDeferredUserItems( SyncContext syncContext, IEnumerable<IMediaItem> itemsToCopy, bool isSync )
        {
            MediaSource mediaSource = syncContext.DesktopMediaSource;

            lock ( _pendingUserItemsToCopyLock )
            {
                if ( !_pendingUserItemsToCopy.ContainsKey( mediaSource ) )
                {
                    _pendingUserItemsToCopy[mediaSource] = new HashSet<IMediaItem>();
                    _pendingUserItemsToDirectCopy[mediaSource] = new HashSet<IMediaItem>();
                }

                foreach ( IMediaItem item in itemsToCopy )
                {
                    if ( isSync )
                    {
                        if ( !_pendingUserItemsToCopy[mediaSource].Contains( item ) )
                        {
                            _pendingUserItemsToCopy[mediaSource].Add( item );
                        }
                    }
                    else
                    {
                        if ( !_pendingUserItemsToDirectCopy[mediaSource].Contains( item ) )
                        {
                            _pendingUserItemsToDirectCopy[mediaSource].Add( item );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The checks run in a fixed order, and the first failure raises one RequestCopyFailed
        /// notification and leaves isSyncReady false. The checks are: device detached
        /// (NotConnected); a failed source or target (LibraryFailedToLoad); an unsupported pair
        /// (LibraryFailedToLoad); unregistered libraries (items deferred, SyncPending); drives not
        /// yet initialized (retry task queued, SyncPending).
        /// </summary>
        private void PrepareForUserInitiatedCopy(SyncContext syncContext, IEnumerable<IMediaItem> itemsToCopy, out bool isSyncReady, bool isSyncOperation)
        {
            MediaSource source = syncContext.SourceMediaSource;
            isSyncReady = false;

            if (!IsDeviceConnected())
            {
                RaiseUserCopyNotification(source, RequestCopyNotification.NotConnected);
                return;
            }

            if (IsSourceAndTargetFailed(syncContext))
            {
                RaiseUserCopyNotification(source, RequestCopyNotification.LibraryFailedToLoad);
                return;
            }

            if (!syncContext.AreSourceAndTargetSupported())
            {
                RaiseUserCopyNotification(source, RequestCopyNotification.LibraryFailedToLoad);
                return;
            }

            // Checking registration and parking the items happen under one lock, so they form a
            // single step relative to other code that reads or drains the pending dictionaries
            // under this lock.
            lock ( _pendingUserItemsToCopyLock )
            {
			    if ( !syncContext.AreSourceAndTargetRegistered() )
			    {
			        AddToDeferredUserItems( syncContext, itemsToCopy, isSyncOperation );

			        LogManager.FENRETOLogger.WriteToLog( LogConstants.LOG_ID_DROPERROR,  String.Format( "DROP WARNING: Libraries not yet loaded" ) );
			        RaiseUserCopyNotification(source, RequestCopyNotification.SyncPending);
			        return;
			    } 
            }

			if (!IsTransportAvailable())
			{
				// The retry re-enters QueueUserInitiatedCopy with the same source and items, so
				// every check runs again. The task is not started here; it is handed to
				// RunQueueDependentTask.
				Action action = () =>
				{
					RaiseUserCopyNotification(source, RequestCopyNotification.SyncProceeding);
					QueueUserInitiatedCopy(source, itemsToCopy, isSyncOperation);
				};
				Task task = new Task(action);

		        LogManager.FENRETOLogger.WriteToLog( LogConstants.LOG_ID_DROPERROR,  String.Format( "DROP WARNING: Volumes not yet available" ) );
				RaiseUserCopyNotification(source, RequestCopyNotification.SyncPending);
                // If the work queue is already connected, the retry runs synchronously on this
                // thread before the method returns. Otherwise it waits until OnWorkQueueConnected
                // starts it.
                RunQueueDependentTask(task);
				return;
			} 

            isSyncReady = true;
        }

        /// <summary>
        /// True when either side of the context has reported a load failure since the set was last
        /// cleared.
        /// </summary>
        private bool IsSourceAndTargetFailed(SyncContext syncContext)
        {
            lock (_sourceAndTargetFailedLock)
            {
                return _sourceAndTargetFailed.Contains(syncContext.SourceMediaSource) ||
                       _sourceAndTargetFailed.Contains(syncContext.TargetMediaSource);
            }  
        }

        private bool IsDeviceConnected()
        {
            var device = _deviceNode as DeviceNode;
            return device.Device.AssociatedDevice.IsAttached;
        }

        /// <summary>
        /// SyncPending is logged as a warning and every other reason as an error. RequestCopyFailed
        /// is raised for every reason, including SyncProceeding and SyncPendingFail.
        /// </summary>
        private void RaiseUserCopyNotification(MediaSource source, RequestCopyNotification reason)
        {
		    string msg = (reason == RequestCopyNotification.SyncPending) ? "DROP WARNING" : "DROP ERROR";

            LogManager.FENRETOLogger.WriteToLog( LogConstants.LOG_ID_DROPERROR,  String.Format( "{0}: source = {1}, reason = {2}", msg, source, reason ) );
            Eventer.Raise(this, RequestCopyFailed, new RequestCopyFailedEventArgs(source, reason));
        }

        /// <summary>
        /// Looks up the relationship through the manager for that media source, using a context
        /// built from the same source, and wraps the result.
        /// </summary>
        public SyncRelationshipWrapper GetSyncRelationship(MediaSource sourceMediaSource, IMediaItem mediaItem)
        {
            var syncContext = SyncContext.CreateContextFromMediaSource(sourceMediaSource, _desktopNode, _deviceNode);
            var syncRelationshipManager = _syncRelationships.GetManager(sourceMediaSource);
            var syncRelationship = syncRelationshipManager.GetSyncRelationship( syncContext, mediaItem);

            return new SyncRelationshipWrapper(syncRelationship);
        }

        public SyncRelationshipManager GetSyncRelationshipManager( MediaSource sourceMediaSource )
        {
            return _syncRelationships.GetManager( sourceMediaSource );
        }

        /// <summary>
        /// This is an iterator, so neither GetManager nor the manager's enumeration runs until the
        /// caller starts iterating, and each relationship is wrapped as it is yielded.
        /// </summary>
        public IEnumerable<SyncRelationshipWrapper>GetAllSyncRelationships(MediaSource sourceMediaSource)
        {
            var syncRelationshipManager = _syncRelationships.GetManager(sourceMediaSource);
            foreach (var syncRelationship in syncRelationshipManager.GetAllSyncRelationships())
            {
                yield return new SyncRelationshipWrapper(syncRelationship);
            }
        }

        /// <summary>
        /// Blacklisting only updates state. Un-blacklisting also passes the relationships the
        /// manager reports as updated to QueueUserUnblacklisting, which requeues their items in
        /// both directions.
        /// </summary>
        public void SetUserBlacklisting(MediaSource sourceMediaSource, IList<IMediaItem> mediaItems, bool isUserBlacklisted)
        {
            var syncContext = SyncContext.CreateContextFromMediaSource(sourceMediaSource, _desktopNode, _deviceNode);
            var syncRelationshipManager = _syncRelationships.GetManager(sourceMediaSource);

            IList<SyncRelationship> updatedSyncRelationships;
            syncRelationshipManager.SetUserBlacklistState(syncContext, mediaItems, isUserBlacklisted, out updatedSyncRelationships);

            if(!isUserBlacklisted)
                QueueUserUnblacklisting(syncContext.DesktopMediaSource, syncContext.DeviceMediaSource, updatedSyncRelationships);
        }

        /// <summary>
        /// Marks one relationship directly through SyncMaskHelper, with no context, queuing or
        /// events.
        /// </summary>
        public void SetUserBlacklisting( SyncRelationship relationship )
        {
            SyncMaskHelper.MarkUserBlacklisted( relationship );
        }

        /// <summary>
        /// Blacklists every relationship in the repository across all sources, then shows a
        /// warning-severity notification on the device node.
        /// </summary>
        public void BlacklistAllSyncRelationships(INode targetNode)
        {
            _syncRelationships.BlackListAllRelationships();

            NotificationMessage msg = new NotificationMessage( 0, CalneVio.Common.Resources.Language.___SyncResetComplete,
                CalneVio.Common.Resources.Language.___SyncResetCompleteDescription );
            msg.Severity = Torrora.Common.Utilities.Notification.NotificationSeverity.Warning;
            _deviceNode.DisplayNotification(msg);
        }

        /// <summary>
        /// Turns shell-dropped path strings into shell copy work items and schedules them directly
        /// on the target node's work manager. This bypasses the sync scheduler and the copy-request
        /// events. The context uses MetaBrowser for both sources, with the target node on both
        /// sides. A null array, zero work items or a missing work manager means nothing is
        /// scheduled. The target node is cast to DeviceNode to read its media paths.
        /// </summary>
        public void QueueShellInitiatedCopy(String[] shellDropData, INode targetNode)
        {
            if (shellDropData == null)
                return;
            
            List<IFilePath> filePaths = shellDropData.Select(s => new FilePath(s)).ToList<IFilePath>();
           
            List<NodeWorkItem> workItems = SyncEngineWorkItemFactory.CreateShellCopyWorkItems(filePaths);

            if (workItems.Count > 0)
            {
                var workMgr = targetNode.NodeWorkManager;
                if (workMgr == null)
                    return;

                targetNode.NodeWorkManager.Schedule(new ScheduledWork(MediaSource.MetaBrowser, workItems,
                                                                  ( (DeviceNode)targetNode ).MediaPaths, WorkOrigin.UserInitiatedFromShell,
                                                                  new SyncContext(targetNode, targetNode, MediaSource.MetaBrowser, MediaSource.MetaBrowser, true)));
            }
        }

        /// <summary>
        /// Deletes the relationships for the given items through the manager for that media source.
        /// </summary>
        public void RemoveSyncRelationship(MediaSource mediaSource, IList<IMediaItem> mediaItems)
        {
            var syncContext = SyncContext.CreateContextFromMediaSource(mediaSource, _desktopNode, _deviceNode);
            var syncRelationshipManager = _syncRelationships.GetManager(mediaSource);
            syncRelationshipManager.DeleteSyncRelationship(syncContext, mediaItems);
        }

        public void DeleteAllSyncRelationships()
        {
            _syncRelationships.DeleteAll();
        }

        /// <summary>
        /// Collects every item on each side of the relationships, expanded to contained and
        /// supporting items, and removes duplicates through the HashSets. It then issues two sync
        /// drops: desktop items from the desktop source and device items from the device source.
        /// Each drop goes through the full QueueUserInitiatedCopy checks, including when its set is
        /// empty.
        /// </summary>
        private void QueueUserUnblacklisting(MediaSource desktopSource, MediaSource deviceSource, IEnumerable<SyncRelationship> syncRelationships)
        {
            var desktopItems = new HashSet<IMediaItem>();
            var deviceItems = new HashSet<IMediaItem>();

            foreach (var relationship in syncRelationships)
            {
                if (relationship.DesktopMediaItem != null)
                {
                    foreach (var item in ExpandMediaItem(relationship.DesktopMediaItem))
                    {
                        desktopItems.Add(item);
                    }
                }
                if (relationship.DeviceMediaItem != null)
                {
                    foreach (var item in ExpandMediaItem(relationship.DeviceMediaItem))
                    {
                        deviceItems.Add(item);
                    }
                }
            }

            QueueUserInitiatedCopy(desktopSource, desktopItems, true);
            QueueUserInitiatedCopy(deviceSource, deviceItems, true);
        }

        /// <summary>
        /// Yields the item itself first, then every item a provider exposes, then a non-null
        /// supporting item. For example, an item whose provider returns three items and which also
        /// has a supporting item yields five items.
        /// </summary>
        static IEnumerable<IMediaItem> ExpandMediaItem ( IMediaItem mediaItem )
        {
            yield return mediaItem;

            var provider = mediaItem as IMediaItemProvider;
            if ( provider != null )
            {
                foreach ( var item in provider.GetMediaItems<IMediaItem>() )
                {
                    yield return item;
                }
            }

            var supportingItem = mediaItem as ISupportingItem;
            if ( supportingItem != null && supportingItem.SupportingItem != null )
                yield return supportingItem.SupportingItem;
        }

        /// <summary>
        /// Only enabling sync triggers work; disabling queues nothing here.
        /// </summary>
        private void OnSyncEnabledChanged(object sender, SyncEnabledEventArgs e)
        {
            if (e.IsEnabled)
            {
                var syncContext = SyncContext.CreateContextFromMediaSource(e.MediaSource, _desktopNode, _deviceNode);
                StartUpdateAndQueueTask(syncContext, SyncTaskDirectives.QueueSyncItems);
            }
        }

        /// <summary>
        /// Handles both power status changes and power level increases. When power now suffices,
        /// every desktop source with sync active gets a QueueSyncItems task.
        /// </summary>
        private void OnDevicePowerStatusChanged(object sender, EventArgs e)
        {
            if (DoesDeviceHaveEnoughPowerForAutoSync())
            {
                foreach (var source in _desktopNode.MediaSources)
                {
                    var syncContext = SyncContext.CreateContextFromMediaSource(source, _desktopNode, _deviceNode);

                    if (syncContext.IsSyncActiveForSourceMedia)
                    {
                        StartUpdateAndQueueTask(syncContext, SyncTaskDirectives.QueueSyncItems);
                    }
                }
            }
        }

        /// <summary>
        /// Auto sync is allowed on external power, or on battery above 20. For example, a level of
        /// 20 returns false, 21 returns true, and an unknown level (null) returns false.
        /// </summary>
        private bool DoesDeviceHaveEnoughPowerForAutoSync()
        {
            var device = (IDeviceNode)_deviceNode;
            if (device.DeviceHasPower)
                return true;

            var powerLevel = device.DevicePowerLevel;
            return powerLevel.HasValue && powerLevel.Value > 20;
        }

        private void OnDesktopLoadComplete(object sender, MediaSourceEventArgs e)
        {
            HandleDataSourceLoadComplete(e.MediaSource);
        }

        private void OnDesktopMusicSourceChanged( object sender, MusicSourceChangedEventArgs e )
        {
            SyncContext syncContext = SyncContext.CreateContextFromMediaSource( e.NewMediaSource, _desktopNode, _deviceNode );

            StartUpdateAndQueueTask( syncContext, SyncTaskDirectives.QueueSyncItems );
        }

        private void OnDesktopLibraryChanged(object sender, LibraryStructureChangeEventArgs e)
        {
            this.HandleLibraryChanged(sender, e);
        }

        /// <summary>
        /// A load-complete for the aggregate Device source is handled as loading both the
        /// BluetoothObex and UsbMsc sources; any other source is handled as itself.
        /// </summary>
        private void OnDeviceDataSourceLoadComplete(object sender, MediaSourceEventArgs e)
        {
            if (e.MediaSource == MediaSource.Device)
            {
                HandleDataSourceLoadComplete(MediaSource.BluetoothObex);
                HandleDataSourceLoadComplete(MediaSource.UsbMsc);
            }
            else
            {
                HandleDataSourceLoadComplete(e.MediaSource);
            }
        }

        /// <summary>
        /// Shared by the desktop and device nodes. Records the failure, then drops deferred sync
        /// items for the affected desktop sources and raises SyncPendingFail once for each source
        /// that had an entry.
        /// </summary>
        private void OnDataSourceLoadFailed(object sender, MediaSourceEventArgs e)
        {
            lock (_sourceAndTargetFailedLock)
            {
                _sourceAndTargetFailed.Add(e.MediaSource);
            }

            foreach (var source in RemovePendingUserItems(e.MediaSource))
            {
                RaiseUserCopyNotification(source, RequestCopyNotification.SyncPendingFail);
            }
        }

        /// <summary>
        /// For a device source, removes the sync-items entry of every related desktop source and
        /// returns those that had one. For a desktop source, it removes that source's own entry.
        /// </summary>
        private IEnumerable<MediaSource> RemovePendingUserItems(MediaSource mediaSource)
        {
            var result = new List<MediaSource>();
            lock (_pendingUserItemsToCopyLock)
            {
                if (MediaSourceClass.IsDeviceSource(mediaSource))
                {
                    // The Where predicate performs the removal, and AddRange enumerates it
                    // immediately inside the lock, so each related source is checked and removed
                    // exactly once.
                    result.AddRange(MediaSources.RelatedDesktopSources(mediaSource).Where(source => _pendingUserItemsToCopy.Remove(source)));
                }
                else if (_pendingUserItemsToCopy.Remove(mediaSource))
                {
                    result.Add(mediaSource);
                }
            }
            return result;
        }

        private void OnDeviceDatasourceLibraryChanged(object sender, LibraryStructureChangeEventArgs e)
        {
            this.HandleLibraryChanged(sender, e);
        }

        /// <summary>
        /// Detaches the work-item handlers from the device work manager and resets state tied to
        /// the connection. Loaded pairs are forgotten, so the next load-complete runs relationship
        /// updates again. Failures of the device-side sources are cleared, and deferred tasks and
        /// deferred sync user items are dropped.
        /// </summary>
        private void OnWorkQueueDisconnected(object sender, EventArgs e)
        {
            _deviceNode.NodeWorkManager.WorkItemCompleted -= OnWorkItemCompleted;
            _deviceNode.NodeWorkManager.WorkItemFailed -=  OnWorkItemFailed;
            _deviceNode.NodeWorkManager.WorkQueueIdle -= OnWorkQueueIdle;
            IsWorkQueueConnected = false;

            lock (_sourceAndTargetLoadedLock)
            {
                _sourceAndTargetLoaded.Clear();
            }

            lock (_sourceAndTargetFailedLock)
            {
                // Only these device-side failures are cleared; failures recorded for other sources
                // remain.
                _sourceAndTargetFailed.Remove(MediaSource.LeftPaneSearch);
                _sourceAndTargetFailed.Remove(MediaSource.BluetoothObex);
                _sourceAndTargetFailed.Remove(MediaSource.Device);
                _sourceAndTargetFailed.Remove(MediaSource.UsbMsc);
            }

            ClearPendingTasks();
            ClearPendingUserItems();
        }

        private void ClearPendingUserItems()
        {
            lock ( _pendingUserItemsToCopyLock )
            {
                _pendingUserItemsToCopy.Clear();
            }
        }

        /// <summary>
        /// Saves all relationships on a background task each time the device queue becomes idle,
        /// rather than after each item.
        /// </summary>
        private void OnWorkQueueIdle(object sender, EventArgs e)
        {
            TaskWithLogging.StartNew(() => _syncRelationships.SaveAll(), "Saving sync relationships");
        }

        /// <summary>
        /// When the work queue is connected, the task runs synchronously on the caller's thread and
        /// the priority is ignored. Otherwise the task is queued by priority, and
        /// IsTransportAvailable is called to try initializing the drives, with its result
        /// discarded.
        /// </summary>
        public void RunQueueDependentTask( Task subTask, PriorityLevel priority = PriorityLevel.Normal)
        {
            if (IsWorkQueueConnected)
            {
                subTask.RunSynchronously();
                return;
            }

            lock (_pendingTasksLock)
            {
                _pendingTasks.Enqueue( subTask, priority );
            }

            IsTransportAvailable();
        }

        /// <summary>
        /// Handlers are attached before the flag is set. Queued tasks are then started in priority
        /// order. Start schedules them on the task scheduler, so, unlike the connected path of
        /// RunQueueDependentTask, they run asynchronously.
        /// </summary>
        private void OnWorkQueueConnected(object sender, EventArgs e)
        {
            _deviceNode.NodeWorkManager.WorkItemFailed +=  OnWorkItemFailed;
            _deviceNode.NodeWorkManager.WorkItemCompleted += OnWorkItemCompleted;
            _deviceNode.NodeWorkManager.WorkQueueIdle += OnWorkQueueIdle;
            IsWorkQueueConnected = true;

            lock (_pendingTasksLock)
            {
                while (!_pendingTasks.IsEmpty)
                    _pendingTasks.Dequeue().Start();

                ClearPendingTasks();
            }
        }
        
        /// <summary>
        /// Subscribed on both the desktop and the device work managers. The work is removed from
        /// the scheduler's queue in every case.
        /// </summary>
        private void OnWorkItemFailed(object sender, WorkItemFailedArgs e)
        {
            WorkDescription work = e.WorkDescription;
            _workScheduler.ClearFromQueue( work );

            // Handles only a cancellation that did not come from the scheduler, for work created
            // by the sync engine or by a shell drop. Cleanup, notify and delete work are then
            // excluded. What remains has its source item blacklisted and, for a list, its
            // descendants too.
            if ( !work.IsCanceledByScheduler && e.FailedFromCancel )
            {
                if (e.WorkDescription.OriginalNodeWorkItem.WorkOrigin == WorkOrigin.SyncEngine ||
                    e.WorkDescription.OriginalNodeWorkItem.WorkOrigin == WorkOrigin.UserInitiatedFromShell)
                {
                    if (work.WorkType != WorkType.Cleanup && work.WorkType != WorkType.Notify  && work.WorkType != WorkType.Delete)
                    {
                        var syncContext = SyncContext.CreateContextFromMediaSource(work.MediaSource, _desktopNode, _deviceNode);
                        var syncRelationshipManager = _syncRelationships.GetManager(syncContext.SourceMediaSource);
                        
                        syncRelationshipManager.BlacklistSourceItem(syncContext, work.Command.SourceMediaItem);

                        if (work.Command.SourceMediaItem is IMediaItemList)
                        {
                            syncRelationshipManager.BlacklistDescendants(syncContext, (IMediaItemList) work.Command.SourceMediaItem, true);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Work with no source media item returns before ClearFromQueue, and cleanup work is
        /// cleared and then ignored. For the transfer-like work types, the relationship is updated
        /// with the assigned path and SyncRelationshipsUpdated is raised. Copy, sync, delete,
        /// update and rename on non-virtual items also patch the target library. Deleting a virtual
        /// list blacklists it on the target side.
        /// </summary>
        private void OnWorkItemCompleted(object sender, WorkItemArgs e)
        {
            WorkDescription work = e.WorkDescription;

            if(e.WorkDescription.Command.SourceMediaItem == null)
                return;

            _workScheduler.ClearFromQueue( work );

            // Cleanup commands are not tied to media items
            // Also, we don't need to update the sync relationship for cleanup commands
            if (e.WorkDescription.MediaSource == MediaSource.Cleanup)
                return;

            var syncContext = SyncContext.CreateContextFromMediaSource(e.WorkDescription.MediaSource,
                                                                       _desktopNode, _deviceNode);
            var syncRelationshipManager = _syncRelationships.GetManager(syncContext.SourceMediaSource);

            // Update the sync relationship for items copied to the device.  The device
            // is always the target in sync
            if (e.WorkDescription.WorkType == WorkType.Assignment ||
                e.WorkDescription.WorkType == WorkType.DevicePlaylistImport ||
                e.WorkDescription.WorkType == WorkType.Copy ||
                e.WorkDescription.WorkType == WorkType.Sync ||
                e.WorkDescription.WorkType == WorkType.Update ||
                e.WorkDescription.WorkType == WorkType.Rename)
            {
                syncRelationshipManager.UpdateSyncdItem(syncContext, work.Command.SourceMediaItem, work.AssignedPath);
                Eventer.Raise(this, SyncRelationshipsUpdated, new SyncRelationshipsUpdatedEventArgs(syncContext));
            }

            // A virtual list skips the library patch; for example, deleting one goes to the
            // blacklist step below instead of to UpdateTargetLibrary.
            bool isVirtual = e.WorkDescription.Command.SourceMediaItem is IMediaItemList && 
                             ((IMediaItemList)e.WorkDescription.Command.SourceMediaItem).IsVirtual;

            // Assignment and DevicePlaylistImport update the relationship above but leave the
            // library alone. Delete patches the library but skips the relationship update.
            if (e.WorkDescription.WorkType == WorkType.Copy ||
                e.WorkDescription.WorkType == WorkType.Sync ||
                e.WorkDescription.WorkType == WorkType.Delete ||
                e.WorkDescription.WorkType == WorkType.Update ||
                e.WorkDescription.WorkType == WorkType.Rename)
                if (!isVirtual)
                {
                    UpdateTargetLibrary(e);
                }

            if (e.WorkDescription.WorkType == WorkType.Delete)
            {
                if (isVirtual)
                {
                    syncRelationshipManager.BlacklistTargetItem(syncContext, work.Command.SourceMediaItem);
                }
            }
        }

        /// <summary>
        /// Logic to update the target library after a copy, sync or delete.  This method
        /// overcomes timing issues with the async refreshing of device libraries.
        /// </summary>
        /// <param name="args"></param>
        private void UpdateTargetLibrary(WorkItemArgs args)
        {
            // A null result means the target is not a DeviceNode, so only the desktop-side
            // thumbnail handling runs.
            INode deviceNode = GetTargetAsDeviceNode(args);
            if (deviceNode == null)
            {
                HandleDesktopWorkComplete(args);    
                return;
            }

            DeviceDataSource deviceDataSource;
            
            // Each case patches the device data source directly. Update and Rename replace the
            // target item, Copy and Sync add the item, and Delete removes it; Notify does nothing.
            switch (args.WorkDescription.WorkType)
            {
                case WorkType.Notify:
                    break;
                case WorkType.Update:
                    // Update work is expected to carry a CopyCommandEx, and any other command type
                    // makes this cast throw InvalidCastException.
                    CopyCommandEx copyCommand = (CopyCommandEx) args.WorkDescription.Command;
                    // The work's media source is mapped to the device's associated source to find
                    // the data source; the Delete case below uses the work's own source as is.
                    deviceDataSource = deviceNode.GetDataSource<DeviceDataSource>(deviceNode.GetAssociatedMediaSource(args.WorkDescription.MediaSource));
                    deviceDataSource.ForceUpdateLibrary(copyCommand.TargetMediaItem, copyCommand.SourceMediaItem, args.WorkDescription.AssignedPath);
                    break;
                case WorkType.Rename:
                    RenamePlaylistCommand renamePlaylsitCommand = (RenamePlaylistCommand) args.WorkDescription.Command;
                    deviceDataSource = deviceNode.GetDataSource<DeviceDataSource>(deviceNode.GetAssociatedMediaSource(args.WorkDescription.MediaSource));
                    deviceDataSource.ForceUpdateLibrary(renamePlaylsitCommand.CopyRenamedPlaylistCommand.TargetMediaItem, renamePlaylsitCommand.SourceMediaItem, args.WorkDescription.AssignedPath);
                    break;
                case WorkType.Copy:
                case WorkType.Sync:
                    // A transfer that reports an OK status but carries SomeDataCopyFailed leaves
                    // the library unchanged; only fully successful copies are added.
                    if (args.WorkDescription.TransportStatus.IsStatusOk() && 
                        args.WorkDescription.TransportStatus.Message != DataTransportStatus.StatusMessage.SomeDataCopyFailed)
                    {
                        deviceDataSource = deviceNode.GetDataSource<DeviceDataSource>(deviceNode.GetAssociatedMediaSource(args.WorkDescription.MediaSource));
                        deviceDataSource.ForceAddToLibrary(args.WorkDescription.Command.SourceMediaItem, args.WorkDescription.AssignedPath);
                    }
                    break;
                case WorkType.Delete:
                    deviceDataSource = deviceNode.GetDataSource<DeviceDataSource>(args.WorkDescription.MediaSource);
                    
                    deviceDataSource.ForceRemoveFromLibrary(args.WorkDescription.Command.SourceMediaItem as IDeviceMediaItem);
                    break;
            }
        }

        /// <summary>
        /// Only copy, sync and update work into the Video or Picture desktop source does anything
        /// here. The device data source's thumbnail for the source item's id is added to the
        /// desktop library under the assigned path. A device picture's orientation is carried over
        /// to that thumbnail.
        /// </summary>
        private void HandleDesktopWorkComplete( WorkItemArgs args )
        {
            MediaSource desktopMediaSource = _desktopNode.GetAssociatedMediaSource( args.WorkDescription.MediaSource );

            switch (args.WorkDescription.WorkType)
            {
                case WorkType.Copy:
                case WorkType.Sync:
                case WorkType.Update:
                    if ( desktopMediaSource == MediaSource.Video || desktopMediaSource == MediaSource.Picture )
                    {
#region Adding Thumbnail to FSDS after Bb37 update is done

                        DeviceDataSource ddsSource = _deviceNode.GetDataSource<DeviceDataSource>( _deviceNode.GetAssociatedMediaSource( args.WorkDescription.MediaSource ) );
                        CopyCommandEx copyCommand = (CopyCommandEx) args.WorkDescription.Command;

                        IThumbnail ddsThumbnail = ddsSource.ThumbnailAccess.Thumbnails[copyCommand.SourceMediaItem.Id];

                        FilesystemDataSource sourceDataSource = _desktopNode.GetDataSource<FilesystemDataSource>(desktopMediaSource);
                        FsdsLibrary srcLibrary = (FsdsLibrary)sourceDataSource.Library;

                        if (srcLibrary != null)
                        {                        
                            // The assigned path is treated as a file path, so the thumbnail is
                            // registered against the copied file's desktop location.
                            IFilePath destPath = (IFilePath) args.WorkDescription.AssignedPath;

                            // if we're adding a device picture and it has an orientation,
                            // transfer the orientation over to the FD thumbnail
                            DevicePicture devPic = copyCommand.SourceMediaItem as DevicePicture;
                            if (devPic != null)
                                ddsThumbnail.Orientation = devPic.Orientation;
                            
                            srcLibrary.ForceAddThumbnail(destPath, ddsThumbnail);
                        }

#endregion
                    }
                    break;
            }
        }

        /// <summary>
        /// Delete work returns the device node. For other work, the context's target is returned
        /// when it is a DeviceNode and null otherwise, and UpdateTargetLibrary treats null as
        /// desktop-bound work.
        /// </summary>
        private INode GetTargetAsDeviceNode(WorkItemArgs args)
        {
            INode node;
            if (args.WorkDescription.WorkType == WorkType.Delete)
            {
                node = _deviceNode;
            }
            else
            {
                SyncContext syncContext = SyncContext.CreateContextFromMediaSource(args.WorkDescription.MediaSource, _desktopNode, _deviceNode);
                node = syncContext.TargetNode as DeviceNode;
            }

            return node;
        }

        private void HandleLibraryChanged(object sender, LibraryStructureChangeEventArgs e)
        {
            // NOTE: We can change library data when sending us notifications, (e.g. add new list), but we can prevent the "copy" from happening.
            // Steps to take when library changes external to SyncEngine copy mechanism:
            // Rebaseline the sync relationship for a source
            // When the library change is initiated from the device, copy the new device items to the desktop
            
            if (!e.ChangesFound())
                return;

            // The sender must be the data source that changed, because its MediaSource picks the
            // context and it is handed on to the update queue.
            IDataSource dataSource = (IDataSource) sender;

            var syncContext = SyncContext.CreateContextFromMediaSource(dataSource.MediaSource, _desktopNode, _deviceNode);
            StartUpdateAfterLibraryChangeTask(syncContext, dataSource, e);
        }

        /// <summary>
        /// Processes a pair only when it is registered and not yet in _sourceAndTargetLoaded, all
        /// under the loaded-pairs lock. It always requests a relationship update and sync queueing.
        /// It adds user-item draining when items were deferred for the desktop source. The task
        /// starts only when both sides are active.
        /// </summary>
        private void HandleDataSourceLoadComplete(MediaSource mediaSource)
        {
            lock ( _sourceAndTargetLoadedLock )
            {
                var syncContext = SyncContext.CreateContextFromMediaSource( mediaSource, _desktopNode, _deviceNode );
                var loadedPair = SyncMediaPairHelper.ToSyncMediaPair(mediaSource, syncContext.DesktopNode);

                if ( syncContext.AreSourceAndTargetRegistered() && !_sourceAndTargetLoaded.Contains(loadedPair))
                {
                    SyncTaskDirectives directives = SyncTaskDirectives.UpdateRelationships;

                    directives |= SyncTaskDirectives.QueueSyncItems;

                    lock (_pendingUserItemsToCopyLock)
                    {
                        MediaSource desktopMediaSource = syncContext.DesktopMediaSource;
                        if (_pendingUserItemsToCopy.ContainsKey(desktopMediaSource))
                        {
                            if (_pendingUserItemsToCopy[desktopMediaSource].Count > 0 ||
                                _pendingUserItemsToDirectCopy[desktopMediaSource].Count > 0)
                            {
                                directives |= SyncTaskDirectives.QueueUserItems;
                            }
                        }
                    }

                    if (syncContext.AreSourceAndTargetActive())
                    {
                        StartUpdateAndQueueTask( syncContext, directives );
                    }

                    // The pair is marked, and SourceAndTargetRegistered raised, even when no task
                    // ran because a side was inactive, so a later load-complete does not start one
                    // for this pair.
                    _sourceAndTargetLoaded.Add(loadedPair);
                    Eventer.Raise(this, SourceAndTargetRegistered, new SourceAndTargetRegisteredEventArgs(loadedPair));
                }
            }
        }

        private void StartUpdateAfterLibraryChangeTask(SyncContext syncContext, IDataSource dataSource,
            LibraryStructureChangeEventArgs args)
        {
            // Library changes for pairs that are not yet registered are dropped.
            if (syncContext.AreSourceAndTargetRegistered())
            {
                var queue = GetSyncEngineUpdateQueue(syncContext);
                queue.QueueLibraryUpdate(args, dataSource);
            }
        }

        /// <summary>
        /// Queues are keyed by the context's source media source and created once under the lock;
        /// the returned queue is then used outside the lock.
        /// </summary>
        private SyncEngineLibraryUpdateQueue GetSyncEngineUpdateQueue(SyncContext syncContext)
        {
            SyncEngineLibraryUpdateQueue queue;
            lock (_libraryUpdateQueuesLock)
            {
                if (!_libraryUpdateQueues.TryGetValue(syncContext.SourceMediaSource, out queue))
                {
                    queue = new SyncEngineLibraryUpdateQueue(syncContext.SourceMediaSource, _desktopNode, _deviceNode, this, _syncRelationships);
                    _libraryUpdateQueues.Add(syncContext.SourceMediaSource, queue);
                }
            }

            return queue;
        }

        /// <summary>
        /// Does nothing for unregistered pairs. The work runs on a thread-pool task. It turns the
        /// context around so the desktop is the source. When requested, it drains and clears the
        /// deferred items, raising the priority to High, and updates relationships. The actual
        /// queueing is wrapped in a second task and handed to RunQueueDependentTask, so it waits
        /// for the device work queue.
        /// </summary>
        private void StartUpdateAndQueueTask( SyncContext syncContext, SyncTaskDirectives directives)
        {
            if (!syncContext.AreSourceAndTargetRegistered())
            {
                return;
            }

            Task.Factory.StartNew(() =>
            {
                LogManager.FENRETOLogger.WriteToLog( LogConstants.LOG_ID_UBER_DEBUG,  String.Format( "StartCopyTasks for MediaSource {0}", syncContext.SourceMediaSource ) );
                PriorityLevel priority = PriorityLevel.Normal;
                // After this, the manager, the candidate set and the forward queueing below treat
                // the desktop as the source, and the reverse context covers device-to-desktop
                // work.
                if (!syncContext.IsSourceDesktop)
                    syncContext = syncContext.GetReverseContext();

                SyncRelationshipManager syncRelationshipManager = _syncRelationships.GetManager(syncContext.SourceMediaSource);
                IEnumerable<IMediaItem> userItemsToCopy = new List<IMediaItem>();
                IEnumerable<IMediaItem> pendingItemsToDirectCopy  = new List<IMediaItem>();

                bool isUserCopyPending = ((directives & SyncTaskDirectives.QueueUserItems) != 0);
                if (isUserCopyPending)
                {
                    lock (_pendingUserItemsToCopyLock)
                    {
                        MediaSource source = syncContext.DesktopMediaSource;
                        // QueueUserItems is set only after HandleDataSourceLoadComplete has found
                        // this key, so direct indexing is expected to succeed. The copies are
                        // taken and the sets cleared under the lock, so items dropped afterwards
                        // start a new batch.
                        userItemsToCopy = new List<IMediaItem>(_pendingUserItemsToCopy[source]).Distinct(_mediaItemEqualityComparer);
                        pendingItemsToDirectCopy = new List<IMediaItem>(_pendingUserItemsToDirectCopy[source]).Distinct(_mediaItemEqualityComparer);

                        _pendingUserItemsToCopy[source].Clear();
                        _pendingUserItemsToDirectCopy[source].Clear();
                    }

                    priority = PriorityLevel.High;
                }

                // Deferred sync items are always queued in dragged-only mode, unlike live drops,
                // which may be merged with auto-sync candidates.
                var syncCandidateSet = new SyncCandidateSet(syncContext, syncRelationshipManager, userItemsToCopy)
                    {UserDraggedItemsOnlyMode = true};

                if ((directives & SyncTaskDirectives.UpdateRelationships) != 0)
                {
                    syncRelationshipManager.UpdateSyncRelationships(syncContext);
                    Eventer.Raise(this, SyncRelationshipsUpdated, new SyncRelationshipsUpdatedEventArgs(syncContext));    
                }

                var task = new Task(() =>
                {
                    if (isUserCopyPending)
                        RaiseUserCopyNotification(syncContext.DesktopMediaSource,
                                                  RequestCopyNotification.SyncProceeding);

                    // Queues forward, then reverse. Without QueueSyncItems, a one-time-import
                    // device source still has its device-to-desktop items queued, and the
                    // isOneTimeImport argument bypasses the active-sync check.
                    if ((directives & SyncTaskDirectives.QueueSyncItems) != 0)
                    {
                        QueueItemsForContext(syncContext, syncRelationshipManager);

                        // Check to see if anything from the target needs to be copied to the desktop
                        SyncContext reverseSyncContext = syncContext.GetReverseContext();
                        QueueItemsForContext(reverseSyncContext, syncRelationshipManager);
                    }
                    else if (syncContext.IsOneTimeImport(syncContext.DeviceMediaSource))
                    {
                        SyncContext reverseSyncContext = syncContext.GetReverseContext();
                        QueueItemsForContext(reverseSyncContext, syncRelationshipManager, false, true);
                    }

                    if (isUserCopyPending)
                    {
                        // The candidate set is already in dragged-only mode, so a cancelled
                        // request is simply dropped. The direct-copy items are queued afterwards
                        // either way.
                        QueueItemsRequringUserInitiatedCopy(syncCandidateSet, syncContext, syncRelationshipManager);
                        var nonSyncItemsToDirectCopy = pendingItemsToDirectCopy as IList<IMediaItem> ?? pendingItemsToDirectCopy.ToList();
                        if ( nonSyncItemsToDirectCopy.Any() )
                        {
                            QueueItemsForDirectCopy( syncContext, nonSyncItemsToDirectCopy );
                        }
                    }
                }); 

                RunQueueDependentTask(task, priority);
            });
        }

        /// <summary>
        /// Tries to initialize the device drives and reports whether that succeeded; the attempt is
        /// repeated on each call, including the calls from RunQueueDependentTask.
        /// </summary>
        private bool IsTransportAvailable()
        {
            var device = _deviceNode as DeviceNode;
            return device.Device.TryInitializeDrives();
        }

        /// <summary>
        /// Returns early when sync is inactive for the source (unless this is a one-time import) or
        /// when power is too low for auto sync. With onlyModifiedItems, only relationships whose
        /// ActionRequired is not None are offered to RequestCopyToStart, but every relationship the
        /// manager returned is queued. The offered sequence is lazy, so Distinct runs as event
        /// handlers enumerate it.
        /// </summary>
        public void QueueItemsForContext(SyncContext syncContext, SyncRelationshipManager syncRelationshipManager, bool onlyModifiedItems = false, bool isOneTimeImport = false )
        {
            if (!syncContext.IsSyncActiveForSourceMedia && !isOneTimeImport)
            {
                return;
            }
            if (!DoesDeviceHaveEnoughPowerForAutoSync())
            {
                return;
            }

            IList<SyncRelationship> copiableItems = syncRelationshipManager.GetCopiableItems( syncContext, onlyModifiedItems );

            var copyToSync = copiableItems.Where(relationship => !onlyModifiedItems || relationship.ActionRequired != ActionRequired.None)
                .Select(relationship => SyncMaskHelper.GetSourceMediaItem(syncContext, relationship)).Distinct(_mediaItemEqualityComparer);

            // An empty copiable list raises no request events at all.
            if (copiableItems.Count > 0 && RequestCopyToStart(syncContext, copyToSync))
            {
                QueueItems( syncContext, copiableItems, syncRelationshipManager, d => WorkOrigin.SyncEngine);
            }
        }

        /// <summary>
        /// Only desktop-sourced contexts are gated. RequestCopyToStartEvent handlers can set Cancel
        /// to veto, and when the request is not cancelled, CopyStartingEvent is raised through
        /// BeginRaiseInvoke. Device-sourced contexts return true without raising either event.
        /// </summary>
        private bool RequestCopyToStart(SyncContext syncContext, IEnumerable<IMediaItem> itemsToCopy)
        {
            if (syncContext.IsSourceDesktop)
            {
                var requestArgs = new RequestCopyToStartEventArgs(syncContext, itemsToCopy, syncContext.SourceMediaSource);
                Eventer.Raise(this, RequestCopyToStartEvent, requestArgs);

                if (!requestArgs.Cancel)
                {
                    Eventer.BeginRaiseInvoke(this, CopyStartingEvent, new CopyStartingEventArgs(syncContext, itemsToCopy, syncContext.SourceMediaSource));
                }
                return !requestArgs.Cancel;
            }
            return true;
        }


        /// <summary>
        /// Bypasses relationships. It needs the source data source and its library, and the copy
        /// request must not be cancelled. Each music track's supporting item is then appended once,
        /// and the direct-copy work items are scheduled. For example, two tracks that share one
        /// supporting item queue three items.
        /// </summary>
        private void QueueItemsForDirectCopy(SyncContext syncContext, IEnumerable<IMediaItem> itemsToQueue)
        {
            IDataSource dataSource = syncContext.SourceNode.GetDataSource<IDataSource>(syncContext.SourceMediaSource);
            if (dataSource == null || dataSource.Library == null)
                return;

            var itemsToQueueList = itemsToQueue as IList<IMediaItem> ?? itemsToQueue.ToList();
            if (!RequestCopyToStart(syncContext, itemsToQueueList))
                return;

            List<IMediaItem> fullItemsToQueue = new List<IMediaItem>(itemsToQueueList);
            foreach ( IMediaItem item in itemsToQueueList )
            {
                IMusicTrack musicTrack = item as IMusicTrack;
                if ( musicTrack != null && musicTrack.SupportingItem != null )
                {
                    if ( !fullItemsToQueue.Contains( musicTrack.SupportingItem ) )
                        fullItemsToQueue.Add( musicTrack.SupportingItem );
                }
            }

            List<NodeWorkItem> workItems = SyncEngineWorkItemFactory.CreateDirectCopyWorkItems( syncContext, dataSource, fullItemsToQueue);

            if (workItems.Count > 0)
            {
                _workScheduler.Schedule(syncContext, workItems);
            }
        }

        /// <summary>
        /// Builds Sync work items from the given relationships, asking getWorkOrigin for each
        /// item's origin, and schedules them. A missing data source or library, or zero resulting
        /// items, schedules nothing.
        /// </summary>
        private void QueueItems(SyncContext syncContext, IEnumerable<SyncRelationship> relationshipsRequiringAction,
            SyncRelationshipManager syncRelationshipManager, Func<IMediaItem, WorkOrigin> getWorkOrigin, bool isUserAction = false)
        {
            IDataSource dataSource = syncContext.SourceNode.GetDataSource<IDataSource>(syncContext.SourceMediaSource);
            if (dataSource == null || dataSource.Library == null)
                return;

            List<NodeWorkItem> workItems = SyncEngineWorkItemFactory.CreateWorkItems( syncContext, dataSource,
                relationshipsRequiringAction, syncRelationshipManager, getWorkOrigin, isUserAction, WorkType.Sync );

            if (workItems.Count > 0)
            {
                _workScheduler.Schedule(syncContext, workItems);
            }
        }

        private void ClearPendingTasks()
        {
            lock (_pendingTasksLock)
            {
                _pendingTasks.Clear();
            }
        }

        /// <summary>
        /// Applies the new name to the import paths at once if they exist; otherwise it sets a flag
        /// so OnImportPathsInitialized applies it when they are created.
        /// </summary>
        private void OnFriendlyNameChanged(object sender, EventArgs e)
        {
            var device = _deviceNode as IDeviceNode;
            if (device == null)
                return;

            if (device.ImportPaths != null)
            {
                UpdateImportPaths(device);
            }
            else
            {
                _friendlyNameChanged = true;
            }
        }

        /// <summary>
        /// A blank or whitespace-only name leaves all four import paths unchanged.
        /// </summary>
        private static void UpdateImportPaths( IDeviceNode device )
        {
            if ( device == null || device.ImportPaths == null )
                return;

            var friendlyName = device.Device.FriendlyName;
            if ( !string.IsNullOrWhiteSpace( friendlyName ) )
            {
                device.ImportPaths.DocsImportPath.ApplyNewFriendlyName(friendlyName);
                device.ImportPaths.MusicImportPath.ApplyNewFriendlyName(friendlyName);
                device.ImportPaths.PictureImportPath.ApplyNewFriendlyName(friendlyName);
                device.ImportPaths.VideoImportPath.ApplyNewFriendlyName(friendlyName);
            }
        }

        private void OnImportPathsInitialized(object sender, EventArgs e)
        {
            // The flag is cleared before the update, so one deferred change is applied once.
            if (_friendlyNameChanged && _deviceNode as IDeviceNode != null)
            {
                _friendlyNameChanged = false;
                UpdateImportPaths(_deviceNode as IDeviceNode);
            }
        }

        /// <summary>
        /// Runs on a background task. If the new path does not exist yet and sits beside an
        /// existing original path, the folder is moved and file paths are rewritten too. If that
        /// move fails, or the folder changes location, the new folder is only created and only
        /// folder paths move. If the new path already exists, the files stay where they are.
        /// Relationships are then retargeted and the library gains the new path.
        /// </summary>
        private void OnImportPathChanged(object sender, ImportPathChangedEventArgs e)
        {
            // Update all sync relationships with the old path prefix
            TaskWithLogging.StartNew(() =>
                                         {
                                             bool updateFilePaths = false;

                                             if ( !e.NewPath.Exists )
                                             {
                                                 try
                                                 {
                                                     // For example, renaming a folder under the same
                                                     // parent takes the TryMove branch, while pointing to
                                                     // a folder under another parent only creates the new
                                                     // folder.
                                                     if (e.OriginalPath.Parent.Equals(e.NewPath.Parent) && e.OriginalPath.Exists)
                                                     {
                                                         // We're just renaming something in place
                                                         if (!e.OriginalPath.TryMove(e.NewPath))
                                                         {
                                                             e.NewPath.EnsureExists(); // Let sync relationship updates occur but don't update files
                                                         }
                                                         else
                                                         {
                                                             updateFilePaths = true;
                                                         }
                                                     }
                                                     else
                                                     {
                                                         // Change of location for import folder
                                                         e.NewPath.EnsureExists(); // Let sync relationship updates occur but don't update files
                                                     }
                                                 }
                                                 catch (Exception ex)
                                                 {
                                                     // A failure here is logged, and the relationship and
                                                     // library updates below still run, with file paths
                                                     // left unchanged.
                                                     LogManager.Logger.ErrorFormat("Unable to move old import path \"{0}\" to \"{1}\": {2}",
                                                                                   e.OriginalPath.OriginalPath, e.NewPath.OriginalPath, ex.Message);
                                                 }
                                             }
                                             else
                                             {
                                                 LogManager.Logger.InfoFormat("The new import path \"{0}\" already exists. Folder sync relationships will move to the new location but old files will be left in their old homes", e.NewPath.OriginalPath );
                                             }

                                             var relationshipManager = _syncRelationships.GetManager(e.MediaSource);
                                             // Selects which relationships get their path prefix
                                             // rewritten: those whose desktop path is a folder,
                                             // or, after a successful move, every relationship
                                             // with a desktop path.
                                             relationshipManager.UpdateSyncPaths(e.OriginalPath, e.NewPath, 
                                                 item => item.DesktopPath != null && (updateFilePaths || item.DesktopPath is IFolderPath));

                                             if (e.NewPath != null && _desktopNode != null)
                                             {
                                                 AddNewImportPathToLibrary(e);
                                                 // The old folder is removed from the library only
                                                 // after a successful move, and only if the original
                                                 // folder no longer exists.
                                                 if (updateFilePaths && !e.OriginalPath.Exists)
                                                 {
                                                     RemoveOldImportPathFromLibrary(e);
                                                 }
                                             }
                                         }, "Updating import paths");

        }

        /// <summary>
        /// Only InvalidOperationException is caught and logged; any other exception propagates to
        /// the calling task.
        /// </summary>
        private void RemoveOldImportPathFromLibrary(ImportPathChangedEventArgs e)
        {
            try
            {
                MediaSource mediaSource = _desktopNode.GetAssociatedMediaSource(e.MediaSource);
                FilesystemDataSource dataSource = _desktopNode.GetDataSource<FilesystemDataSource>( mediaSource );
                if ( dataSource != null )
                    dataSource.RemoveList( e.OriginalPath );
            }
            catch ( InvalidOperationException ioe )
            {
                LogManager.FENRETOLogger.WriteToLog( LogConstants.LOG_ID_GENERAL_ERROR, String.Format( "Unable to remove old import path {0} from library", e.OriginalPath ) );            
                LogManager.FENRETOLogger.WriteExceptionToLog( ioe, LogConstants.LOG_ID_GENERAL_ERROR );
            }
        }

        /// <summary>
        /// Any exception is logged and swallowed, so a library failure does not fault the import
        /// path task.
        /// </summary>
        private void AddNewImportPathToLibrary(ImportPathChangedEventArgs e)
        {
            try
            {
                _desktopNode.AddImportPathToDataSource(e.MediaSource, e.NewPath);
            }
            catch (Exception ex)
            {
                LogManager.FENRETOLogger.WriteToLog( LogConstants.LOG_ID_GENERAL_ERROR, String.Format( "Unable to add new import path {0} to library", e.NewPath ) );            
                LogManager.FENRETOLogger.WriteExceptionToLog( ex, LogConstants.LOG_ID_GENERAL_ERROR );
            }
        }
        
        
        /// <summary>
        /// Pending tasks are dropped first, then the controller is disposed and the event handlers
        /// are detached. The update queues are copied under the lock and disposed outside it, and
        /// the relationship repository is disposed last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearPendingTasks();

                _controller.Dispose();
                UnsubscribeFromEvents();

                var handlers = new List<SyncEngineLibraryUpdateQueue>();

                lock (_libraryUpdateQueuesLock)
                {
                    handlers.AddRange(_libraryUpdateQueues.Values);
                }

                foreach (var handler in handlers)
                {
                    handler.Dispose();
                }

                _syncRelationships.Dispose();
            }

            base.Dispose(disposing);
        }

        #region event subscription

        /// <summary>
        /// Failures on the desktop work manager are observed for the whole lifetime, while the
        /// device work manager's handlers are attached only between WorkQueueConnected and
        /// WorkQueueDisconnected. Load-failure events from both nodes share one handler.
        /// </summary>
        private void SubscribeToEvents()
        {
            _desktopNode.DataSourceLoadComplete += OnDesktopLoadComplete;
            _desktopNode.DataSourceLibraryChanged += OnDesktopLibraryChanged;
            _desktopNode.DataSourceLoadFailed += OnDataSourceLoadFailed;
            _desktopNode.MusicSourceChangedEvent += OnDesktopMusicSourceChanged;
            _desktopNode.NodeWorkManager.WorkItemFailed +=  OnWorkItemFailed;

            _deviceNode.WorkQueueConnected += OnWorkQueueConnected;
            _deviceNode.WorkQueueDisconnected += OnWorkQueueDisconnected;

            var device = _deviceNode as IDeviceNode;
            if (device != null)
            {
                device.ImportPathChanged += OnImportPathChanged;
                device.ImportPathsInitialized += OnImportPathsInitialized;
                device.DevicePowerStatusChanged += OnDevicePowerStatusChanged;
                device.DevicePowerLevelIncreased += OnDevicePowerStatusChanged;
                device.Device.AssociatedDevice.FriendlyNameChangeSaved += OnFriendlyNameChanged;
            }

            _deviceNode.DataSourceLoadComplete += OnDeviceDataSourceLoadComplete;
            _deviceNode.DataSourceLibraryChanged += OnDeviceDatasourceLibraryChanged;
            _deviceNode.DataSourceLoadFailed += OnDataSourceLoadFailed;
            _deviceNode.SyncEnabledEvent += OnSyncEnabledChanged;
        }

        /// <summary>
        /// Mirrors SubscribeToEvents; the desktop music-source event is detached through a
        /// DesktopNode cast.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            _desktopNode.DataSourceLoadComplete -= OnDesktopLoadComplete;
            _desktopNode.DataSourceLibraryChanged -= OnDesktopLibraryChanged;
            _desktopNode.DataSourceLoadFailed -= OnDataSourceLoadFailed;
            _desktopNode.NodeWorkManager.WorkItemFailed -= OnWorkItemFailed;

            ( (DesktopNode)_desktopNode ).MusicSourceChangedEvent -= OnDesktopMusicSourceChanged;
            
            _deviceNode.WorkQueueConnected -= OnWorkQueueConnected;
            _deviceNode.WorkQueueDisconnected -= OnWorkQueueDisconnected;

            _deviceNode.DataSourceLoadComplete -= OnDeviceDataSourceLoadComplete;
            _deviceNode.DataSourceLibraryChanged -= OnDeviceDatasourceLibraryChanged;
            _deviceNode.DataSourceLoadFailed -= OnDataSourceLoadFailed;
            _deviceNode.SyncEnabledEvent -= OnSyncEnabledChanged;

            var device = _deviceNode as IDeviceNode;
            if (device != null)
            {
                device.ImportPathChanged -= OnImportPathChanged;
                device.ImportPathsInitialized -= OnImportPathsInitialized;
                device.Device.AssociatedDevice.FriendlyNameChangeSaved -= OnFriendlyNameChanged;
                device.DevicePowerStatusChanged -= OnDevicePowerStatusChanged;
                device.DevicePowerLevelIncreased -= OnDevicePowerStatusChanged;
            }
        }
        #endregion

        /// <summary>
        /// Acts only when a manager exists for the source, passing it the new base import path and
        /// a context built for that source.
        /// </summary>
        public void UpdateCameraImportFolder( MediaSource mediaSource, FolderPath newBaseImportPath )
        {
            var syncRelationshipManager = _syncRelationships.GetManager( mediaSource );
            if ( syncRelationshipManager != null )
            {
                var syncContext = SyncContext.CreateContextFromMediaSource( mediaSource, _desktopNode, _deviceNode );
                syncRelationshipManager.UpdateCameraImportFolder( mediaSource, newBaseImportPath, syncContext );
            }
        }
    }
}
