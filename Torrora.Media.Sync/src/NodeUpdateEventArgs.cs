using System;
using Torrora.Media.Sync.SyncNodes;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// A payload for node change events.
    /// </summary>
    public class NodeUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Type of node update that caused the event.
        /// </summary>
        public NodeUpdateType NodeUpdateType { get; set; }

        /// <summary>
        /// The node that was changed (may be null in case of deletion).
        /// </summary>
        public INode Node { get; set; }

        /// <summary>
        /// The previous node id, before the update, if a node was deleted.
        /// </summary>
        public uint Pin { get; set; }
    }
}
