/*
 * Defines a work queue that callers submit items to, one at a time or in batches. Callers can list
 * items overall or for one client, and can cancel every item. They can also watch the queue turn
 * busy or idle, and watch each item being received, started, changed and ended.
 */
using System;
using System.Collections.Generic;

namespace CalneVio.Services.Common.Scheduler
{
    /// <summary>
    /// The signature for the per-item events, passing the sender and the work item concerned.
    /// </summary>
    public delegate void WorkItemHandler(object sender, IWorkItem workItem);

    public interface IWorkScheduler
    {
        IWorkItem CurrentWorkItem { get; }
        bool IsWorkQueueBusy { get; }

        bool Schedule(IWorkItem workItem);
        bool ScheduleBatch(IEnumerable<IWorkItem> workItems);
        IEnumerable<IWorkItem> GetWorkItems();
        IEnumerable<IWorkItem> GetWorkItems(ISchedulerClient client);
        void CancelAllWorkItems();

        event EventHandler WorkQueueBusyEvent;
        event EventHandler WorkQueueIdleEvent;
        event WorkItemHandler WorkItemChangedEvent;
        event WorkItemHandler WorkItemReceivedEvent;
        event WorkItemHandler WorkItemStartedEvent;
        event WorkItemHandler WorkItemEndedEvent;
        event EventHandler CancelingAll;
        event EventHandler<WorkItemBatchEventArgs> WorkBatchReceivedEvent;
    }
}
