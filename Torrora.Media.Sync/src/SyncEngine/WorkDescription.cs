/*
 * Wraps one DataCommand as a unit of scheduled work, together with its WorkType and an optional
 * MediaSource. The constructor rejects command and work-type pairs that do not match, and it must
 * set Command before subscribing, because the subscription reads it. While alive, the object
 * forwards the command's Blocked event as its own and records the target path from VolumeSelected
 * in AssignedPath. Cancellation is passed straight to the command. ToString and ToastDescription
 * turn the work type, source and item into text. Dispose detaches the handlers from the command.
 */
using System;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.Resources;
using CalneVio.Services.Common.Scheduler;
using Torrora.Media.Music;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.Sync.SyncEngine
{
    public class WorkDescription : DisposableBase, ICancellableWork, IBlockingWork
    {
        /// <summary>
        /// Creats a workDescriptor using the specified workType and command.
        /// MediaSource is optional and may be null.
        /// </summary>
        internal WorkDescription(WorkType workType, DataCommand command, MediaSource mediaSource)
        {
            // Validation runs first, so a mismatched pair throws before any property is set or any
            // handler is attached.
            ValidateWorkType(workType, command);

            this.Command = command;
            this.WorkType = workType;
            this.MediaSource = mediaSource;

            this.SubscribeToEvents();
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the path to which this work item has been assigned.
        /// </summary>
        public IFullPath AssignedPath { get; set; }

        /// <summary>
        /// Gets or sets the transport status of the work.
        /// </summary>
        public DataTransportStatus TransportStatus { get; set; }

        /// <summary>
        /// Gets or sets the work origin.
        /// </summary>
        public WorkOrigin WorkOrigin { get; set; }

        /// <summary>
        /// Gets the DataCommand of this Work Order.
        /// </summary>
        public DataCommand Command { get; private set; }

        /// <summary>
        /// Gets the MediaSource type of this Work Order.
        /// </summary>
        public MediaSource MediaSource { get; private set; }

        /// <summary>
        /// The WorkType of this Work Order.
        /// </summary>
        public WorkType WorkType { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not to suppress 
        /// any notifications being sent.  When true, any information 
        /// about this work item being scheduled, executed, completed and 
        /// so forth must NOT be broadcast via notification.
        /// </summary>
        public bool SuppressNotifications { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not this work 
        /// item is the highest priority copy work item.
        /// </summary>
        public bool IsCopyHintPriority { get; set; }

        #endregion

        #region Object Method Overrides (ToString)

        /// <summary>
        /// Returns a string describing this work description
        /// </summary>
        public override string ToString()
        {
            // The branches are chosen by WorkType, so the text never depends on the command's
            // actual runtime type except in the Notify cast.
            switch (this.WorkType)
            {
                case WorkType.Delete:
                case WorkType.Cleanup:
                    // We only care about which path or file we're deleting
                    return string.Format("{0} item at {1}", this.WorkType, this.Command.LocationA);

                case WorkType.DevicePlaylistImport:
                    // Only care about the playlist being imported
                    return string.Format("Importing device playlist {0}", this.Command.SourceMediaItem.Name);

                case WorkType.Notify:
                    // The constructor accepts Notify only with a NotificationCommand, so this cast
                    // holds for every Notify work item.
                    NotificationCommand notifyCommand = (NotificationCommand)this.Command;
                    string message = notifyCommand.Notification.Message;
                    // If the notification has no message text, the media item's name is used when
                    // there is one; otherwise the message stays null or empty.
                    if (string.IsNullOrEmpty(message))
                    {
                        MediaItemNotificationMessage mediaMessage = notifyCommand.Notification as MediaItemNotificationMessage;
                        if(mediaMessage != null && mediaMessage.MediaItem != null)
                        {
                            message = mediaMessage.MediaItem.Name;
                        }
                    }
                    return string.Format("Notification Id: {0}, More Details: {1}", notifyCommand.Notification.Id, message);

                // AssignedPath stays null until a volume is selected, so text produced before that
                // shows an empty destination.
                default:
                    // In all other cases, we care about the command, the media source, and where it's going
                    return string.Format("{0} from MediaSource {1} to destination {2}", this.WorkType, this.MediaSource, this.AssignedPath != null ? this.AssignedPath.OriginalPath : string.Empty);
            }
        }

        #endregion

        #region ICancellableWork Members

        /// <summary>
        /// Tells the underlying DataCommand to cancel itself.
        /// </summary>
        public void ExecuteCancel()
        {
            if (this.Command != null)
            {
                this.Command.ExecuteCancel();
            }
        }

        #endregion

        #region Toast Description

        /// <summary>
        /// Gets the text describing this work for a toast notification
        /// </summary>
        public string ToastDescription
        {
            get
            {
                // The item name is read before any branch, so OriginalNodeWorkItem must be set
                // before this property is read, or it throws NullReferenceException.
                var itemName = this.OriginalNodeWorkItem.SourceMediaItem.Name;
                // Delete and Sync have their own texts, and every other work type uses the copying
                // texts. For example, an Update for WMPMusic formats ___CopyingMusic with the item
                // name.
                if (this.WorkType == WorkType.Delete)
                {
                    switch (this.MediaSource)
                    {
                        case MediaSource.MyDocsDocuments:
                        case MediaSource.HomeNetworkingDocuments:
                            return string.Format(Language.____ToastDescriptionDeletingDocuments, itemName);

                        case MediaSource.iTunesMusic:
                        case MediaSource.iTunesPodcast:
                        case MediaSource.WMPMusic:
                        case MediaSource.MyDocsMusic:
                            return string.Format(Language.____ToastDescriptionDeletingMusic, itemName);

                        case MediaSource.MyDocsPictures:
                        case MediaSource.MyPicturesFolder:
                            return string.Format(Language.____ToastDescriptionDeletingPictures, itemName);

                        case MediaSource.MyDocsVideos:
                        case MediaSource.HomeNetworkingVideos:
                            return string.Format(Language.____ToastDescriptionDeletingVideos, itemName);

                        default:
                            break;
                    }
                }
                else if (this.WorkType == WorkType.Sync)
                {
                    switch (this.MediaSource)
                    {
                        case MediaSource.MyDocsDocuments:
                        case MediaSource.HomeNetworkingDocuments:
                            return string.Format(Language.____ToastDescriptionSyncingDocuments, itemName);

                        case MediaSource.iTunesMusic:
                        case MediaSource.iTunesPodcast:
                        case MediaSource.WMPMusic:
                        case MediaSource.MyDocsMusic:
                            return string.Format(Language.____ToastDescriptionSyncingMusic, itemName);

                        case MediaSource.MyDocsPictures:
                        case MediaSource.MyPicturesFolder:
                            return string.Format(Language.____ToastDescriptionSyncingPictures, itemName);

                        case MediaSource.MyDocsVideos:
                        case MediaSource.HomeNetworkingVideos:
                            return string.Format(Language.____ToastDescriptionSyncingVideos, itemName);

                        default:
                            // A Sync whose source is not listed gets the generic syncing text,
                            // without the item name.
                            return Language.____ToastDescriptionSyncing;
                    }
                }
                else
                {
                    switch (this.MediaSource)
                    {
                        case MediaSource.MyDocsDocuments:
                        case MediaSource.HomeNetworkingDocuments:
                            return string.Format(Language.___CopyingDocuments, itemName);

                        case MediaSource.iTunesMusic:
                        case MediaSource.iTunesPodcast:
                        case MediaSource.WMPMusic:
                        case MediaSource.MyDocsMusic:
                            return string.Format(Language.___CopyingMusic, itemName);

                        case MediaSource.MyDocsPictures:
                        case MediaSource.MyPicturesFolder:
                            return string.Format(Language.___CopyingPictures, itemName);

                        case MediaSource.MyDocsVideos:
                        case MediaSource.HomeNetworkingVideos:
                            return string.Format(Language.___CopyingVideos, itemName);

                        default:
                            break;
                    }
                }

                // Reached by a Delete or a non-Sync type whose source is not listed, which gives
                // the generic copying text without the item name.
                return Language.___Copying;
            }
        }

        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Set from outside after construction, and ToastDescription depends on it.
        /// </summary>
        internal NodeWorkItem OriginalNodeWorkItem { get; set; }

        public bool IsCanceledByScheduler { get; set; }

        private void ValidateWorkType(WorkType workType, DataCommand command)
        {
            // Accepted pairs are tested with "is", so subclasses of each command type also match.
            // Assignment takes either a CopyCommandEx or a NullCommand. A null command matches no
            // case, so it is rejected below.
            if (((workType == WorkType.Assignment || workType == WorkType.Sync || workType == WorkType.Update) && (command is CopyCommandEx)) ||
                ((workType == WorkType.Rename) && (command is RenamePlaylistCommand)) ||
                ((workType == WorkType.Delete) && (command is DeleteCommand)) ||
                ((workType == WorkType.Notify) && (command is NotificationCommand)) ||
                ((workType == WorkType.Cleanup) && (command is CleanupCommand)) ||
                ((workType == WorkType.DevicePlaylistImport) && (command is PlaylistImportCommand)) ||
                ((workType == WorkType.Assignment) && (command is NullCommand)))
            {
                return;
            }

            // For example, WorkType.Delete paired with a CopyCommandEx ends here with an
            // ArgumentException naming both values.
            throw new ArgumentException(string.Format("Incompatible arguments for command and workType. Command: {0}; WorkType: {1}", command, workType));
        }

        #endregion

        #region IBlockingWork Members

        /// <summary>
        /// Raised whenever the wrapped command reports that it is blocked, provided the command
        /// implements IBlockingWork.
        /// </summary>
        public event EventHandler<WorkBlockedEventArgs> Blocked;

        private void OnWorkBlocked(object sender, WorkBlockedEventArgs e)
        {
            // Re-raises the command's event with this work description as the sender and the
            // original args unchanged.
            Eventer.Raise(this, this.Blocked, e);
        }
        #endregion

        #region Event Handling

        private void OnVolumeSelected(object sender, VolumeSelectedEventArgs e)
        {
            // Each VolumeSelected event overwrites the previous value, so the last selected target
            // wins.
            this.AssignedPath = e.TargetPath;
        }

        private void SubscribeToEvents()
        {
            // Both checks are independent, so a command that is both IBlockingWork and
            // CopyCommandEx gets both handlers.
            if (this.Command is IBlockingWork)
            {
                ((IBlockingWork)this.Command).Blocked += this.OnWorkBlocked;
            }

            if (this.Command is CopyCommandEx)
            {
                ((CopyCommandEx)this.Command).VolumeSelected += this.OnVolumeSelected;
            }
        }

        private void UnsubscribeFromEvents()
        {
            // Command is set only in the constructor, so these same checks remove exactly the
            // handlers that SubscribeToEvents attached.
            if (this.Command is IBlockingWork)
            {
                ((IBlockingWork)this.Command).Blocked -= this.OnWorkBlocked;
            }

            if (this.Command is CopyCommandEx)
            {
                ((CopyCommandEx)this.Command).VolumeSelected -= this.OnVolumeSelected;
            }
        }

        #endregion

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaching here drops the command's delegate references to this object, so it no
                // longer receives Blocked or VolumeSelected after disposal.
                this.UnsubscribeFromEvents();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
