/*
 * Describes one unit of scheduled work: its owning client, WorkType, id and description, its
 * cancellation, completion and fault state with any AggregateException, progress reporting, the
 * Task it runs as, and events for scheduler cancellation and blocking.
 */
using Torrora.Common.Utilities;
using System;
using System.Threading.Tasks;

namespace CalneVio.Services.Common.Scheduler
{
    public interface IWorkItem
    {
        ISchedulerClient Client { get;}
        WorkType Type { get;}
        string BriefDescription { get;}
        int Id { get;}
       
        bool IsCancelled { get;}
        bool IsCancelRequested { get;}
        bool IsCompleted { get;}
        bool IsFaulted { get;}
        AggregateException Exception { get;}

        INotifyProgress Progress { get;}
        Task Task { get; }
      
        event EventHandler CancelledBySchedulerEvent;
        event EventHandler<WorkBlockedEventArgs> Blocked;
    }
}
