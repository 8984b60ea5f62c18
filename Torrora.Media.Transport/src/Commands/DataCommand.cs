using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Common.Utilities.Notification;
using Torrora.Media.Database;

namespace Torrora.Media.Transport.Commands
{
    /// <summary>
    /// Base for device sync commands; each instance gets a fresh GUID id and shares the connection
    /// manager's CommandHelper.
    /// </summary>
    public abstract class DataCommand : DisposableBase, IDataCommand, INotifyPropertyChanged, INotifyProgress
    {
        /// <summary>
        /// Runs InternalExecute, after the default notification for the command (Description and
        /// Details), unless the command was cancelled before it started. Commands written against
        /// the older base override Execute itself.
        /// </summary>
        public virtual DataTransportStatus Execute()
        {
            if (CancelTokenSource.IsCancellationRequested)
            {
                return new DataTransportStatus(DataTransportStatus.StatusMessage.TransferCancelled);
            }
            if (_raiseDefaultNotification && Description != null)
            {
                Notify(new MediaItemNotificationMessage { Title = Description, Message = Details, Summary = ToastDescription, MediaItem = _sourceMediaItem }, true);
            }
            return InternalExecute();
        }

        internal virtual DataTransportStatus InternalExecute()
        {
            throw new NotSupportedException(GetType().Name + " overrides Execute, not InternalExecute.");
        }

        protected readonly string _id;

        protected readonly IMediaRef _mediaItemId;

        protected DataCommand(IMediaRef mediaItemId, DataTransportConnectionManager connectionManager)
        {
            _mediaItemId = mediaItemId;
            _id = System.Guid.NewGuid().ToString();
            // Only asserted in debug builds; a null manager still throws on the next line in
            // release.
            Debug.Assert(connectionManager != null);
            CommandHelper = connectionManager.CommandHelper;
            // Commands are reportable unless a subclass or caller switches it off.
            IsReportable = true;
        }

        public IMediaRef MediaItemId
        {
            get { return _mediaItemId; }
        }

        public string Id
        {
            get { return _id; }
        }

        public CommandHelper CommandHelper { get; private set; }

        public bool IsReportable { get; protected set; }

        /// <summary>
        /// A command made from a media item (the newer commands); its id is the item's id. Without
        /// a connection manager (NullCommand) the command has no command helper.
        /// </summary>
        protected DataCommand(IMediaItem sourceMediaItem, DataTransportConnectionManager connectionManager)
        {
            _sourceMediaItem = sourceMediaItem;
            _mediaItemId = sourceMediaItem == null ? null : sourceMediaItem.Id;
            _id = System.Guid.NewGuid().ToString();
            CommandHelper = connectionManager == null ? null : connectionManager.CommandHelper;
            IsReportable = true;
        }

        protected readonly IMediaItem _sourceMediaItem;

        // Off for commands that send their own message (NotificationCommand).
        protected bool _raiseDefaultNotification = true;

        protected long _estimatedTimeToCompletion;

        private double _progressPercentage;

        public event PropertyChangedEventHandler PropertyChanged;

        public IMediaItem SourceMediaItem
        {
            get { return _sourceMediaItem; }
        }

        public CancellationTokenSource CancelTokenSource { get; } = new CancellationTokenSource();

        /// <summary>
        /// The command's share of the overall progress (CopyCommandEx: the file size).
        /// </summary>
        public double ProgressWeight { get; protected set; } = 1d;

        public double ProgressPercentage
        {
            get { return _progressPercentage; }
            protected set
            {
                _progressPercentage = value;
                OnPropertyChanged("ProgressPercentage");
            }
        }

        public virtual long EstimatedTimeToCompletion
        {
            get { return _estimatedTimeToCompletion; }
            set
            {
                _estimatedTimeToCompletion = value;
                OnPropertyChanged("EstimatedTimeToCompletion");
            }
        }

        /// <summary>
        /// Where the command's notifications go, and what they are about (set by the sync engine).
        /// </summary>
        public INotifier Notifier { get; set; }

        public object Target { get; set; }

        public string Description { get; set; }

        public string Details { get; set; }

        // The progress views (CalneVio.Common AggregateProgressViewModel) show commands through INotifyProgress.
        public string DescriptionBody { get; set; }

        public virtual bool CanBeCancelled { get { return true; } }

        public string ToastDescription { get; set; }

        /// <summary>
        /// Stops the command: a running copy ends at its next cancellation check.
        /// </summary>
        public virtual void Cancel(object sender)
        {
            CancelTokenSource.Cancel();
            NotifyOnCancel();
        }

        public void ExecuteCancel()
        {
            Cancel(this);
        }

        protected virtual void NotifyOnCancel()
        {
            Notify(BuildNotification(NotificationId.DestinationContentExportCancelled, NotificationSeverity.Information), true);
        }

        /// <summary>
        /// A notification about this command's media item, with its description texts.
        /// </summary>
        protected MediaItemNotificationMessage BuildNotification(NotificationId id, NotificationSeverity severity = NotificationSeverity.Critical)
        {
            return new MediaItemNotificationMessage { Id = id, Severity = severity, Title = Description, Message = Details, MediaItem = _sourceMediaItem };
        }

        /// <summary>
        /// Passes the message to the Notifier, if any; withTarget marks it as about the command's Target.
        /// </summary>
        protected void Notify(NotificationMessage message, bool withTarget)
        {
            if (withTarget)
            {
                message.Target = Target;
            }
            if (Notifier != null)
            {
                Notifier.Notify(message);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.Raise(PropertyChanged, new PropertyChangedEventArgs(propertyName));
        }

        public abstract ILocation LocationA { get; }

        public abstract ILocation LocationB { get; }
    }
}
