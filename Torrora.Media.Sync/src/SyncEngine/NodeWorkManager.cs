/*
 * Base for node work managers. It turns scheduler events for items that carry an engine
 * WorkDescription into its own started, completed, failed and idle events, and keeps one aggregate
 * progress view model shared by every item created until the queue goes idle. Subclasses implement
 * Schedule and call the helpers: PublishPathAssignment, GetAggregateProgress per item,
 * StartNotificationWatcherThread and SubscribeToWorkItemCancelEvent, and hook the protected
 * handlers to their schedulers' events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Common.Scheduler;
using Torrora.Media.Device.PathAssignment;
using Torrora.Media.Sync.SyncNodes;
using Microsoft.Practices.Unity;

namespace Torrora.Media.Sync.SyncEngine
{
    public abstract class NodeWorkManager : INodeWorkManager, ISchedulerClient
    {
        #region Fields (3)

        /// <summary>
        /// Guards the shared view model, which GetAggregateProgress creates and OnWorkQueueIdle
        /// clears.
        /// </summary>
        private readonly object _aggregateProgressViewModelLocker = new object();
        /// <summary>
        /// Null until the first item asks for it and again after each idle event, so the next batch
        /// starts with a fresh one.
        /// </summary>
        private AggregateProgressViewModel _aggregateProgressViewModel;
        
        /// <summary>
        /// Set by subclass constructors and handed to the sync progress notifier.
        /// </summary>
        protected IUnityContainer _unityContainer;

        #endregion Fields

        #region Events (4)

        /// <summary>
        /// Also raised for assignment descriptions that never ran as work items.
        /// </summary>
        public event EventHandler<WorkItemArgs> WorkItemCompleted;
        public event EventHandler<WorkItemArgs> WorkItemStarted;
        public event EventHandler WorkQueueIdle;
        public event EventHandler<WorkItemFailedArgs> WorkItemFailed;

        #endregion Events

        #region Properties (1)

        public abstract string Name { get; }

        #endregion Properties

        #region Methods (11)

        // Public Methods (1) 

        public abstract void Schedule(ScheduledWork scheduledWork);

        // Protected Methods (9) 

        /// <summary>
        /// Fires off the QueueIdleEvent
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnWorkQueueIdle(object sender, EventArgs e)
        {
            lock (_aggregateProgressViewModelLocker)
            {
                // Dropping the reference means items scheduled after idle get a new view model
                // instead of the previous one.
                _aggregateProgressViewModel = null;
            }
            Eventer.Raise(this, WorkQueueIdle);
        }


        /// <summary>
        /// Overridable factory; the device-side manager wraps its cancel command.
        /// </summary>
        protected virtual AggregateProgressViewModel CreateAggregateProgressViewModel()
        {
            return new AggregateProgressViewModel();
        }

        protected void OnWorkItemStarted(object sender, IWorkItem workItem)
        {
            // Throws InvalidCastException for an item that is not a WorkItem; items without an
            // engine description raise nothing.
            var item = (WorkItem) workItem;
            WorkDescription workMetadata;
            if (item.TryGetEngineWorkDescription(out workMetadata))
            {
                Eventer.Raise(this, WorkItemStarted, new WorkItemArgs(workMetadata));
            }
        }

        protected void OnWorkItemEnded(object sender, IWorkItem workItem)
        {
            var item = (WorkItem) workItem;
            WorkDescription workMetadata;
            if (item.TryGetEngineWorkDescription(out workMetadata))
            {
                // Failure carries whether the work was cancelled.
                if (item.IsEngineWorkSuccessful())
                {
                    Eventer.Raise(this, WorkItemCompleted, new WorkItemArgs(workMetadata));
                }
                else
                {
                    Eventer.Raise(this, WorkItemFailed,
                                  new WorkItemFailedArgs(workMetadata, item.IsEngineWorkCancelled()));
                }
            }
        }

        protected void PublishPathAssignment(List<WorkDescription> assignmentWorkDescriptions)
        {
            foreach (WorkDescription workDescription in assignmentWorkDescriptions)
            {
                Eventer.Raise(this, WorkItemCompleted, new WorkItemArgs(workDescription));
            }
        }

        /// <summary>
        /// Example: a first silent-only batch creates the view model with ShowProgress false; a
        /// later non-silent batch before idle turns it on. A silent batch never turns it off, so
        /// once shown it stays shown until idle resets it.
        /// </summary>
        protected AggregateProgressViewModel GetAggregateProgress(bool isSilentWorkItemsOnly)
        {
            lock (_aggregateProgressViewModelLocker)
            {
                if (_aggregateProgressViewModel == null)
                {
                    _aggregateProgressViewModel = CreateAggregateProgressViewModel();
                    if (isSilentWorkItemsOnly)
                    {
                        _aggregateProgressViewModel.ShowProgress = false;
                    }
                }
                else if (!isSilentWorkItemsOnly && !_aggregateProgressViewModel.ShowProgress)
                {
                    // If we're leaning towards showing progress, then override any existing progress request.
                    // That way if at least one of the workitem batches is large, then everything is shown. This is a good heuristic approach.
                    _aggregateProgressViewModel.ShowProgress = true;
                }
                return _aggregateProgressViewModel;
            }
        }

        /// <summary>
        /// Notify, device playlist import and assignment count as silent. All returns true for an
        /// empty list, so no work counts as silent.
        /// </summary>
        protected bool IsSilentWorkItemsOnly(List<WorkDescription> workDescriptions)
        {
            // Expects "Silent" to include won't display Progress.
            return workDescriptions.All(workMetadata =>
                                        workMetadata.WorkType == WorkType.Notify ||
                                        workMetadata.WorkType == WorkType.DevicePlaylistImport ||
                                        workMetadata.WorkType == WorkType.Assignment);
        }

        /// <summary>
        /// A sync context selects the sync watcher with the context, container and notifier;
        /// without one the batch is treated as a delete.
        /// </summary>
        protected void StartNotificationWatcherThread(ScheduledWork scheduledWork,
                                                      List<WorkDescription> workDescriptions,
                                                      IWorkScheduler workScheduler)
        {
            //Start a thread to watch the notification messages and return the messages to the client.
            if (scheduledWork.SyncContext != null)
            {
                SyncProgressNotifier.StartNotificationWatcherThread(scheduledWork.SyncContext, workDescriptions,
                                                                    _unityContainer, workScheduler, scheduledWork.Notifier);
            }
            else
            {
                //Delete
                DeleteProgressNotifier.StartNotificationWatcherThread(workDescriptions, workScheduler);
            }
        }

        protected void SubscribeToWorkItemCancelEvent(IWorkItem workItem)
        {
            workItem.CancelledBySchedulerEvent += OnWorkItemCanceledByScheduler;
        }

        // Private Methods (1) 

        private void OnWorkItemCanceledByScheduler(object sender, EventArgs e)
        {
            // Unsubscribes first so a second raise from the same item is not handled again.
            var item = (IWorkItem)sender;
            item.CancelledBySchedulerEvent -= OnWorkItemCanceledByScheduler;

            WorkDescription workDescription;
            // For engine work the description is marked, its command cancelled and WorkItemFailed
            // raised with the cancelled flag false; for other items only the progress, if any, is
            // cancelled.
            if (item.TryGetEngineWorkDescription(out workDescription))
            {
                // mark that work item has been cancelled by scheduler
                workDescription.IsCanceledByScheduler = true;
                
                // cancel the work item
                workDescription.Command.Cancel(this);

                // raise work item failed
                Eventer.Raise(this,
                              WorkItemFailed,
                              new WorkItemFailedArgs(workDescription, false));
            }
            else if(item.Progress != null)
            {
                item.Progress.Cancel(this);
            }
        }

        #endregion Methods
    }
}
