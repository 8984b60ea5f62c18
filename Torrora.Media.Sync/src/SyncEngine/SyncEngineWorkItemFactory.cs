/*
 * Turns sync relationships, direct item lists or dropped shell files into the NodeWorkItem list
 * that is later scheduled on the target node. CreateWorkItems is the main path: for each
 * relationship it resolves the source item and target folder, then emits a notification for items
 * already in sync, a Copy, Edit or Rename work item for the rest, or an unsyncable-type
 * notification. Expanded items are held back until every relationship is seen, then dropped if a
 * matching expanded item was in sync or if their folder received conflicting desktop album art.
 * The private builders share GetNotificationTarget to address notifications to the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Application.Logging;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities.Notification;
using Torrora.Media.Common;
using Torrora.Media.Device;
using Torrora.Media.Music;
using Torrora.Media.Source;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;
using CalneVio.Services.Device;

namespace Torrora.Media.Sync.SyncEngine
{
    internal static class SyncEngineWorkItemFactory
    {
        /// <summary>
        /// Every relationship passed in has its ActionRequired reset to None, including ones
        /// skipped later because their source item is missing or the split yields nothing.
        /// </summary>
        public static List<NodeWorkItem> CreateWorkItems(
            SyncContext syncContext,
            IDataSource sourceDataSource,
            IEnumerable<SyncRelationship> relationshipsRequiringAction,
            SyncRelationshipManager syncRelationshipManager,
            Func<IMediaItem, WorkOrigin> getWorkOrigin,
            bool isUserAction,
            WorkType defaultWorkType)
        {
            List<NodeWorkItem> nodeWorkItemList = new List<NodeWorkItem>();
            // Work items for expanded out-of-sync items, paired with the item's match signature
            // and filtered only after the loop.
            List<Tuple<NodeWorkItem, IMatchSignature>> expandedMediaItemWorkItemsByMatchSignature = new List<Tuple<NodeWorkItem, IMatchSignature>>();
            // Signatures of expanded items already in sync; any deferred work item with one of
            // these signatures is dropped.
            HashSet<IMatchSignature> expandedItemsInSync = new HashSet<IMatchSignature>();
            // First album art signature seen per target folder, used to detect a second, different
            // album art aimed at the same folder.
            Dictionary<IFolderPath, IMatchSignature> matchSignaturesByFolder = new Dictionary<IFolderPath, IMatchSignature>();
            // Folders that received album art with two different signatures; deferred expanded
            // work items aimed at them are dropped.
            HashSet<IFolderPath> deviceAlbumArtBlacklistedDestinations = new HashSet<IFolderPath>();
            // Cleared after the first use, so at most one user action notification is added per
            // call, for the first relationship that reaches this point.
            bool adjustedisUserAction = isUserAction;
            IMatchSignature matchSignature = null;
            IMatchSignature inSyncMatchSignature = null;
            IMatchSignature expandedMatchSignature = null;
            foreach (SyncRelationship syncRelationship in relationshipsRequiringAction)
            {
                SyncRelationship item = syncRelationship;
                ActionRequired actionRequired = item.ActionRequired;
                // The original value is kept in actionRequired and decides below between Rename
                // and Edit.
                item.ActionRequired = ActionRequired.None;
                IntegerMediaId sourceId = SyncMaskHelper.GetSourceMediaId(syncContext, item);
                // Top-level list ids do not name a library item, so such relationships produce no
                // work item.
                if (!(sourceId is IntegerTopLevelListId))
                {
                    IMediaItem mediaItemOrNull = sourceDataSource.Library.GetItemOrNull(sourceId);
                    if (mediaItemOrNull == null)
                    {
                        LogManager.FENRETOLogger.WriteToLog(Torrora.Application.Utilities.Constants.LogConstants.LOG_ID_GENERAL_ERROR, string.Format("Failed to find source item for sourceItemId{0}", sourceId));
                    }
                    else
                    {
                        // A relationship whose device date taken changed is replaced by the
                        // manager's split result; a null result skips it.
                        if (item.HasDeviceDateTakenChanged)
                        {
                            item = syncRelationshipManager.SplitTaggedRelationship(syncContext, item);
                            if (item == null)
                                continue;
                        }
                        IFullPath targetPath = SyncMaskHelper.GetTargetPath(syncContext, item);
                        // With no known target path, the parent folder is chosen by the manager;
                        // otherwise it is the target path's own folder.
                        IFolderPath preferredParentFolder = targetPath == null ? syncRelationshipManager.GetPreferredParentFolder(syncContext, item, mediaItemOrNull) : targetPath.Parent;
                        // Only album art coming from the desktop side with a known folder takes
                        // part in the folder conflict check.
                        if (syncContext.IsSourceDesktop && item.DesktopMediaItem is MusicAlbumArt && preferredParentFolder != null)
                        {
                            if (item.DesktopMediaItem.TryGetMatchSignature(out matchSignature))
                            {
                                IMatchSignature priorMatchSignature;
                                // Example: art with signature A targets folder F first and is
                                // recorded; later art with signature B for F finds A, which
                                // differs, so F is blacklisted.
                                if (matchSignaturesByFolder.TryGetValue(preferredParentFolder, out priorMatchSignature) && !matchSignature.Equals(priorMatchSignature) && !deviceAlbumArtBlacklistedDestinations.Contains(preferredParentFolder))
                                    deviceAlbumArtBlacklistedDestinations.Add(preferredParentFolder);
                            }
                            if (!matchSignaturesByFolder.ContainsKey(preferredParentFolder) && matchSignature != null)
                                matchSignaturesByFolder.Add(preferredParentFolder, matchSignature);
                        }
                        if (adjustedisUserAction)
                        {
                            adjustedisUserAction = false;
                            nodeWorkItemList.Add(SyncEngineWorkItemFactory.BuildUserActionWorkItem(syncContext, mediaItemOrNull, targetPath, preferredParentFolder));
                        }
                        // An in-sync relationship still needing a rename falls through to the else
                        // branch so that a Rename work item is built.
                        if (item.IsInSync(syncContext) && actionRequired != ActionRequired.Rename)
                        {
                            // In-sync expanded items get no notification; only their signature is
                            // recorded to suppress matching deferred items.
                            if (item.IsExpandedItem)
                            {
                                if (mediaItemOrNull.TryGetMatchSignature(out inSyncMatchSignature) && !expandedItemsInSync.Contains(inSyncMatchSignature))
                                    expandedItemsInSync.Add(inSyncMatchSignature);
                            }
                            else
                                nodeWorkItemList.Add(SyncEngineWorkItemFactory.BuildNotifyWorkItem(syncContext, mediaItemOrNull, targetPath, preferredParentFolder, getWorkOrigin(mediaItemOrNull)));
                        }
                        else
                        {
                            IFullPath iFullPath = mediaItemOrNull.FullPathOrNull();
                            MediaItemStatusDestination fileDestinationStatus = syncContext.GetFileDestinationStatus(iFullPath);
                            IMediaItem targetMediaItem = SyncMaskHelper.GetTargetMediaItem(syncContext, item);
                            // Edit or Rename applies only when the relationship was synced before
                            // and its target item still exists; otherwise the caller's
                            // defaultWorkType is used.
                            WorkType workType = item.HasBeenSyncd && targetMediaItem != null ? (actionRequired == ActionRequired.Rename ? WorkType.Rename : WorkType.Edit) : defaultWorkType;
                            NodeWorkItem syncEngineWorkItem = SyncEngineWorkItemFactory.BuildWorkItem(syncContext, mediaItemOrNull, targetMediaItem, targetPath, fileDestinationStatus, workType, preferredParentFolder, getWorkOrigin(mediaItemOrNull));
                            // Relationships whose file type cannot be synced to the destination
                            // are blacklisted in the sync mask through the ref parameter.
                            if (fileDestinationStatus == MediaItemStatusDestination.UnsyncableMediaType)
                                SyncMaskHelper.Blacklist(syncContext, ref item);
                            // Expanded items that yield a signature are deferred; expanded items
                            // without one are added directly like ordinary items.
                            if (item.IsExpandedItem && mediaItemOrNull.TryGetMatchSignature(out expandedMatchSignature))
                            {
                                expandedMediaItemWorkItemsByMatchSignature.Add(new Tuple<NodeWorkItem, IMatchSignature>(syncEngineWorkItem, expandedMatchSignature));
                            }
                            else
                            {
                                nodeWorkItemList.Add(syncEngineWorkItem);
                                if (fileDestinationStatus == MediaItemStatusDestination.UnsyncableMediaType)
                                { SyncMaskHelper.Blacklist(syncContext, ref item); }
                            }
                        }
                    }
                }
            }
            // Example: deferred items with signatures S and T, where an expanded item with S was
            // in sync, leave only the T item, unless its folder is blacklisted.
            nodeWorkItemList.AddRange(expandedMediaItemWorkItemsByMatchSignature
                .Where(tup => !expandedItemsInSync.Contains(tup.Item2) && !deviceAlbumArtBlacklistedDestinations.Contains(tup.Item1.PreferredParentFolder))
                .Select(tup => tup.Item1));
            return nodeWorkItemList;
        }

        /// <summary>
        /// Builds the single user action notification, marked as user initiated regardless of
        /// getWorkOrigin.
        /// </summary>
        private static NotifyWorkItem BuildUserActionWorkItem(
          SyncContext syncContext,
          IMediaItem mediaItem,
          IFullPath targetPath,
          IFolderPath preferredParentFolder)
        {
            IDevice notificationTarget = SyncEngineWorkItemFactory.GetNotificationTarget(syncContext);
            return new NotifyWorkItem(mediaItem, targetPath, preferredParentFolder)
            {
                Message = new MediaItemNotificationMessage
                {
                    Id = (NotificationId)12,
                    Severity = (NotificationSeverity)5,
                    Target = notificationTarget,
                    MediaItem = mediaItem
                },
                WorkOrigin = WorkOrigin.UserInitiated
            };
        }

        /// <summary>
        /// Notification for an item that is already in sync, carrying the origin given by the
        /// caller.
        /// </summary>
        private static NotifyWorkItem BuildNotifyWorkItem(
          SyncContext syncContext,
          IMediaItem mediaItem,
          IFullPath targetPath,
          IFolderPath preferredParentFolder,
          WorkOrigin workOrigin)
        {
            IDevice notificationTarget = SyncEngineWorkItemFactory.GetNotificationTarget(syncContext);
            return new NotifyWorkItem(mediaItem, targetPath, preferredParentFolder)
            {
                Message = new MediaItemNotificationMessage
                {
                    Id = (NotificationId)9,
                    Severity = (NotificationSeverity)1,
                    Target = notificationTarget,
                    MediaItem = mediaItem
                },
                WorkOrigin = workOrigin
            };
        }

        /// <summary>
        /// An unsyncable destination status yields a notification instead of a transfer, whatever
        /// the work type.
        /// </summary>
        private static NodeWorkItem BuildWorkItem(
          SyncContext syncContext,
          IMediaItem mediaItem,
          IMediaItem targetMediaItem,
          IFullPath targetPath,
          MediaItemStatusDestination destinationStatus,
          WorkType workType,
          IFolderPath preferredParentFolder,
          WorkOrigin workOrigin)
        {
            switch (destinationStatus)
            {
                case MediaItemStatusDestination.UnsyncableMediaType:
                    IDevice notificationTarget = SyncEngineWorkItemFactory.GetNotificationTarget(syncContext);
                    return new NotifyWorkItem(mediaItem, targetPath, preferredParentFolder)
                    {
                        Message = new MediaItemNotificationMessage
                        {
                            Id = (NotificationId)6,
                            Severity = (NotificationSeverity)1,
                            Target = notificationTarget,
                            MediaItem = mediaItem
                        },
                        WorkOrigin = workOrigin
                    };
                default:
                    // Rename items are built with a null target path; the other work types keep
                    // the target path.
                    return workType != WorkType.Rename ? new NodeWorkItem(workType, mediaItem, targetPath, preferredParentFolder, targetMediaItem)
                    {
                        WorkOrigin = workOrigin
                    } : new RenameWorkItem(workType, mediaItem, null, preferredParentFolder, targetMediaItem)
                    {
                        WorkOrigin = workOrigin
                    };
            }
        }

        /// <summary>
        /// Returns null when the context, its device node or that node's device is missing, so
        /// notifications may have no target.
        /// </summary>
        private static IDevice GetNotificationTarget(SyncContext syncContext)
        {
            IGallaViaInfo gallaViaInfo = null;
            if (syncContext != null)
            {
                var deviceNode = syncContext.DeviceNode;
                if (deviceNode != null)
                    gallaViaInfo = deviceNode.Device;
            }
            if (gallaViaInfo == null)
                return null;
            return gallaViaInfo.AssociatedDevice;
        }

        /// <summary>
        /// Each item becomes a Copy work item with no target path, parent folder or target item.
        /// </summary>
        internal static List<NodeWorkItem> CreateDirectCopyWorkItems(
          SyncContext syncContext,
          IDataSource sourceDataSource,
          IEnumerable<IMediaItem> itemsToQueue)
        {
            return itemsToQueue.Select(mediaItem => new NodeWorkItem(WorkType.Copy, mediaItem, null, null, null)).ToList();
        }

        /// <summary>
        /// A dropped folder expands into Copy items for the files returned by its GetChildren call,
        /// each with that folder as preferred parent; any other path becomes one Copy item with no
        /// parent folder.
        /// </summary>
        public static List<NodeWorkItem> CreateShellCopyWorkItems(
          List<IFilePath> droppedFiles)
        {
            List<NodeWorkItem> nodeWorkItemList = new List<NodeWorkItem>();
            foreach (IFilePath iFilePath in droppedFiles)
            {
                // The path is cast to IFullPath to test for an existing folder; a file path fails
                // the test and takes the else branch.
                if (((IFullPath)iFilePath).IsFolderExists)
                {
                    IFolderPath folderPath = iFilePath.ToFileOrFolderPath() as IFolderPath;
                    if (folderPath != null)
                        nodeWorkItemList.AddRange(folderPath.GetChildren<IFilePath>(true, new Predicate<IFilePath>[0]).Select(file => new NodeWorkItem(WorkType.Copy, new DesktopShellMediaItem(file), null, folderPath, null)).ToList());
                }
                else
                    nodeWorkItemList.Add(new NodeWorkItem(WorkType.Copy, new DesktopShellMediaItem(iFilePath), null, null, null));
            }
            return nodeWorkItemList;
        }
    }
}
