/*
 * Holds the sync notifications: five events and one Raise method for each, all passing this as the
 * sender to Eventer.Raise. The two item events are internal, and SyncCommands raises them when a
 * copy or delete command completes OK with a file location and media id. The cancel,
 * autofill-preparation and transfer-status raisers are public. SyncCommands receives its instance
 * through RegisterEventManager.
 */
using System;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities.Events;
using Torrora.Media.Transport;

namespace Torrora.Media.CommandRunner.SyncEvents
{
    public sealed class SyncEventManager
    {
        public event EventHandler<EventArgs> AutofillPreparationCompleted;
        public event EventHandler<SyncCanceledEventArgs> SyncCancelled;
        public event EventHandler<FileSyncStatusEventArgs> TransferStatusUpdated;
        public event EventHandler<MediaItemSyncEventArgs> ItemCopiedOnDestination;
        public event EventHandler<MediaItemSyncEventArgs> ItemDeletedFromDestination;

        internal void RaiseItemCopiedOnDestination(IMediaRef item, IFilePath pathOnDestination)
        {
            Eventer.Raise(this, ItemCopiedOnDestination, new MediaItemSyncEventArgs(item, pathOnDestination));
        }

        internal void RaiseItemDeletedFromDestination(IMediaRef item, IFilePath deletedPath)
        {
            Eventer.Raise(this, ItemDeletedFromDestination, new MediaItemSyncEventArgs(item, deletedPath));
        }

        public void RaiseSyncCancelled(SyncCanceledReason reason)
        {
            SyncCanceledEventArgs args = new SyncCanceledEventArgs(reason);
            Eventer.Raise(this, SyncCancelled, args);
        }

        public void RaiseAutofillPreparationCompleted()
        {
            Eventer.Raise(this, AutofillPreparationCompleted, EventArgs.Empty);
        }

        public void RaiseTransferStatusUpdated(FileSyncStatusEventArgs args)
        {
            Eventer.Raise(this, TransferStatusUpdated, args);
        }
    }
}
