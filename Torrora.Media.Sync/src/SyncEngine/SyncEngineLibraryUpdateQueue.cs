#region Using Directives

using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Collection;
using Torrora.Media.Library;
using Torrora.Media.Music;
using Torrora.Media.Sync.SyncNodes;
using Torrora.Media.Source;
using Torrora.Media.Videos;
using LibraryStructureChangeEventArgs = Torrora.Media.Library.LibraryStructureChangeEventArgs;

#endregion

namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// Proccesses the QueueItemsForSync TaskQueue in the priority queue in the background.
    /// A single instance of this object is created for each media source
    /// </summary>
    public class SyncEngineLibraryUpdateQueue : DisposableBase
    {
        /// <summary>
        /// Wrapper around the event data for a library update event
        /// </summary>
        private class LibraryUpdateData : DisposableBase
        {
            public LibraryStructureChangeEventArgs EventArgs { get; private set; }

            public IDataSource DataSource { get; private set; }
            
            public LibraryUpdateData(LibraryStructureChangeEventArgs eventArgs, IDataSource dataSource)
            {
                EventArgs = eventArgs;
                DataSource = dataSource;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Dropping the references lets the event data and data source be collected
                    // once the update has been applied.
                    EventArgs = null;
                    DataSource = null;
                }
                base.Dispose(disposing);
            }
        }

        // SyncEngine associated with the media sync/video engines
        private readonly SyncEngine _syncEngine;

        // Manager to use for generating valid sync contexts and generating sync relationships
        private readonly SyncRelationshipManagerRepository _syncRelationshipManagerRepository;
        
        // Sync controller for the item
        private readonly CancellationTokenSource _cancellationTokenSource;

        // Collection of items which need to be replayed for the node
        private readonly BlockingCollection<LibraryUpdateData> _libraryUpdates;

        // Associated media source for the library
        private readonly MediaSource _mediaSource;

        // Associated node with the sync controller
        private readonly INode _desktopNode;

        // Associated node with the sync controller
        private readonly INode _deviceNode;

        /// <summary>
        /// Sequentially processes library update event, updates sync relationships accordingly
        /// and queues the changed items for sync
        /// </summary>
        /// <param name="mediaSource"></param>
        /// <param name="desktopNode"></param>
        /// <param name="deviceNode"></param>
        /// <param name="syncEngine"></param>
        /// <param name="syncRelationshipManagerRepository"></param>
        public SyncEngineLibraryUpdateQueue(MediaSource mediaSource, INode desktopNode, INode deviceNode, SyncEngine syncEngine, SyncRelationshipManagerRepository syncRelationshipManagerRepository)
        {
            _mediaSource = mediaSource;
            _desktopNode = desktopNode;
            _deviceNode = deviceNode;
            _syncEngine = syncEngine;
            _syncRelationshipManagerRepository = syncRelationshipManagerRepository;
            _cancellationTokenSource = new CancellationTokenSource();
            _libraryUpdates = new BlockingCollection<LibraryUpdateData>();

            // One long-running consumer per media source, so updates for that source are applied
            // strictly in order.
            Task.Factory.StartNew(ProcessUpdates, _cancellationTokenSource);
        }

        /// <summary>
        /// Adds the event for the specified library to the queue
        /// </summary>
        /// <param name="eventArgs"></param>
        /// <param name="dataSource"></param>
        public void QueueLibraryUpdate(LibraryStructureChangeEventArgs eventArgs, IDataSource dataSource)
        {
            // Never blocks, because the collection has no bound; the consumer thread disposes each
            // entry after applying it.
            _libraryUpdates.Add(new LibraryUpdateData(eventArgs, dataSource));
        }

        /// <summary>
        /// Continuously processes library updates forever until the sync service is done
        /// </summary>
        /// <param name="obj"></param>
        private void ProcessUpdates(object obj)
        {
            // The first wait of each batch blocks with no time limit; after that, each wait lasts
            // at most 5 seconds. A batch ends after 5 seconds with no new update, and then one
            // sync is queued for the whole burst.
            var isNextTaskMandatory = true;

            while (!_cancellationTokenSource.IsCancellationRequested)
            {
                // Process any library updates
                LibraryUpdateData nextItem;
                SyncContext context = null;
                SyncRelationshipManager syncRelationshipManager = null;
                while (!_cancellationTokenSource.IsCancellationRequested)
                {
                    // Wait for any updates from the library. If the sync has been performed first time round,
                    // then without any updates, the sync will stay inactive forever
                    try
                    {
                        if (isNextTaskMandatory)
                        {
                            // Blocks until an update arrives or cancellation is requested;
                            // cancellation ends the thread through the catch below.
                            nextItem = _libraryUpdates.Take(_cancellationTokenSource.Token);
                        }
                        else
                        {
                            // Source media has not changed for 5 secs so do the sync, e.g. if the videolibrary is updated from the video app in maintmode
                            // its the data access layer which does the event notifications and so back to back event notifications arrive
                            // once engine released in Dispose, if there are any other threads which are blocking, we need to wake them up.
                            if (!_libraryUpdates.TryTake(out nextItem, 5000, _cancellationTokenSource.Token))
                            {
                                break;
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation while waiting ends processing at once and queues no sync
                        // for updates already applied.
                        return;
                    }

                    isNextTaskMandatory = false;

                    // A fresh context per update picks up changes in node registration between
                    // updates.
                    context = SyncContext.CreateContextFromMediaSource(_mediaSource, _desktopNode, _deviceNode);
                    syncRelationshipManager = _syncRelationshipManagerRepository.GetManager(_mediaSource);

                    // Update sync relationships for all items changed on the source
                    if (context.AreSourceAndTargetRegistered())
                    {
                        syncRelationshipManager.UpdateSyncRelationships(context, nextItem.DataSource, nextItem.EventArgs);
                    }

                    // Device changes are also related to the other desktop music library
                    if (context.SourceMediaSource == MediaSource.Device)
                    {
                        // Device changes are also applied against the other desktop music source,
                        // so blocking against that library stays current.
                        var targetMediaSource = context.TargetMediaSource == MediaSource.DesktopMediaCollection ?
                            MediaSource.DesktopPlayer :
                            MediaSource.DesktopMediaCollection;

                        var targetContext = new SyncContext(context.SourceNode, context.TargetNode, context.SourceMediaSource, targetMediaSource);
                        var targetSyncRelationshipManager = _syncRelationshipManagerRepository.GetManager(targetMediaSource);
                        targetSyncRelationshipManager.UpdateSyncRelationships(targetContext, nextItem.DataSource, nextItem.EventArgs);
                    }

                    // The item is disposed only after both managers have used its event data.
                    nextItem.Dispose();
                }

                // Context stays null if the batch ended before any update was taken, so a
                // cancelled or empty batch queues nothing.
                if (context != null && syncRelationshipManager != null && !_cancellationTokenSource.IsCancellationRequested &&
                    context.IsSyncActiveForSourceMedia && context.AreSourceAndTargetRegistered())
                {
                    // The source media has been updated so do the sync
                    // Do a synchronous dependent task to make sure that the next task is blocked until the library updates are in the sync queue
                    _syncEngine.RunQueueDependentTask(new Task(() => _syncEngine.QueueItemsForContext(context, syncRelationshipManager, true, false)), PriorityLevel.Medium);
                }
                isNextTaskMandatory = true;
            }
        }
        
        /// <summary>
        /// Cleanup in the event we want to remove this object
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancelling wakes the blocked Take or TryTake, so the worker thread returns.
                _cancellationTokenSource.Cancel();
            }

            base.Dispose(disposing);
        }
    }
}
