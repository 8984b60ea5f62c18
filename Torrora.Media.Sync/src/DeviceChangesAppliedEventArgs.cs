using System;
using System.Collections.Generic;
using Torrora.Media.Sync.MobileMediaSync;

namespace Torrora.Media.Sync {
    /// <summary>
    /// The data for the event that is raised when a change to the 
    /// device has been attempted.
    /// </summary>
    public sealed class DeviceChangesAppliedEventArgs : EventArgs {
        /// <summary>
        /// Create a new instance.
        /// </summary>
        public DeviceChangesAppliedEventArgs(IList<FailedChange> failedChanges) {
            // Stores the caller's list as given, so an empty list means every attempted change was
            // applied.
            FailedChanges = failedChanges;
        }
        
        /// <summary>
        /// The changes that were not applied
        /// </summary>
        public IList<FailedChange> FailedChanges { get; private set; }
    }
}
