/*
 * Event data carrying the sequence of work items given to a batch schedule call; the reference is
 * kept as passed, without enumerating it.
 */
using System;
using System.Collections.Generic;

namespace CalneVio.Services.Common.Scheduler
{
    public class WorkItemBatchEventArgs : EventArgs
    {
        public WorkItemBatchEventArgs(IEnumerable<IWorkItem> workItems)
        {
            WorkItems = workItems;
        }

        public IEnumerable<IWorkItem> WorkItems { get; private set; }
    }
}
