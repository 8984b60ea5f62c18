/*
 * Holds one unit of scheduled work: a Task, the argument it runs on, an owning client, a type, a
 * description, a progress sink and a token. When the argument also implements IBlockingWork,
 * ICancellableWork or IDisposable, the item relays its Blocked event, passes cancel requests to it
 * and disposes it with itself. ResetTask snapshots the outcome of the finished task and swaps in
 * an empty one, and from then on Id and the status properties read that snapshot.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;

namespace CalneVio.Services.Common.Scheduler
{
    public class WorkItem : DisposableBase, IWorkItem
    {
        public Task Task { get; private set; }

        public object TaskParameter { get; private set; }

        /// <summary>
        /// Snapshot of the finished task's Id, status and exception, filled by ResetTask and read
        /// instead of Task once m_reset is set.
        /// </summary>
        private int m_backup_Id;
        private bool m_backup_IsCancelled;
        private bool m_backup_IsCompleted;
        private bool m_backup_IsFaulted;
        public AggregateException m_backup_Exception;

        internal CancellationToken CancellationToken { get; private set; }

        public ISchedulerClient Client { get; private set; }

        public WorkType Type { get; private set; }

        public string BriefDescription { get; private set; }

        public INotifyProgress Progress { get; private set; }

        private ILog Logger { get; set; }

        /// <summary>
        /// After a reset this still returns the original task's Id, not the placeholder's, so
        /// ToString and log lines keep naming the same work.
        /// </summary>
        public int Id { get { return m_reset ? m_backup_Id : Task.Id; } }

        public bool IsCancelled{ get { return m_reset ? m_backup_IsCancelled : Task.IsCanceled; } }

        public bool IsCancelRequested { get { return CancellationToken.IsCancellationRequested; } }

        public bool IsCompleted { get { return m_reset ? m_backup_IsCompleted : Task.IsCompleted; } }

        public bool IsFaulted { get { return m_reset ? m_backup_IsFaulted : Task.IsFaulted; } }

        public AggregateException Exception { get { return m_reset ? m_backup_Exception : Task.Exception; } }

        private bool m_reset;

        public event EventHandler CancelledBySchedulerEvent;

        public event EventHandler<WorkBlockedEventArgs> Blocked;

        /// <summary>
        /// Only raises CancelledBySchedulerEvent; the token and task are left as they are. A
        /// subscriber's exception is logged and swallowed, so a caller looping over items is not
        /// interrupted.
        /// </summary>
        internal void Cancel()
        {
            try
            {
                Logger.DebugFormat("Attempt to raise cancelled-by-scheduler event for {0}", this);

                Eventer.Raise(this, CancelledBySchedulerEvent);
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to raise cancelled-by-scheduler event. An unhandled exception was thrown by a subscriber: ", exception);
            }
        }

        /// <summary>
        /// Does nothing unless the task argument implements ICancellableWork.
        /// </summary>
        public void ExecuteCancel()
        {
            if(TaskParameter is ICancellableWork)
                ((ICancellableWork)TaskParameter).ExecuteCancel();
        }

        public override string ToString()
        {
            return string.Format("DeviceWorkItem - owner: \"{0}\", ID: {1}, type: {2}, description: \"{3}\"",
                Client != null && Client.Name != null ? Client.Name : string.Empty,
                Id,
                Enum.GetName(typeof(WorkType), Type),
                BriefDescription ?? string.Empty);
        }

        /// <summary>
        /// Relays the argument's Blocked event through this item's own Blocked event, so handlers
        /// subscribe to the item without knowing its argument.
        /// </summary>
        private void OnWorkItemBlocked(object sender, WorkBlockedEventArgs e)
        {
            Eventer.Raise(this, Blocked, e);
        }


        public WorkItem(ISchedulerClient client, string briefDescription, WorkType workType, Task task, CancellationToken cancellationToken, INotifyProgress progress, ILog logger, object taskParameter = null)
        {
            Client = client;
            BriefDescription = briefDescription;
            Type = workType;
            Task = task;
            CancellationToken = cancellationToken;
            Progress = progress;
            Logger = logger;
            TaskParameter = taskParameter;

            SubscribeToEvents();
        }

        /// <summary>
        /// The getters choose by m_reset, so the backups must be filled before the flag is set, and
        /// the flag must be set before Task is replaced. Otherwise the getters would return the
        /// placeholder task's values.
        /// </summary>
        internal void ResetTask()
        {
            m_backup_Id = Task.Id;
            m_backup_IsCancelled = Task.IsCanceled;
            m_backup_IsCompleted = Task.IsCompleted;
            m_backup_IsFaulted = Task.IsFaulted;
            m_backup_Exception = Task.Exception;

            UnsubscribeFromEvents();

            m_reset = true;
            Task = new Task(() => { }); //dummy = so we can access the properties 

        }

        private void SubscribeToEvents()
        {
            if (TaskParameter is IBlockingWork)
                ((IBlockingWork)TaskParameter).Blocked += OnWorkItemBlocked;
        }

        private void UnsubscribeFromEvents()
        {
            if (TaskParameter is IBlockingWork)
                ((IBlockingWork)TaskParameter).Blocked -= OnWorkItemBlocked;
        }

        /// <summary>
        /// The item owns its task argument: disposing the item detaches the Blocked relay and
        /// disposes the argument if it is IDisposable.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnsubscribeFromEvents();

                if (TaskParameter is IDisposable)
                    ((IDisposable)TaskParameter).Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
