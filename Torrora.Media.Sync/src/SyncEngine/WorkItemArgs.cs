using System;

namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// Encapsulates the information of a Sync workitem that has been completed, so that it can be easily examined
    /// in the ItemFailed, ItemCompleted, and ItemCancelled handler methods.
    /// </summary>
    public class WorkItemArgs : EventArgs
    {
        public WorkItemArgs(WorkDescription workDescription)
        {
            WorkDescription = workDescription;
        }

        /// <summary>
        /// A settable property, so handlers can replace the description after construction.
        /// </summary>
        public WorkDescription WorkDescription { get; set; }   
    }

    /// <summary>
    /// Extends WorkItemArgs to include information about whether or not a MediaSync workitem was cancelled.
    /// </summary>
    public class WorkItemFailedArgs : WorkItemArgs
    {
        /// <summary>
        /// If the workitem returned that it was canceled, true.
        /// If the workitem returned that it failed, false.
        /// </summary>
        public bool FailedFromCancel { get; private set; }

        public WorkItemFailedArgs(WorkDescription workDescription, bool wasCancelled)
            : base(workDescription)
        {
            // Lets handlers tell a cancelled work item from a failed one when both arrive through
            // the same failure path.
            FailedFromCancel = wasCancelled;
        }
    }
}
