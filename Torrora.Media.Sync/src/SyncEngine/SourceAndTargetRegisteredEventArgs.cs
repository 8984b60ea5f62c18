/*
 * Event data for a registered SyncMediaPair; the constructor stores the pair in a settable
 * property.
 */
using System;
using Torrora.Media.Sync.SyncNodes;

namespace Torrora.Media.Sync.SyncEngine
{
    public class SourceAndTargetRegisteredEventArgs : EventArgs
    {
        public SyncMediaPair SyncPair { get; set; }

        public SourceAndTargetRegisteredEventArgs(SyncMediaPair syncPair)
        {
            SyncPair = syncPair;
        }
    }
}
