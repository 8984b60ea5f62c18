/*
 * Carries a notification message through the data-command pipeline. When run, it only publishes
 * that message and reports Ok, moving no data.
 */
namespace Torrora.Media.Transport.Commands
{
    #region usings

    using System;
    using Torrora.Common.Filesystem.StreamBuilders;
    using Torrora.Common.Utilities.Notification;

    #endregion

    public class NotificationCommand : DataCommand
    {
        public NotificationCommand(IMediaItem mediaItem, DataTransportConnectionManager connectionManager)
            : base(mediaItem, connectionManager)
        {
            _raiseDefaultNotification = false;
            ProgressWeight = 0d;
        }

        public NotificationMessage Notification { get; set; }

        public override ILocation LocationA
        {
            get
            {
                if (_sourceMediaItem == null) { return null; }
                return _sourceMediaItem.Location;
            }
        }

        public override ILocation LocationB
        {
            get { throw new NotImplementedException(); }
        }

        internal override DataTransportStatus InternalExecute()
        {
            // With no message set, execution still succeeds without notifying anyone.
            if (Notification != null)
            {
                Notify(Notification, true);
            }
            return new DataTransportStatus(DataTransportStatus.StatusMessage.Ok);
        }

        protected override void NotifyOnCancel()
        {
            var mediaItemNotificationMessage = Notification as MediaItemNotificationMessage;
            // The base class's cancel notice is raised only for media-item messages below high
            // priority; a plain NotificationMessage, a null message or a high-priority one
            // suppresses it.
            if (mediaItemNotificationMessage != null && mediaItemNotificationMessage.Severity != NotificationSeverity.HighPriority)
            {
                base.NotifyOnCancel();
            }
        }

    }
}
