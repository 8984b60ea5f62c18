/*
 * Event arguments carrying a SyncCanceledReason, created by SyncEventManager.RaiseSyncCancelled.
 * The Reason setter is public, so handlers can change it.
 */
using System;

namespace Torrora.Media.CommandRunner.SyncEvents
{
    public class SyncCanceledEventArgs : EventArgs
    {
        public SyncCanceledEventArgs(SyncCanceledReason reason)
        {
            Reason = reason;
        }

        public SyncCanceledReason Reason { get; set; }
    }
}
