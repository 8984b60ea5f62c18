using Torrora.Common.Filesystem;
using Torrora.Media.Device;
using Torrora.Media.DeviceBase;
using Torrora.Media.Sync.SyncNodes;
using System;
using System.Threading;

namespace Torrora.Media.Sync.SyncEngine
{
    public interface ISyncEngine : IDisposable
    {
        #region Copy Methods

        /// <summary>
        /// Start a manual copy (no sync) of the specified items.
        /// </summary>
        /// <param name="sourceType">The type of the source to do this on.</param>
        /// <param name="selections">List of selections to do this on.</param>
        /// <param name="isSyncOperation"><c>true</c> if the copy is part of a sync operation.</param>
        void QueueUserInitiatedCopy(MediaSource sourceType, System.Collections.Generic.IEnumerable<IMediaItem> selections,
            bool isSyncOperation);
        #endregion

        #region Events

        event EventHandler<RequestCopyToStartEventArgs> RequestCopyToStartEvent;
        event EventHandler<CopyStartingEventArgs> CopyStartingEvent;

        /// <summary>
        /// Raised when a copy encounters a failure (defined by the failure condition type).
        /// </summary>
        event EventHandler<RequestCopyFailedEventArgs> RequestCopyFailed;
        #endregion
        
        #region Sync Methods

        /// <summary>
        /// Gets the sync relationship for one item, looked up within the given source.
        /// </summary>
        SyncRelationshipWrapper GetSyncRelationship(MediaSource sourceMediaSource, IMediaItem mediaItem);
        System.Collections.Generic.IEnumerable<SyncRelationshipWrapper> GetAllSyncRelationships(
            MediaSource sourceMediaSource);
        /// <summary>
        /// Marks or clears the user blacklist on the given items.
        /// </summary>
        void SetUserBlacklisting(MediaSource sourceMediaSource, System.Collections.Generic.IList<IMediaItem> mediaItems,
            bool isUserBlacklisted);
        /// <summary>
        /// Blacklists every sync relationship aimed at the target node.
        /// </summary>
        void BlacklistAllSyncRelationships(INode targetNode);
        /// <summary>
        /// Copy files pasted to a sync-aware folder from the windows shell to the device. 
        /// </summary>
        /// <param name="shellDropData">The drag and drop data provided by the windows shell.</param>
        /// <param name="targetNode">The node that the files are copied to.</param>
        void QueueShellInitiatedCopy(string[] shellDropData, INode targetNode);

        void RemoveSyncRelationship(MediaSource mediaSource, System.Collections.Generic.IList<IMediaItem> mediaItems);
        void DeleteAllSyncRelationships();

        event EventHandler<SourceAndTargetRegisteredEventArgs> SourceAndTargetRegistered;

        event EventHandler<SyncRelationshipsUpdatedEventArgs> SyncRelationshipsUpdated;

        /// <summary>
        /// One relationship manager per source media type.
        /// </summary>
        SyncRelationshipManager GetSyncRelationshipManager(MediaSource sourceMediaSource);

        void SetUserBlacklisting(SyncRelationship relationship);
        #endregion
    }

    public interface INodeWorkFactory
    {
        #region Methods
        /// <summary>
        /// Wraps a work description in a schedulable item that honours the token and reports
        /// progress to the aggregate model.
        /// </summary>
        CalneVio.Services.Common.Scheduler.IWorkItem CreateWorkItem(WorkDescription workDescription,
            CancellationToken token, CalneVio.Common.ViewModel.AggregateProgressViewModel aggregateProgressViewModel);
        #endregion
    }
    
}
