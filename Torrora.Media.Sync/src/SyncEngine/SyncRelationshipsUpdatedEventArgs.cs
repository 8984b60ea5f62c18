/*
 * Event data carrying the SyncContext of a sync whose relationships were updated.
 */
using System;

namespace Torrora.Media.Sync.SyncEngine
{
    public class SyncRelationshipsUpdatedEventArgs : EventArgs
    {
        public SyncContext SyncContext { get; set; }

        public SyncRelationshipsUpdatedEventArgs(SyncContext syncContext)
        {
            SyncContext = syncContext;
        }
    }
}
