/*
 * Runs queued work items one at a time on a single long-running background session. Schedule and
 * ScheduleBatch add items under _workQueueLock and start a session when none is active. The
 * session drains the queue, raising started and ended events around each item, and ends once the
 * queue stays empty for about a second. Dispose stops intake, cancels the session token, which
 * runs CancelAllWorkItems, waits for the session and then drops the queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;

namespace CalneVio.Services.Common.Scheduler
{
    public abstract class WorkScheduler : IWorkScheduler, IDisposable
    {
        private string _logID;

        /// <summary>
        /// Guards the session flag, queue disposal and every add, so Dispose's CompleteAdding
        /// cannot interleave with a schedule call.
        /// </summary>
        private readonly object _workQueueLock;
        /// <summary>
        /// Cancelled only by Dispose; its registration turns that into a call of
        /// CancelAllWorkItems. The session task is started with CancellationToken.None, so this
        /// token does not stop it.
        /// </summary>
        private readonly CancellationTokenSource _workQueueSessionCancelToken;

        private WorkItem _currentWorkItem;
        /// <summary>
        /// Set before each session start and cleared in that session's finally block, always under
        /// _workQueueLock.
        /// </summary>
        private bool _isWorkQueueSessionInProgress;

        /// <summary>
        /// Dispose sets this to null, and the null checks elsewhere use that to detect a disposed
        /// scheduler.
        /// </summary>
        protected BlockingCollection<WorkItem> _workQueue;
        private Task _workQueueSessionTask;

        public ILog Logger { get; set; }

        public string LogPrefix { get { return "WorkScheduler [" + _logID + "] - "; } }

        protected WorkScheduler(ILog logger, string logID)
        {
            Logger = logger;
            _logID = logID;

            _workQueueSessionCancelToken = new CancellationTokenSource();
            _workQueueSessionCancelToken.Token.Register(CancelAllWorkItems);

            _isWorkQueueSessionInProgress = false;

            _workQueueLock = new object();
            _workQueue = new BlockingCollection<WorkItem>();
        }


        #region Public Work Items Methods

        /// <summary>
        /// Returns false without throwing when the item is not a WorkItem or the scheduler is
        /// disposed; otherwise it returns the result of NotifyWorkItemArrival.
        /// </summary>
        public bool Schedule(IWorkItem workItem)
        {
            if (!(workItem is WorkItem))
            {
                Logger.ErrorFormat("Not able to schedule unsupported task. Item: {0}", workItem);
                return false;
            }

            Logger.DebugFormat(LogPrefix + "Schedule {0}", workItem);
            lock (_workQueueLock)
            {
                if (_workQueue == null)
                {
                    Logger.ErrorFormat("Not able to schedule task. Device work queue has been disposed. Item: {0}", workItem);
                    return false;
                }

                Logger.DebugFormat(LogPrefix + "Current number of pending work item {0}", _workQueue.Count);

                // The lock is still held here. C# locks are re-entrant, so the lock inside
                // NotifyWorkItemArrival succeeds on this thread, and the null check, the add and
                // the session decision form one step.
                return NotifyWorkItemArrival(workItem as WorkItem);
            }
        }

        /// <summary>
        /// Unlike Schedule, a disposed scheduler makes this throw ObjectDisposedException. Every
        /// element must be a WorkItem, because the foreach in NotifyWorkBatchArrival casts it.
        /// </summary>
        public bool ScheduleBatch(IEnumerable<IWorkItem> workItems)
        {
            Logger.DebugFormat(LogPrefix + "Schedule batch of {0} work items.", workItems.Count());

            lock (_workQueueLock)
            {
                if (_workQueue == null)
                    throw new ObjectDisposedException("Device work queue has been disposed");

                Logger.DebugFormat(LogPrefix + "Current number of pending work item {0}", _workQueue.Count);

                return NotifyWorkBatchArrival(workItems);
            }
        }


        /// <summary>
        /// Setting raises WorkItemChangedEvent, also when the session clears it to null; a value
        /// that is not a WorkItem is stored as null.
        /// </summary>
        public IWorkItem CurrentWorkItem
        {
            get { return _currentWorkItem; }
            private set
            {
                _currentWorkItem = value as WorkItem;
                RaiseWorkItemEvent("work item changed", WorkItemChangedEvent, _currentWorkItem);
            }
        }

        /// <summary>
        /// A snapshot of pending items, or null after Dispose; the item being processed is absent
        /// because Take removed it. Copying the field to a local keeps the null check and ToArray
        /// on the same reference.
        /// </summary>
        public IEnumerable<IWorkItem> GetWorkItems()
        {
            var workQueue = _workQueue;
            return workQueue != null ? workQueue.ToArray() : null;
        }

        /// <summary>
        /// Filters by reference equality of the client, so items built without a client match only
        /// null.
        /// </summary>
        public IEnumerable<IWorkItem> GetWorkItems(ISchedulerClient client)
        {
            var workQueue = _workQueue;
            return workQueue != null ? workQueue.Where(t => t.Client == client).ToArray() : null;
        }

        public bool IsWorkQueueBusy { get; private set; }

        public event EventHandler WorkQueueBusyEvent;
        public event EventHandler WorkQueueIdleEvent;

        public event WorkItemHandler WorkItemChangedEvent;
        public event WorkItemHandler WorkItemReceivedEvent;
        public event EventHandler<WorkItemBatchEventArgs> WorkBatchReceivedEvent;

        public event WorkItemHandler WorkItemStartedEvent;
        public event WorkItemHandler WorkItemEndedEvent;

        public event EventHandler CancelingAll;

        #endregion

        #region IDisposable

        /// <summary>
        /// Steps in order: stop intake under the lock, cancel outside it, wait for the session,
        /// then dispose and clear the queue. Items still queued are taken and discarded by the
        /// session rather than run.
        /// </summary>
        public void Dispose()
        {
            Logger.Debug(LogPrefix + "Disposing device work queue");

            Task workQueueSessionTask;
            CancellationTokenSource workQueueSessionCancelToken;

            lock (_workQueueLock)
            {
                if (_workQueue != null)
                    _workQueue.CompleteAdding();

                workQueueSessionCancelToken = _workQueueSessionCancelToken;
                workQueueSessionTask = _workQueueSessionTask;
            }

            // CancellationTokenSource.Cancel runs the registered CancelAllWorkItems callback
            // before it returns, so subscribers hear CancelingAll before the wait below.
            if (workQueueSessionCancelToken != null && !workQueueSessionCancelToken.IsCancellationRequested)
                workQueueSessionCancelToken.Cancel();

            if (workQueueSessionTask != null)
            {
                Logger.Debug(LogPrefix + "Waiting for pending work items to complete");
                // The queue is disposed only after this wait. If the queue is empty, the session
                // still sleeps about a second before it ends.
                workQueueSessionTask.Wait();
            }

            // From here on, Schedule returns false and ScheduleBatch throws. A second Dispose
            // finds the queue null and the token already cancelled.
            lock (_workQueueLock)
            {
                if (_workQueue != null)
                    _workQueue.Dispose();
                _workQueue = null;
            }

            Logger.Debug(LogPrefix + "Device work queue is disposed");
        }

        #endregion

        #region Work Queue Session

        /// <summary>
        /// A subscriber's exception is logged and swallowed, so handlers cannot break scheduling or
        /// the session loop.
        /// </summary>
        private void RaiseWorkItemEvent(string eventName, WorkItemHandler workItemEvent, WorkItem workItem)
        {
            try
            {
                if (workItemEvent != null)
                    workItemEvent(this, workItem);
            }
            catch (Exception exception)
            {
                Logger.ErrorFormat(LogPrefix + "Failed to raise {0} event. An unhandled exception was thrown by a subscriber: {1}", eventName, exception);
            }
        }


        private bool NotifyWorkItemArrival(WorkItem workItem)
        {
            try
            {
                // This event is raised before the add, so an item the queue refuses gets this
                // event and then WorkItemEndedEvent.
                RaiseWorkItemEvent("work item received", WorkItemReceivedEvent, workItem);

                _workQueue.Add(workItem, workItem.CancellationToken);

                lock (_workQueueLock)
                {
                    if (!_isWorkQueueSessionInProgress)
                    {
                        _isWorkQueueSessionInProgress = true;
                        StartWorkQueueSession();
                    }
                }
                return true;
            }
            catch (Exception exception)
            {
                // These three exceptions mean the queue refused the item: it is disposed, adding
                // has completed, or the operation was cancelled. The item is reported as ended and
                // false is returned; any other exception is logged and rethrown.
                if (exception is ObjectDisposedException || exception is InvalidOperationException || exception is OperationCanceledException) // Task had been cancelled or processing completed
                {
                    Logger.WarnFormat(LogPrefix + "Device work queue didn't accept new work item. Reason: \"{0}\"", exception.Message);

                    RaiseWorkItemEvent("work item ended (failed to be added)", WorkItemEndedEvent, workItem);
                }
                else
                {
                    Logger.Error(LogPrefix + "Failed to handle new work item. ", exception);
                    throw;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only if this call started a session; while one is already running it
        /// returns false even though the items were queued.
        /// </summary>
        private bool NotifyWorkBatchArrival(IEnumerable<IWorkItem> workItems)
        {
            // Raised once, before any add. Items in a batch do not get WorkItemReceivedEvent.
            Eventer.Raise(this, WorkBatchReceivedEvent, new WorkItemBatchEventArgs(workItems));

            // Each item is added on its own, so a refused item is reported as ended while the rest
            // of the batch is still queued.
            foreach (WorkItem workItem in workItems)
            {
                try
                {
                    _workQueue.Add(workItem, workItem.CancellationToken);
                }
                catch (Exception exception)
                {
                    if (exception is ObjectDisposedException || exception is InvalidOperationException || exception is OperationCanceledException) // Task had been cancelled or processing completed
                    {
                        Logger.WarnFormat(LogPrefix + "Device work queue didn't accept new work item. Reason: \"{0}\"", exception.Message);

                        RaiseWorkItemEvent("work item ended (failed to be added)", WorkItemEndedEvent, workItem);
                    }
                    else
                    {
                        Logger.Error(LogPrefix + "Failed to handle new work item. ", exception);
                        throw;
                    }
                }
            }

            lock (_workQueueLock)
            {
                if (!_isWorkQueueSessionInProgress)
                {
                    _isWorkQueueSessionInProgress = true;
                    StartWorkQueueSession();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The body runs on a dedicated LongRunning thread and reads _workQueue without the lock.
        /// Only one session processes items at a time, because the flag is set before each start
        /// and cleared only at the end.
        /// </summary>
        private void StartWorkQueueSession()
        {
            _workQueueSessionTask = Task.Factory.StartNew(
                () =>
                {
                    try
                    {
                        BeginWorkQueueProcessing();

                        while (true)
                        {
                            // Worked case: an item scheduled 300 ms into this sleep is seen by the
                            // second check and runs in this same session. If nothing arrives
                            // within the second, the loop breaks.
                            if (_workQueue.Count == 0)
                                Thread.Sleep(1000); // Give a chance to a new item to arrive before ending session and exposing device

                            if (_workQueue.Count == 0)
                                break;

                            // Does not block here: this session is the only consumer, and Count
                            // was just above zero.
                            CurrentWorkItem = _workQueue.Take();

                            // After Dispose has called CompleteAdding, each remaining item is
                            // taken and dropped without running, with no ended event and no
                            // ResetTask.
                            if (_workQueue.IsAddingCompleted)
                            {
                                Logger.InfoFormat(LogPrefix + "Work queue stopped. Discard pending item: {0}", CurrentWorkItem.ToString());
                                continue;
                            }

                            var workItem = CurrentWorkItem as WorkItem;

                            BeginWorkItemProcessing(workItem);

                            ProcessWorkItem(workItem);

                            EndWorkItemProcessing(workItem);

                            // Comes after the ended event, so handlers still reach the real Task
                            // object.
                            workItem.ResetTask();
                        }
                    }
                    catch (Exception exception)
                    {
                        // Reached when ProcessWorkItem rethrows. That item gets neither the ended
                        // event nor ResetTask, and the session ends; the finally may start a new
                        // one for the items that remain.
                        Logger.Error(LogPrefix + "Exception caught during device work queue processing", exception);
                    }
                    finally
                    {
                        CurrentWorkItem = null;

                        EndWorkQueueProcessing();

                        lock (_workQueueLock)
                        {
                            _isWorkQueueSessionInProgress = false;

                            // An item added after the empty check saw the flag still set, so it is
                            // given a new session here.
                            if (_workQueue.Count > 0 && !_workQueue.IsAddingCompleted)
                            {
                                _isWorkQueueSessionInProgress = true;
                                StartWorkQueueSession();
                            }
                        }
                    }
                },
                CancellationToken.None,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Only notifies: it raises CancelingAll, then calls Cancel on each pending item and then
        /// on the current one. Items stay queued and their tokens are untouched, so whether work
        /// stops depends on the subscribers.
        /// </summary>
        public void CancelAllWorkItems()
        {
            Eventer.Raise(this, CancelingAll);

            var tasks = GetWorkItems();
            if (tasks != null)
            {
                foreach (WorkItem task in tasks)
                {
                    Logger.DebugFormat(LogPrefix + "Cancel work item: {0}", task.ToString());
                    task.Cancel();
                }
            }

            var workItem = CurrentWorkItem as WorkItem;
            if (workItem != null)
                workItem.Cancel();
        }

        /// <summary>
        /// Overridable hook at session start; the busy flag is set before the event, so subscribers
        /// already see IsWorkQueueBusy as true.
        /// </summary>
        protected virtual void BeginWorkQueueProcessing()
        {
            try
            {
                IsWorkQueueBusy = true;

                Eventer.Raise(this, WorkQueueBusyEvent);
            }
            catch (Exception exception)
            {
                Logger.Error(LogPrefix + "Failed to raise work queue busy event. An unhandled exception was thrown by a subscriber: ", exception);
            }
        }

        private void EndWorkQueueProcessing()
        {
            try
            {
                IsWorkQueueBusy = false;

                Eventer.Raise(this, WorkQueueIdleEvent);
            }
            catch (Exception exception)
            {
                Logger.Error(LogPrefix + "Failed to raise work queue idle event. An unhandled exception was thrown by a subscriber: ", exception);
            }
        }

        protected virtual void BeginWorkItemProcessing(WorkItem workItem)
        {
            RaiseWorkItemEvent("work item started", WorkItemStartedEvent, workItem);
        }

        protected virtual void EndWorkItemProcessing(WorkItem workItem)
        {
            RaiseWorkItemEvent("work item ended (completed, faulted, or cancelled)", WorkItemEndedEvent, workItem);
        }

        /// <summary>
        /// When the token is already cancelled, the task is skipped and only the cancel is
        /// forwarded to the task argument. The session still raises the ended event and resets the
        /// item.
        /// </summary>
        private void ProcessWorkItem(WorkItem workItem)
        {
            try
            {
                Logger.DebugFormat(LogPrefix + "Process {0}", workItem);

                if (workItem.IsCancelRequested)
                {
                    workItem.ExecuteCancel();

                    Logger.DebugFormat(LogPrefix + "Processing cancelled {0}", workItem);
                    return;
                }

                try
                {
                    // Blocked is handled only while the task runs, and the finally removes the
                    // handler even when RunSynchronously throws.
                    workItem.Blocked += OnWorkItemBlocked;
                    // Runs on the session thread, so items never overlap. An exception from the
                    // action does not surface here: it faults the task, and the check below reads
                    // that.
                    workItem.Task.RunSynchronously();
                }
                finally
                {
                    workItem.Blocked -= OnWorkItemBlocked;
                }

                if (workItem.IsFaulted)
                {
                    Logger.ErrorFormat(LogPrefix + "Device work item completed due to an unhandled exception. Exception: \"{0}\"", workItem.Task.Exception);
                    // The fault stays on the item (IsFaulted, Exception); the session still raises
                    // its ended event, resets its task and goes on to the next item.
                    return;
                }

                Logger.DebugFormat(LogPrefix + "Processing complete {0}", workItem);
            }
            catch (Exception exception)
            {
                // RunSynchronously throws InvalidOperationException for a task that is already
                // cancelled or started, for example when the token is cancelled after the check
                // above. Such items are only logged as warnings; other exceptions end the session.
                if (exception is ObjectDisposedException || exception is InvalidOperationException)  // Task had been cancelled or processing completed
                    Logger.WarnFormat(LogPrefix + "Device work item couldn't be processed. Reason: \"{0}\"", workItem.Task.IsCanceled ? "Task has already been canceled" : exception.Message);
                else
                {
                    Logger.Error(LogPrefix + "Failed to process device work item. ", exception);
                    throw;
                }
            }
        }

        /// <summary>
        /// Default response to a blocked item: call Unblock at once with false and a zero TimeSpan.
        /// Derived schedulers override this to respond otherwise.
        /// </summary>
        protected virtual void OnWorkItemBlocked(object sender, WorkBlockedEventArgs e)
        {
            e.Unblock(false, TimeSpan.Zero);
        }

        #endregion
    }
}
