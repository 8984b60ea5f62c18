/*
 * Tracks one batch of work descriptions during a sync or copy run and turns the notifications
 * gathered in a NotificationCollector into user-facing messages sent through INotifier. The
 * constructor resolves its services from the Unity container and registers every CopyCommandEx
 * with an instrumentation helper. It also creates a batch Guid and sends a SyncBlockStart message
 * when at least one description allows notifications. The work-item overrides set status text on
 * started commands, stamp the device's last sync time once, and unsubscribe finished copy
 * commands. When all work ends, a single SyncBlockComplete message carrying the same batch Guid is
 * built from the collected messages, grouped into detail sections by notification id, and sent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities.Notification;
using CalneVio.Common;
using CalneVio.Common.Configuration;
using CalneVio.Common.Resources;
using CalneVio.Common.Utils;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device.Interfaces;
using CalneVio.Services.Common.Scheduler;
using Torrora.Media;
using Torrora.Media.Device;
using Torrora.Media.Music;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// Class to handle sync notifications.
    /// </summary>
    public class SyncProgressNotifier : ProgressNotifier
    {
        /// <summary>
        /// Generated once per instance and sent as SyncBlockIdentifier on both the start and
        /// complete messages, so the two can be paired.
        /// </summary>
        private readonly Guid _batchId;
        /// <summary>
        /// Holds the copy commands registered in the constructor; each is unsubscribed again when
        /// its work item ends.
        /// </summary>
        private readonly CopyCommandExInstrumentation _copyCommandInstrumenter;
        private readonly IDeviceService _deviceService;
        private readonly IEventAggregator _eventAggregator;
        private readonly INotifier _notifier;
        private readonly SyncContext _syncContext;
        private readonly IUnityContainer _unityContainer;
        /// <summary>
        /// Keeps LastSyncTime from being written more than once per notifier; the first Sync or
        /// Update item to start sets it.
        /// </summary>
        private bool _lastSyncTimeUpdated;

        /// <summary>
        /// Constructor
        /// </summary>
        public SyncProgressNotifier(SyncContext syncContext, IEnumerable<WorkDescription> workDescriptions, IUnityContainer unityContainer, IWorkScheduler workScheduler, NotificationCollector notificationCollector)
            : base(workDescriptions, workScheduler)
        {
            _syncContext = syncContext;
            _unityContainer = unityContainer;
            _eventAggregator = _unityContainer.Resolve<IEventAggregator>();
            _notifier = unityContainer.Resolve<INotifier>();

            // The device service comes from the sync API's DeviceManager and is used only to look
            // up device friendly names.
            var syncAPI = unityContainer.Resolve<IBBMusicSyncAPI>();
            _deviceService = syncAPI.DeviceManager;

            // Must be assigned before the start notification below, which reads
            // NotificationCollector.Target.
            NotificationCollector = notificationCollector;
            _batchId = Guid.NewGuid();

            _copyCommandInstrumenter = new CopyCommandExInstrumentation();

            // Only descriptions whose command is a CopyCommandEx are registered; other command
            // types are skipped.
            foreach (WorkDescription description in workDescriptions)
            {
                var copyCommand = description.Command as CopyCommandEx;

                if (copyCommand != null)
                {
                    _copyCommandInstrumenter.AddCopyCommand(copyCommand);
                }
            }

            //raise notification if there is at least one work description to be processed
            if (workDescriptions.Any(x => !x.SuppressNotifications))
            {
                // The start message has no title or severity set here; it names the target device
                // and carries the batch id.
                _notifier.Notify(new SyncProgressNotificationMessage
                {
                    Id = NotificationId.SyncBlockStart, 
                    Target = NotificationCollector.Target, 
                    TargetDevice = _syncContext.TargetNode, 
                    TargetDeviceName = GetDeviceFriendlyName(_syncContext.TargetNode.Pin), 
                    SyncBlockIdentifier = _batchId
                });
            }
        }

        public NotificationCollector NotificationCollector { get; set; }

        /// <summary>
        /// Because this is a deferred query, every access re-reads the collector's current
        /// messages. It keeps only MediaItemNotificationMessage instances with a valid path, so
        /// other message types never reach a detail section.
        /// </summary>
        private IEnumerable<MediaItemNotificationMessage> ValidNotifications
        {
            get
            {
                IEnumerable<MediaItemNotificationMessage> notificationMessages = NotificationCollector.Messages.OfType<MediaItemNotificationMessage>();
                return notificationMessages.Where(item => item.HasValidPath);
            }
        }

        /// <summary>
        /// Start the thread that watches for work item notifications.
        /// </summary>
        /// <param name="notificationCollector">Notification collector.</param>
        /// <param name="workScheduler">Work scheduler.</param>
        public static SyncProgressNotifier StartNotificationWatcherThread(SyncContext syncContext, IList<WorkDescription> workDescriptions, IUnityContainer unityContainer, IWorkScheduler workScheduler, NotificationCollector notificationCollector)
        {
            // The returned instance is already watching, so the caller only keeps the reference.
            var copyProgress = new SyncProgressNotifier(syncContext, workDescriptions, unityContainer, workScheduler, notificationCollector);
            StartNotificationWatcherThread(copyProgress);

            return copyProgress;
        }

        #region Event Handlers
        /// <summary>
        /// Handle the WorkItemStarted event.
        /// </summary>
        protected override void HandleWorkItemStarted(IWorkItem workitem, WorkDescription description)
        {
            // Status text is set only for items that are not being cancelled, have a source media
            // item and do not suppress notifications. The toast description is copied into both
            // Details and ToastDescription.
            if (!workitem.IsCancelRequested && description.Command.SourceMediaItem != null && !description.SuppressNotifications)
            {
                string message = GetStatusMessage(description);
                description.Command.Description = message;

                string toastDescription = description.ToastDescription;
                description.Command.Details = toastDescription;
                description.Command.ToastDescription = toastDescription;
            }

            // This runs regardless of cancellation or suppression. Copy and other work types never
            // stamp the time, and the stamp is in UTC.
            if (!_lastSyncTimeUpdated)
            {
                if (description.WorkType == WorkType.Sync || description.WorkType == WorkType.Update)
                {
                    _syncContext.DeviceNode.LastSyncTime = DateTime.UtcNow;
                    _lastSyncTimeUpdated = true;
                }
            }
        }

        /// <summary>
        /// Handle the WorkItemEnded event.
        /// </summary>
        protected override void HandleWorkItemEnded(IWorkItem workItem, WorkDescription description)
        {
            var copyCommand = description.Command as CopyCommandEx;

            if (copyCommand != null)
            {
                _copyCommandInstrumenter.UnsubscribeFromEvents(copyCommand);
            }
        }

        /// <summary>
        /// Handle the AllWorkComplete event.
        /// </summary>
        protected override void HandleAllWorkItemsEnded(WorkType workType, bool fromShell = false)
        {
            // The completion message is built and sent only here, once all work items have ended.
            RaiseNotifications(workType, fromShell);
        }
        #endregion

        #region Notification Helpers
        /// <summary>
        /// Only Error and Fatal count as errors; every other severity returns false.
        /// </summary>
        private static bool IsError(INotificationMessage message)
        {
            switch (message.Severity)
            {
                case NotificationSeverity.Error:
                case NotificationSeverity.Fatal:
                    return true;
                default:
                    return false;
            }
        }

        private void RaiseNotifications(WorkType workType, bool fromShell)
        {
            string messageToDisplay;
            string summary;
            int messageWeight;

            // Only Copy, Sync and Notify are accepted, with weights 2, 3 and 1; any other work
            // type, Update included, throws ArgumentOutOfRangeException.
            switch (workType)
            {
                case WorkType.Copy:
                    // The shell variant has its "{1}" placeholder replaced with fixed text first;
                    // the device name is then supplied as format argument 0 when Title is built.
                    messageToDisplay = fromShell
                        ? Language.___CopyCompleteForFromShell.Replace("{1}", "LinkDrop")
                        : Language.___CopyCompleteFor;
                    summary = Language.___CopyCompleteLabel;
                    messageWeight = 2;
                    break;
                case WorkType.Sync:
                    summary = Language.___ProgressCompleteLabel;
                    messageToDisplay = Language.___ProgressCompleteFor;
                    messageWeight = 3;
                    break;
                case WorkType.Notify:
                    summary = Language.___NoChangesMadeLabel;
                    messageToDisplay = Language.___NoChangesMadeFor;
                    messageWeight = 1;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(@"workType");
            }

            // Severity starts as Info; BuildErrorMessage may raise it to Error.
            var message = new SyncProgressNotificationMessage
                {
                    Id = NotificationId.SyncBlockComplete,
                    Title = string.Format(messageToDisplay, GetDeviceFriendlyName(_syncContext.TargetNode.Pin)),
                    Severity = NotificationSeverity.Info,
                    MessageWeight = messageWeight,
                    SyncBlockIdentifier = _batchId,
                    Target = NotificationCollector.Target,
                    TargetDevice = _syncContext.TargetNode,
                    TargetDeviceName = GetDeviceFriendlyName(_syncContext.TargetNode.Pin),
                    Summary = summary,
                    ContentTypeNameProvider = new MediaSourceNameProvider()
                };

            // These calls run in this order, so error sections are added before the success,
            // no-change and user-initiated sections.
            BuildErrorMessage(message);
            BuildSuccessMessage(message, workType);

            AddUserInitiatedFlag(message);

            _notifier.Notify(message);
        }

        /// <summary>
        /// Adds a section listing items whose copy was user-initiated, and only when at least one
        /// exists.
        /// </summary>
        private void AddUserInitiatedFlag(SyncProgressNotificationMessage message)
        {
            IEnumerable<MediaItemNotificationMessage> userInitiatedDetails = ValidNotifications.Where(item => item.Id == NotificationId.CopyUserInitiatedDetailMessageId);
            if (userInitiatedDetails.Any())
            {
                AddNotificationDetails(message, userInitiatedDetails, NotificationId.CopyUserInitiatedDetailMessageId);
            }
        }

        private void BuildSuccessMessage(SyncProgressNotificationMessage message, WorkType workType)
        {
            // The work-type test does not depend on the item, so it keeps either every
            // copy-complete message or none. For example, a Notify batch with five copy-complete
            // messages gets no success section.
            var successNotifications =
                ValidNotifications.Where(
                    item =>
                    item.Id == NotificationId.CopyCompleteDetailId &&
                    (workType != WorkType.Assignment && workType != WorkType.Notify)).ToList();

            if (successNotifications.Count > 0)
            {
                AddNotificationDetails(message, successNotifications, NotificationId.CopyCompleteDetailId);
            }

            // The no-changes section is added whatever the work type.
            var noChangesNotifications = ValidNotifications.Where(item => item.Id == NotificationId.NoChangesMadeDetailMessageId).ToList();
            if (noChangesNotifications.Count > 0)
            {
                AddNotificationDetails(message, noChangesNotifications, NotificationId.NoChangesMadeDetailMessageId);
            }
        }

        private static IEnumerable<string> GetItemNameList(IEnumerable<MediaItemNotificationMessage> messages)
        {
            // Lazily maps each message to its item name; entries may be null when GetItemName
            // finds no name.
            return messages.Select(item => GetItemName(item.MediaItem));
        }

        /// <summary>
        /// Checks in order: a playlist gives its name, and album art gives a formatted label with
        /// the album name, or null when it has no album. Otherwise the location's full path gives a
        /// file name or folder name; any other path kind gives null.
        /// </summary>
        private static string GetItemName(IMediaItem item)
        {
            if (item is IMusicPlaylist)
            {
                return ((IMusicPlaylist)item).Name;
            }

            if (item is MusicAlbumArt)
            {
                IMusicAlbum album = ((MusicAlbumArt)item).Album;
                return album == null
                    ? null
                    : string.Format(Language.___AlbumArtForAlbum, ((IMediaItem)album).Name);
            }

            IFullPath fullPath = item.Location.FullPath;

            if (fullPath is IFilePath)
            {
                return ((IFilePath)fullPath).FileName;
            }

            if (fullPath is IFolderPath)
            {
                return ((IFolderPath)fullPath).FolderName;
            }

            return null;
        }

        /// <summary>
        /// Groups media sources into songs, pictures or videos; any source not listed falls through
        /// to documents.
        /// </summary>
        private static void GetFileTypeName(out string lowerCase, out string upperCase, MediaSource mediaSource)
        {
            switch (mediaSource)
            {
                case MediaSource.Music:
                case MediaSource.Ringtone:
                case MediaSource.Podcast:
                case MediaSource.MusicVideo:
                    lowerCase = Language.___SongsLowerCase;
                    upperCase = Language.___Songs;
                    break;
                case MediaSource.Photo:
                case MediaSource.WallpaperPhoto:
                    lowerCase = Language.___PicturesLowerCase;
                    upperCase = Language.___Pictures;
                    break;
                case MediaSource.Video:
                case MediaSource.OtherVideo:
                    lowerCase = Language.___VideosLowerCase;
                    upperCase = Language.___Videos;
                    break;
                default:
                    lowerCase = Language.___DocumentsLowerCase;
                    upperCase = Language.___Documents;
                    break;
            }
        }

        private void BuildErrorMessage(SyncProgressNotificationMessage message)
        {
            // Drive-full, copy-error and removable destination details get sections of their own
            // below, so they are left out here.
            var errorNotifications = new List<MediaItemNotificationMessage>(ValidNotifications.OfType<DataTransportNotification>().Where(IsError)
                .Where(item => item.Id != NotificationId.DriveFullDetailMessageId
                    && item.Id != NotificationId.CopyErrorDetailMessageId
                    && item.Id != NotificationId.RemovableDestinationDetailMessageId));

            // Removable-destination entries are collected whatever their severity.
            var removableMediaNotifications = ValidNotifications.Where(item => item.Id == NotificationId.RemovableDestinationDetailMessageId).ToList();

            var driveFullNotifications =
                ValidNotifications.Where(item => IsError(item) && item.Id == NotificationId.DriveFullDetailMessageId).ToList();

            var copyErrorNotifications =
                ValidNotifications.Where(item => IsError(item) && item.Id == NotificationId.CopyErrorDetailMessageId).ToList();

            // Unreadable-file entries are also taken regardless of severity, and neither they nor
            // removable entries raise the message severity.
            var unreadableFileErrorNotifications =
                ValidNotifications.Where(item => item.Id == NotificationId.UnreadableFileErrorDetailId).ToList();

            var wmdrmTrackCopiedFromExternalMedia = ValidNotifications.Where(item => item.Id == NotificationId.WmdrmTrackCopiedFromExternalMediaDetailId);

            // Example: a batch whose only entries are two unreadable files keeps Info severity,
            // while a single Error-level copy error makes it Error.
            if (errorNotifications.Any()
                || driveFullNotifications.Any()
                || copyErrorNotifications.Any()
                || wmdrmTrackCopiedFromExternalMedia.Any())
            {
                message.Severity = NotificationSeverity.Error;
            }

            // General transport errors are filed under the insufficient-space detail id.
            AddNotificationDetails(message, errorNotifications, NotificationId.InsufficientSpaceDetailMessageId);

            HandleRemovableDestinationDetails(message, removableMediaNotifications);

            AddNotificationDetails(message, driveFullNotifications, NotificationId.DriveFullDetailMessageId);

            AddNotificationDetails(message, copyErrorNotifications, NotificationId.CopyErrorDetailMessageId);

            AddNotificationDetails(message, unreadableFileErrorNotifications, NotificationId.UnreadableFileErrorDetailId);

            AddNotificationDetails(message, wmdrmTrackCopiedFromExternalMedia, NotificationId.WmdrmTrackCopiedFromExternalMediaDetailId);
        }

        /// <summary>
        /// Adds the removable-destination section and then publishes CopiedToMissingMediaEvent with
        /// the destination volumes, but only when at least one such entry exists.
        /// </summary>
        private void HandleRemovableDestinationDetails(SyncProgressNotificationMessage message, List<MediaItemNotificationMessage> removableMediaNotifications)
        {
            AddNotificationDetails(message, removableMediaNotifications, NotificationId.RemovableDestinationDetailMessageId);

            if (removableMediaNotifications.Count == 0)
            {
                return;
            }

            HashSet<IFileVolume> driveLetters = new HashSet<IFileVolume>();

            foreach (var notification in removableMediaNotifications)
            {
                // Each removable-destination entry must be a DataTransportNotification; any other
                // type makes this cast throw InvalidCastException.
                var dataTransportNotification = (DataTransportNotification)notification;
                // The HashSet collapses repeated volumes by the volume type's equality, so three
                // items copied to one volume publish that volume once.
                driveLetters.Add(dataTransportNotification.DestinationPath.Volume);
            }

            _eventAggregator.GetEvent<CopiedToMissingMediaEvent>().Publish(new CopiedToMissingMediaEventArgs(driveLetters, _syncContext.DeviceNode));
        }

        private void AddNotificationDetails(SyncProgressNotificationMessage message, IEnumerable<MediaItemNotificationMessage> details, NotificationId detailId)
        {
            // Materialises the details once, so the emptiness check and the name list do not each
            // re-run the ValidNotifications query.
            var list = details as IList<MediaItemNotificationMessage> ?? details.ToList();

            // Empty input adds no section at all, so callers can pass empty lists without
            // checking.
            if (!list.Any())
            {
                return;
            }

            // Names are sorted case-insensitively in the current culture, so "beta.mp3" and
            // "Alpha.mp3" come out as "Alpha.mp3", "beta.mp3". Each section has a null title and
            // is tagged with the target media source and its detail id.
            message.AddDetailSection(null, GetItemNameList(list).OrderBy(item => item, StringComparer.CurrentCultureIgnoreCase).ToList(), _syncContext.TargetMediaSource, detailId); 
            
        }

        private string GetDeviceFriendlyName(uint pin)
        {
            // Pin 0 is treated as the desktop: its name comes from the user-level DesktopName
            // setting, which defaults to empty.
            if (pin == 0)
            {
                return SimpleConfiguration.GetSetting(_unityContainer, "ApplicationOptions", ConfigurationLevel.User, "DesktopName", string.Empty);
            }

            IGallaViaInfo device;
            // A pin that is not in the device service's Devices map yields an empty name instead
            // of throwing.
            return _deviceService.Devices.TryGetValue(pin, out device) ? device.FriendlyName : string.Empty;
        }

        private string GetStatusMessage(WorkDescription description)
        {
            // Formats the copying-file text with the source item's name as argument 0 and the
            // target device's friendly name as argument 1.
            return string.Format(
                CultureInfo.CurrentCulture,
                Language.____ContextualNotificationCopyingFile2,
                description.Command.SourceMediaItem.Name,
                GetDeviceFriendlyName(_syncContext.TargetNode.Pin));
        }
        #endregion

        #region Nested Type: MediaSourceNameProvider
        /// <summary>
        /// Attached to every completion message so its detail sections can be worded by media type;
        /// both methods delegate to GetFileTypeName.
        /// </summary>
        public class MediaSourceNameProvider : IContentTypeNameProvider
        {
            #region IContentTypeNameProvider Members
            /// <summary>
            /// Gets the lowercase name associated with a given content type.
            /// </summary>
            public string GetLowerCase(object contentType)
            {
                // Any value that is not a MediaSource, null included, returns an empty string.
                if (contentType is MediaSource)
                {
                    string lowerCase;
                    string upperCase;
                    GetFileTypeName(out lowerCase, out upperCase, (MediaSource)contentType);
                    return lowerCase;
                }

                return string.Empty;
            }

            /// <summary>
            /// Gets the uppercase name associated with a given content type.
            /// </summary>
            public string GetUpperCase(object contentType)
            {
                // Mirrors GetLowerCase, returning the capitalised name instead; a non-MediaSource
                // value gives an empty string.
                if (contentType is MediaSource)
                {
                    string lowerCase;
                    string upperCase;
                    GetFileTypeName(out lowerCase, out upperCase, (MediaSource)contentType);
                    return upperCase;
                }

                return string.Empty;
            }
            #endregion
        }
        #endregion
    }
}
