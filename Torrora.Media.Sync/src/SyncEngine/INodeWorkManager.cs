using System;

namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// Runs the work queued on one node and reports each item's start, end or failure.
    /// </summary>
    public interface INodeWorkManager
    {
        #region Events

        /// <summary>
        /// Raised when a copy work item has completed execution of its <see cref="WorkDescription"/>.
        /// </summary>
        event EventHandler<WorkItemArgs> WorkItemCompleted;

        /// <summary>
        /// Raised when a copy work item has failed execution of its <see cref="WorkDescription"/>.
        /// </summary>
        event EventHandler<WorkItemFailedArgs> WorkItemFailed;

        /// <summary>
        /// Raised when a copy work item has begun execution of its <see cref="WorkDescription"/>.
        /// </summary>
        event EventHandler<WorkItemArgs> WorkItemStarted;
        
        /// <summary>
        /// Raised when the queue is finished with all its work items.
        /// </summary>
        event EventHandler WorkQueueIdle;

        #endregion // Events

        #region Methods

        /// <summary>
        /// Schedule the specified work such that it will be performed after the current work load on the node.
        /// </summary>
        /// <param name="scheduledWork">the work to schedule on the node.</param>
        void Schedule(ScheduledWork scheduledWork);

       #endregion // Methods
    }
}
