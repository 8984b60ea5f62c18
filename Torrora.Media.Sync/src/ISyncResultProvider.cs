using System;
using Torrora.Media.CommandRunner;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// Represents a type that supports event notifications related to syncing items.
    /// </summary>
    public interface ISyncResultProvider
    {
        /// <summary>
        /// Raised when a sync operation triggered by the controller is completed.
        /// </summary>
        event EventHandler<SyncResult> SyncCompleted;
    }
}
