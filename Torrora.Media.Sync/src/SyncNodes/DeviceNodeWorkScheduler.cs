namespace Torrora.Media.Sync.SyncNodes
{
	using System;
	using System.Collections.Generic;
	using Torrora.Common.Utilities;
	using Torrora.Common.Utilities.Events;
	using CalneVio.Services.Common.Scheduler;

	/// <summary>
	/// Wraps an IWorkScheduler and re-raises its work item and work queue events on a separate dispatcher thread,
	/// so that event handlers do not block interactions with the device while sync and updates are happening.
	/// </summary>
	public class DeviceNodeWorkScheduler : DisposableBase, IWorkScheduler
    {
		#region Properties (Readonly)
		/// <summary>
		/// Returns the scheduler that receives the work items initially.
		/// </summary>
		public IWorkScheduler DeviceWorkScheduler { get; private set; }
		#endregion Properties (readonly)

        #region Constructors
        /// <summary>
        /// Constructs a new instance of the DeviceNodeWorkScheduler with the specified DeviceWorkScheduler.
        /// </summary>
        /// <param name="deviceWorkScheduler">The scheduler that receives the work items</param>
        public DeviceNodeWorkScheduler(IWorkScheduler deviceWorkScheduler)
        {
            DeviceWorkScheduler = deviceWorkScheduler;
            // The dispatcher thread is started before subscribing, because every forwarded event
            // except batch received is queued onto it.
            _actionDispatcherThread = new ActionDispatcherThread();
            _actionDispatcherThread.Start();
            SubscribeToEvents();
        }
        #endregion Constructors

        #region IWorkScheduler Members
        #region Methods (Public)
        #region WorkScheduler Interface
        /// <summary>
        /// Schedules the given work item with this WorkScheduler instance
        /// </summary>
        /// <param name="workItem">The work item to be scheduled</param>
        /// <returns>true if the work item was scheduled.  False if it cannot be scheduled</returns>
        public bool Schedule(IWorkItem workItem)
        {
			// Schedule the work item with the DeviceWorkScheduler
	        return DeviceWorkScheduler.Schedule(workItem);
        }

        /// <summary>
        /// Schedules a batch of work items
        /// </summary>
        public bool ScheduleBatch(IEnumerable<IWorkItem> workItems)
        {
	        // Scheduling calls pass straight through to the inner scheduler on the caller's
	        // thread. Only the events are moved to the dispatcher.
	        return DeviceWorkScheduler.ScheduleBatch(workItems);
        }

        /// <summary>
        /// Gets the current list of work items
        /// </summary>
        public IEnumerable<IWorkItem> GetWorkItems()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the current list of work items filtered by client
        /// </summary>
        public IEnumerable<IWorkItem> GetWorkItems(ISchedulerClient client)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Cancels all work items
        /// </summary>
        public void CancelAllWorkItems()
        {
            // Stop all future work items
            DeviceWorkScheduler.CancelAllWorkItems();
        }

		/// <summary>
		/// Notifies the listeners of the CancelingAll event that progress was cancelled.
		/// </summary>
		public void NotifyOnProgressCancel()
		{
			// raise the CancelingAll event
			Eventer.Raise(this, _cancelingAll);
		}

        /// <summary>
        /// Gets the current work item in progress
        /// </summary>
        public IWorkItem CurrentWorkItem
        {
            // This value is read live from the inner scheduler. It can therefore be ahead of
            // events that are still queued on the dispatcher thread.
            get { return DeviceWorkScheduler.CurrentWorkItem; }
        }

        /// <summary>
        /// Gets a Boolean that indicates if the work queue is busy
        /// </summary>
        public bool IsWorkQueueBusy
        {
            get { return DeviceWorkScheduler.IsWorkQueueBusy; }
        }
        #endregion WorkScheduler Interface
        #endregion Methods (Public)

        #region Events
        #region WorkScheduler Interface
        /// <summary>
        /// Event raised when the work queue is busy
        /// </summary>
        public event EventHandler WorkQueueBusyEvent
        {
            // Listeners attach to the private events of this wrapper. The inner scheduler's events
            // reach them only through the On... handlers below.
            add { _workQueueBusy += value; }
            remove { _workQueueBusy -= value; }
        }

        /// <summary>
        /// Event raised when the work queue is idle
        /// </summary>
        public event EventHandler WorkQueueIdleEvent
        {
            add { _workQueueIdle += value; }
            remove { _workQueueIdle -= value; }
        }

        /// <summary>
        /// Event raised when a work item is changed
        /// </summary>
        public event WorkItemHandler WorkItemChangedEvent
        {
            add { _workItemChanged += value; }
            remove { _workItemChanged -= value; }
        }

        /// <summary>
        /// Event raised when a work item is received
        /// </summary>
        public event WorkItemHandler WorkItemReceivedEvent
        {
            add { _workItemReceived += value; }
            remove { _workItemReceived -= value; }
        }

        /// <summary>
        /// Event raised when a work item is started
        /// </summary>
        public event WorkItemHandler WorkItemStartedEvent
        {
            add { _workItemStarted += value; }
            remove { _workItemStarted -= value; }
        }

        /// <summary>
        /// Event raised when a work item is ended
        /// </summary>
        public event WorkItemHandler WorkItemEndedEvent
        {
            add { _workItemEnded += value; }
            remove { _workItemEnded -= value; }
        }

        /// <summary>
        /// Event raised when all work items are being cancelled.
        /// </summary>
        public event EventHandler CancelingAll
        {
            add
            {
                _cancelingAll += value;
            }
            remove
            {
                _cancelingAll -= value;
            }
        }

		/// <summary>
		/// Event raised when a batch of work items is received.
		/// </summary>
		public event EventHandler<WorkItemBatchEventArgs> WorkBatchReceivedEvent
		{
			add
			{
				_workBatchReceived += value;
			}
			remove
			{
				_workBatchReceived -= value;
			}
		}
        #endregion WorkScheduler Interface
        #endregion Events
        #endregion IWorkScheduler Members

        #region IDisposable Members
        #region Methods (Protected)
        protected override void Dispose(bool disposing)
        {
            //dispose managed resources
            if (disposing)
            {
                // Unsubscribe before disposing the dispatcher, so the inner scheduler raises
                // nothing more into a disposed thread.
                UnsubscribeFromEvents();
                _actionDispatcherThread.Dispose();
            }
            //dispose unmanaged resources
            base.Dispose(disposing);
        }
        #endregion Methods (Protected)
        #endregion IDisposable Members

        #region Methods (Private)
        private void OnWorkItemStartedEvent(object sender, IWorkItem workitem)
        {
            RaiseWorkItemEvent(_workItemStarted, sender, workitem);
        }

        private void OnWorkItemReceivedEvent(object sender, IWorkItem workitem)
        {
            RaiseWorkItemEvent(_workItemReceived, sender, workitem);
        }

        private void OnWorkBatchReceivedEvent(object sender, WorkItemBatchEventArgs e)
        {
			RaiseWorkBatchEvent(_workBatchReceived, e);
        }

        private void OnWorkItemChangedEvent(object sender, IWorkItem workitem)
        {
            RaiseWorkItemEvent(_workItemChanged, sender, workitem);
        }

        private void OnWorkItemEndedEvent(object sender, IWorkItem workitem)
        {
            RaiseWorkItemEvent(_workItemEnded, sender, workitem);
        }

        private void OnWorkQueueIdleEvent(object sender, EventArgs e)
        {
            RaiseWorkQueueEvent(sender, _workQueueIdle, e);
        }

        private void OnWorkQueueBusyEvent(object sender, EventArgs e)
        {
            RaiseWorkQueueEvent(sender, _workQueueBusy, e);
        }

        /// <summary>
        /// A CancelingAll from the inner scheduler goes through the dispatcher.
        /// NotifyOnProgressCancel raises the same event directly on the caller's thread and uses
        /// this wrapper as the sender.
        /// </summary>
        private void OnCancelingAll(object sender, EventArgs e)
        {
            RaiseWorkQueueEvent(sender, _cancelingAll, e);
        }

        /// <summary>
        /// The handler delegate is captured when the event is raised. Listeners added or removed
        /// afterwards do not change a call that is already queued. The inner scheduler's thread
        /// returns without waiting for the handlers to run.
        /// </summary>
        private void RaiseWorkQueueEvent(object sender, EventHandler handler, EventArgs e)
        {
            if (handler != null)
            {
                _actionDispatcherThread.BeginInvoke(delegate
                {
                    handler(sender, e);
                });
            }
        }
		
        /// <summary>
        /// Unlike the other forwarded events, batch received runs synchronously on the raising
        /// thread, and the sender is this wrapper rather than the inner scheduler.
        /// </summary>
        private void RaiseWorkBatchEvent(EventHandler<WorkItemBatchEventArgs> handler, WorkItemBatchEventArgs workItemBatchEventArgs)
		{
			if (handler != null)
			{
				Eventer.Raise(this, handler, workItemBatchEventArgs);
			}
		}

        /// <summary>
        /// The original sender is passed on unchanged, so listeners see the inner scheduler as the
        /// sender and not this wrapper.
        /// </summary>
        private void RaiseWorkItemEvent(WorkItemHandler handler, object sender, IWorkItem workitem)
        {
            if (handler != null)
            {
                _actionDispatcherThread.BeginInvoke(delegate
                {
                    handler(sender, workitem);
                });
            }
        }
        #endregion Methods (Private)

        #region Subscriptions
        /// <summary>
        /// Subscribe to the events of the device work scheduler
        /// </summary>
        private void SubscribeToEvents()
        {
            // Each subscription here needs a matching removal in UnsubscribeFromEvents. Without
            // it, the inner scheduler keeps this wrapper alive and keeps queuing work onto the
            // disposed dispatcher.
            DeviceWorkScheduler.WorkQueueBusyEvent += OnWorkQueueBusyEvent;
            DeviceWorkScheduler.WorkQueueIdleEvent += OnWorkQueueIdleEvent;
            DeviceWorkScheduler.WorkItemChangedEvent += OnWorkItemChangedEvent;
            DeviceWorkScheduler.WorkItemReceivedEvent += OnWorkItemReceivedEvent;
			DeviceWorkScheduler.WorkBatchReceivedEvent += OnWorkBatchReceivedEvent;
            DeviceWorkScheduler.WorkItemStartedEvent += OnWorkItemStartedEvent;
            DeviceWorkScheduler.WorkItemEndedEvent += OnWorkItemEndedEvent;
            DeviceWorkScheduler.CancelingAll += OnCancelingAll;
        }

        /// <summary>
        /// Unsubscribe from the events of the device work scheduler
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            DeviceWorkScheduler.WorkQueueBusyEvent -= OnWorkQueueBusyEvent;
            DeviceWorkScheduler.WorkQueueIdleEvent -= OnWorkQueueIdleEvent;
            DeviceWorkScheduler.WorkItemChangedEvent -= OnWorkItemChangedEvent;
            DeviceWorkScheduler.WorkItemReceivedEvent -= OnWorkItemReceivedEvent;
			DeviceWorkScheduler.WorkBatchReceivedEvent -= OnWorkBatchReceivedEvent;
            DeviceWorkScheduler.WorkItemStartedEvent -= OnWorkItemStartedEvent;
            DeviceWorkScheduler.WorkItemEndedEvent -= OnWorkItemEndedEvent;
            DeviceWorkScheduler.CancelingAll -= OnCancelingAll;
        }
        #endregion Subscriptions

        public readonly ActionDispatcherThread _actionDispatcherThread;

        private event EventHandler _workQueueBusy;
        private event EventHandler _workQueueIdle;
        private event WorkItemHandler _workItemChanged;
        private event WorkItemHandler _workItemReceived;
		private event EventHandler<WorkItemBatchEventArgs> _workBatchReceived;
        private event WorkItemHandler _workItemStarted;
        private event WorkItemHandler _workItemEnded;
        private event EventHandler _cancelingAll;
    }
}
