#region Using Directives

using System;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Notification;
using Torrora.Media.Library;

#endregion

namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// A MediaItem which needs to be updated. The main purpose of this class is to store the media item info along with the "action" which needs to take place with that item
    /// </summary>
    public class NodeWorkItem
    {
        /// <summary>
        /// Create a new item with the specific workType, media item, and path
        /// </summary>
        /// <param name="workType"></param>
        /// <param name="sourceMediaItem"></param>
        /// <param name="assignedPath"></param>
        /// <param name="preferredParentFolder"></param>
        /// <param name="targetMediaItem"></param>
        public NodeWorkItem(WorkType workType, IMediaItem sourceMediaItem, IFullPath assignedPath = null, IFolderPath preferredParentFolder = null, IMediaItem targetMediaItem = null)
        {
            // An Update needs a target item; without one this throws ArgumentException.
            Validate.AssertIsFalse<ArgumentException>((workType == WorkType.Update) && (targetMediaItem == null));

            WorkType = workType;
            SourceMediaItem = sourceMediaItem;
            TargetMediaItem = targetMediaItem;
            AssignedPath = assignedPath;
            PreferredParentFolder = preferredParentFolder;
            // Every work item starts out marked as coming from the sync engine; callers change it
            // afterwards if it came from elsewhere.
            WorkOrigin = WorkOrigin.SyncEngine;
        }

        /// <summary>
        /// The type of work which needs to be performed on the MediaItem
        /// </summary>
        public WorkType WorkType { get; set; }

        /// <summary>
        /// The source MediaItem which will be acted on
        /// </summary>
        public IMediaItem SourceMediaItem { get; set; }

        /// <summary>
        /// The target MediaItem which will be acted on
        /// </summary>
        public IMediaItem TargetMediaItem { get; set; }

        /// <summary>
        /// Set the path of the NodeWorkItem so the new MediaItem can be created at that location
        /// Or setting the path of the notification
        /// </summary>
        public IFullPath AssignedPath { get; set; }

        /// <summary>
        /// Set the preferred location for a MediaItem one which does not have a device path, e.g. album art,
        /// the parent can be determined from the track
        /// </summary>
        public IFolderPath PreferredParentFolder { get; set; }

        /// <summary>
        /// Set the NodeWorkItem orgin when the NodeWorkItem is created
        /// </summary>
        public WorkOrigin WorkOrigin { get; set; }
    }

    /// <summary>
    /// A <see cref="NodeWorkItem"/> which is used to notify the user
    /// </summary>
    public class NotifyWorkItem : NodeWorkItem
    {
        /// <summary>
        /// Create a NodeWorkItem for notifying the user with a workType of notify
        /// </summary>
        /// <param name="mediaItem"></param>
        /// <param name="assignedPath"></param>
        /// <param name="preferredParentFolder"></param>
        public NotifyWorkItem(IMediaItem mediaItem, IFullPath assignedPath, IFolderPath preferredParentFolder)
            : base(WorkType.Notify, mediaItem, assignedPath, preferredParentFolder)
        {
        }

        /// <summary>
        /// Notification Message which needs to be shown to the user
        /// </summary>
        public NotificationMessage Message { get; set; }
    }

    /// <summary>
    /// A <see cref="NodeWorkItem"/> which remembers the previous path of the target media item
    /// </summary>
    public class RenameWorkItem : NodeWorkItem
    {
        /// <summary>
        /// Create a rename work item
        /// </summary>
        /// <param name="workType"></param>
        /// <param name="sourceMediaItem"></param>
        /// <param name="assignedPath"></param>
        /// <param name="preferredParentFolder"></param>
        /// <param name="targetMediaItem"></param>
        public RenameWorkItem(WorkType workType, IMediaItem sourceMediaItem, IFullPath assignedPath, IFolderPath preferredParentFolder, IMediaItem targetMediaItem)
            : base(workType, sourceMediaItem, assignedPath, preferredParentFolder, targetMediaItem)
        {
            // The target's current location is kept so that a rename cut short by a new library
            // update can first move the file back. This requires a non-null target whose location
            // is a file path, otherwise the cast throws.
            PreviouslyAssignedPath = (IFilePath)targetMediaItem.Location.FullPath;
        }

        /// <summary>
        /// To interrupt the rename work item with an new update from the library, we need to revert the file back to its original location before doing another reassign
        /// </summary>
        public IFilePath PreviouslyAssignedPath { get; set; }
    }
}
