using System;
using System.Collections.Generic;

namespace Torrora.Common.Utilities.Notification
{
    public enum NotificationId
    {
        NullNotification = 0,
        SyncProgress,
        SyncBlockStart,
        SyncBlockComplete,
        LibraryPending,
        AutoSyncCancelOnCopy,
        SyncSourceFullPathTooLong,
        FileNotFound,
        FilePathTooLong,
        SourceContentUnavailable,
        /// <summary>Reserved: a sync start is handled apart from every other message.</summary>
        SyncStart = 10,
        DestinationContentExportUpdated,
        DestinationContentAlreadySynchronized,
        DestinationContentExportCancelled,
        DestinationContentExportInterrupted,
        DestinationContentSecurityViolation,
        DestinationContentSynchronizationCancelled,
        DestinationPathTooLongAlert,
        FailedToCopyFileAlert,
        CopyCompleteDetailId,
        CopyErrorDetailMessageId,
        CopyUserInitiatedDetailMessageId,
        DriveFullDetailMessageId,
        InsufficientSpaceDetailMessageId,
        NoChangesMadeDetailMessageId,
        RemovableDestinationDetailMessageId,
        UnreadableFileErrorDetailId,
        WmdrmTrackCopiedFromExternalMediaDetailId
    }

    /// <summary>
    /// How serious a notification is; a lower value is more significant.
    /// </summary>
    public enum NotificationSeverity
    {
        Fatal = 0,
        Critical = Fatal,
        Error,
        Severe = Error,
        HighPriority,
        Warning,
        Medium,
        Information,
        Info = Information,
        Health,
        Success,
        OK = Success
    }

    public interface INotificationMessage
    {
        NotificationId Id { get; }
        string Title { get; }
        string Summary { get; }
        string Message { get; }
        NotificationSeverity Severity { get; }
        /// <summary>What the notification is about (e.g. the device).</summary>
        object Target { get; }
    }

    /// <summary>Shows notifications; the handle takes a shown notification down again.</summary>
    public interface INotifier
    {
        NotificationHandle Notify(INotificationMessage message);
    }

    /// <summary>A shown notification: Clear takes it down.</summary>
    public class NotificationHandle
    {
        private readonly Action _clear;

        public NotificationHandle(Action clear)
        {
            _clear = clear;
        }

        public void Clear()
        {
            if (_clear != null)
            {
                _clear();
            }
        }
    }

    public class NotificationMessage : INotificationMessage
    {
        public NotificationMessage()
        {
            Severity = NotificationSeverity.Information;
        }

        public NotificationMessage(NotificationId id, string title, string message)
            : this()
        {
            Id = id;
            Title = title;
            Message = message;
        }

        public NotificationId Id { get; set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        public string Message { get; set; }
        public NotificationSeverity Severity { get; set; }
        public object Target { get; set; }
        /// <summary>Of two merged messages, the heavier one's text is kept.</summary>
        public int MessageWeight { get; set; }
        // Whether the notice's toast stays open for an action (the media sync engine's pending-library notice).
        public bool IsActionToastOpen { get; set; }
    }

    /// <summary>
    /// A notification whose body is made of sections, each a header over a list of details.
    /// </summary>
    public class DetailedNotificationMessage : NotificationMessage
    {
        private readonly List<NotificationDetail> _detailSections = new List<NotificationDetail>();

        public DetailedNotificationMessage()
        {
        }

        public DetailedNotificationMessage(IEnumerable<NotificationDetail> details)
        {
            _detailSections.AddRange(details);
        }

        public IEnumerable<NotificationDetail> DetailSections
        {
            get { return _detailSections.AsReadOnly(); }
        }

        public bool ContainsDetailMessage
        {
            get { return _detailSections.Count > 0; }
        }

        public void AddDetailSection(NotificationDetail detail)
        {
            _detailSections.Add(detail);
        }

        public NotificationDetail AddDetailSection(string header, IEnumerable<string> details)
        {
            var detail = new NotificationDetail(header, details);
            AddDetailSection(detail);
            return detail;
        }

        public void RemoveDetailSection(NotificationDetail detail)
        {
            _detailSections.Remove(detail);
        }

        public class NotificationDetail
        {
            public NotificationDetail(string header, IEnumerable<string> details)
            {
                Header = header;
                Details = details;
            }

            public string Header { get; set; }

            public IEnumerable<string> Details { get; set; }

            /// <summary>Whether the detail lines are listed under the header.</summary>
            public virtual bool ShowFileDetails
            {
                get { return true; }
            }
        }
    }
}
