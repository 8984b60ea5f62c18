/*
 * Tracks a fixed set of work descriptions against a work scheduler and reports on them as they
 * run. The constructor subscribes to the scheduler's start and end events, and events for items
 * outside the set are ignored. Each end removes its description and counts it by type and origin.
 * When the set empties, a subclass gets one summary call and a finished event is set. A
 * long-running task waiting on that event then disposes the notifier, which unsubscribes from the
 * scheduler.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torrora.Common.Utilities;
using CalneVio.Services.Common.Scheduler;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using CalneVio.Common.Resources;

namespace Torrora.Media.Sync.SyncEngine
{
    public abstract class ProgressNotifier : DisposableBase
    {
        protected abstract void HandleWorkItemStarted(IWorkItem workitem, WorkDescription description);
        protected abstract void HandleWorkItemEnded(IWorkItem workItem, WorkDescription description);
        protected abstract void HandleAllWorkItemsEnded(WorkType workType, bool fromShell = false);

        /// <summary>
        /// Set once when the last tracked item ends; StartNotificationWatcherThread waits on it.
        /// </summary>
        private readonly ManualResetEventSlim _finishedEvent = new ManualResetEventSlim();

        private readonly HashSet<WorkDescription> _workDescriptions;

        private readonly IWorkScheduler _targetWorkScheduler;

        private readonly object _workDescriptionLock = new object();

        protected ProgressNotifier(IEnumerable<WorkDescription> workDescriptions, IWorkScheduler workScheduler)
        {
            // Duplicates in the input collapse into one entry. With an empty input, no end event
            // can empty the set, so the finished event stays unset.
            _workDescriptions = new HashSet<WorkDescription>(workDescriptions);
            _targetWorkScheduler = workScheduler;

            SubscribeToEvents();
        }

        protected static void StartNotificationWatcherThread(ProgressNotifier notifier)
        {
            // LongRunning suits a task that blocks on the event for the whole batch.
            Task.Factory.StartNew(() =>
            {
                using (notifier)
                {
                    notifier.WaitForCompletion();
                }
            }, TaskCreationOptions.LongRunning);
        }
            
        private void WaitForCompletion()
        {
            _finishedEvent.Wait();
        }

        /// <summary>
        /// Tallies of ended items, guarded by _workDescriptionLock and reset after each summary.
        /// </summary>
        private int _syncCounter;
        private int _copyCounter;
        private int _shellOperationCounter;

        private void OnWorkItemStarted(object sender, IWorkItem workitem)
        {
            var description = GetWorkDescriptionFromWorkItem(workitem);

            if (!_workDescriptions.Contains(description)) return;

            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, workitem.BriefDescription);
            HandleWorkItemStarted(workitem, description);
        }

        private void OnWorkItemEnded(object sender, IWorkItem workitem)
        {
            lock (_workDescriptionLock)
            {
                var workDescription = GetWorkDescriptionFromWorkItem(workitem);
                if (!_workDescriptions.Contains(workDescription)) return;

                HandleWorkItemEnded(workitem, workDescription);

                _workDescriptions.Remove(workDescription);
                if (workDescription.WorkType == WorkType.Sync) _syncCounter++;
                if (workDescription.WorkType == WorkType.Copy) _copyCounter++;
                if (workDescription.WorkOrigin == WorkOrigin.UserInitiatedFromShell) _shellOperationCounter++;


                // Shell-initiated items take priority and report as Copy from the shell. Otherwise
                // the larger of the sync and copy counts wins, with ties going to Copy: 3 sync and
                // 1 copy give Sync, while 2 and 2 give Copy. With neither, Notify is reported.
                if (_workDescriptions.Count == 0)
                {
                    if (_shellOperationCounter > 0)
                    {
                        HandleAllWorkItemsEnded(WorkType.Copy, true);
                    }
                    else if (_syncCounter > 0 || _copyCounter > 0)
                    {
                        HandleAllWorkItemsEnded(_syncCounter > _copyCounter? WorkType.Sync : WorkType.Copy, false);
                    }
                    else
                    {
                        HandleAllWorkItemsEnded(WorkType.Notify, false);
                    }
                    _syncCounter = 0;
                    _copyCounter = 0;
                    _shellOperationCounter = 0;
                    // Releases the watcher task, which then disposes this notifier.
                    _finishedEvent.Set();
                }
            }
        }

        /// <summary>
        /// Every scheduler event reaches this, not only tracked ones, so each work item must be a
        /// WorkItem whose TaskParameter is a WorkDescription, or the casts throw.
        /// </summary>
        private static WorkDescription GetWorkDescriptionFromWorkItem(IWorkItem workItem)
        {
            var itemWithParameter = (WorkItem)workItem;
            return (WorkDescription)itemWithParameter.TaskParameter;
        }

        private void SubscribeToEvents()
        {
            _targetWorkScheduler.WorkItemStartedEvent += OnWorkItemStarted;
            _targetWorkScheduler.WorkItemEndedEvent += OnWorkItemEnded;
        }

        private void UnsubscribeFromEvents()
        {
            _targetWorkScheduler.WorkItemStartedEvent -= OnWorkItemStarted;
            _targetWorkScheduler.WorkItemEndedEvent -= OnWorkItemEnded;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnsubscribeFromEvents();
            }
            base.Dispose(disposing);
        }
    }
}
