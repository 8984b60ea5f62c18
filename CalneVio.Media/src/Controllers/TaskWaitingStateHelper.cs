/*
 * Turns sync-service lifecycle events into the waiting and normal view states managed by the base
 * helper. The three start events (data source load, source refresh and destination refresh) mark a
 * task as running, set BlockNormalState and raise the waiting state at once instead of waiting for
 * the countdown. Only refresh completion or failure clears BlockNormalState before calling
 * TaskComplete. So EnableNormalState is raised only after a refresh ends. SourceReady and the data
 * source load completion and failure events call TaskComplete directly, which clears TaskRunning
 * but leaves any block in place.
 */
using System;
using Torrora.Media.Sync;

namespace CalneVio.Media.Controllers
{
    public sealed class TaskWaitingStateHelper : TaskWaitingStateHelperBase
    {
        public TaskWaitingStateHelper(ISyncService service)
            : base(service)
        {
            // Subscribing in the constructor means handlers can run as soon as the service raises
            // an event after construction.
            SubscribeToEvents();
        }

        private void OnDataSourceLoadStarting(object sender, EventArgs e)
        {
            // The lock is a Monitor, which is reentrant, so the nested lock taken by
            // OnEnableViewWaitStateCountdownElapsed does not deadlock.
            lock (_taskRunningLock)
            {
                TaskRunning = true;
                BlockNormalState = true;
                // Calling the countdown handler directly raises EnableWaitingState now and records
                // the wait start time. TaskComplete later measures the minimum display time from
                // that point.
                OnEnableViewWaitStateCountdownElapsed(sender,e);
            }
        }

        private void OnSourceRefreshStarting(object sender, EventArgs e)
        {
            lock (_taskRunningLock)
            {
                TaskRunning = true;
                BlockNormalState = true;
                OnEnableViewWaitStateCountdownElapsed(sender, e);
            }
        }

        private void OnDestinationRefreshStarting(object sender, EventArgs e)
        {
            lock (_taskRunningLock)
            {
                TaskRunning = true;
                BlockNormalState = true;
                OnEnableViewWaitStateCountdownElapsed(sender, e);
            }
        }

        private void OnRefreshComplete(object sender, EventArgs e)
        {
            lock (_taskRunningLock)
            {
                // The block must be cleared before TaskComplete, or TaskComplete would skip
                // raising EnableNormalState.
                BlockNormalState = false;
                TaskComplete(sender, e);
            }
        }

        private void OnRefreshFailed(object sender, EventArgs e)
        {
            lock (_taskRunningLock)
            {
                // A failed refresh ends the wait the same way as a successful one, so the view
                // does not stay in the waiting state.
                BlockNormalState = false;
                TaskComplete(sender, e);
            }
        }

        protected override void SubscribeToEvents()
        {
            _service.AfterRefreshComplete += OnRefreshComplete;
            _service.DestinationRefreshStarting += OnDestinationRefreshStarting;
            _service.RefreshFailed += OnRefreshFailed;
            // These three events go straight to TaskComplete without clearing the block, so a data
            // source load finishing during a refresh does not return the view to normal.
            _service.SourceReady += TaskComplete;
            _service.SourceRefreshStarting += OnSourceRefreshStarting;
            _service.DataSourceLoadStarting += OnDataSourceLoadStarting;
            _service.DataSourceLoadComplete += TaskComplete;
            _service.DataSourceLoadFailed += TaskComplete;
        }

        /// <summary>
        /// Each removal here must match a subscription in SubscribeToEvents, or the service keeps
        /// calling this helper after disposal.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            _service.AfterRefreshComplete -= OnRefreshComplete;
            _service.DestinationRefreshStarting -= OnDestinationRefreshStarting;
            _service.RefreshFailed -= OnRefreshFailed;
            _service.SourceReady -= TaskComplete;
            _service.SourceRefreshStarting -= OnSourceRefreshStarting;
            _service.DataSourceLoadStarting -= OnDataSourceLoadStarting;
            _service.DataSourceLoadComplete -= TaskComplete;
            _service.DataSourceLoadFailed -= TaskComplete;
        }
    }
}
