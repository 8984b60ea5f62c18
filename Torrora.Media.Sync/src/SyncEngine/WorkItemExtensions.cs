using System.Diagnostics.CodeAnalysis;
using Torrora.Common.Utilities;
using CalneVio.Services.Common.Scheduler;
using Torrora.Media.CommandRunner;

namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// Useful extension methods for <see cref="IWorkItem"/> to help extract information
    /// out of the Sync process WorkItems.
    /// </summary>
    public static class WorkItemExtensions
    {
        /// <summary>
        /// Tries to read the WorkDescription out of a WorkItem.
        /// </summary>
        /// <param name="item">The WorkItem to inspect.</param>
        /// <param name="workDescription">The WorkDescription, or null if it can't be extracted.</param>
        /// <returns>True if a WorkDescription was found, otherwise false.</returns>
        public static bool TryGetEngineWorkDescription(this IWorkItem item, out WorkDescription workDescription)
        {
            // Any IWorkItem that is not a WorkItem yields false rather than an exception.
            var workItem = item as WorkItem;

            // Any parameter that is not a WorkDescription yields false rather than an exception.
            workDescription = workItem?.TaskParameter as WorkDescription;

            return workDescription != null;
        }

        public static bool IsEngineWorkSuccessful(this IWorkItem item)
        {
            var workItem = (WorkItem)item;            
            // Unlike the Try method, this cast throws when TaskParameter holds some other type.
            var workDescription = (WorkDescription)workItem.TaskParameter;

            // A work item with no description counts as successful when it is neither faulted nor
            // cancelled. A description with no transport status does not.
            return !workItem.IsFaulted
                   && !workItem.IsCancelled
                   && ((workDescription == null) ||
                        (workDescription.TransportStatus != null && workDescription.TransportStatus.IsStatusOk()));
        }

        public static bool IsEngineWorkCancelled(this IWorkItem item)
        {
            var workItem = (WorkItem)item;
            var workDescription = (WorkDescription)workItem.TaskParameter;

            // Cancellation is reported either by the work item itself or by the transport status.
            return workItem.IsCancelled
                   || (workDescription != null &&
                       workDescription.TransportStatus != null && 
                       workDescription.TransportStatus.IsStatusCancelled);
        }

        public static bool IsEngineWorkFailed(this IWorkItem item)
        {
            var workItem = (WorkItem)item;
            var workDescription = (WorkDescription)workItem.TaskParameter;

            // A missing transport status counts as failure unless the work item was cancelled, so
            // a cancel is never also reported as a failure here.
            return workItem.IsFaulted
                   || (!workItem.IsCancelled
                       && workDescription != null
                       && (workDescription.TransportStatus == null ||
                           !workDescription.TransportStatus.IsStatusOk()));
        }
    }
}
