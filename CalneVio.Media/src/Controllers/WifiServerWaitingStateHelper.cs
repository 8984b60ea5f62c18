/*
 * Waiting-state helper for the Wi-Fi server view. BlockNormalState starts true, so no normal state
 * is raised until a library load for the Wi-Fi server source arrives through the event aggregator.
 * That handler clears the block, removes its own subscription and completes the task. Start events
 * mark the task as running and raise the waiting state immediately. Completion and failure events
 * go to TaskComplete without touching the block.
 */
using Microsoft.Practices.Composite.Events;
using CalneVio.Common;
using Torrora.Media;
using Torrora.Media.Source;
using Torrora.Media.Sync;

namespace CalneVio.Media.Controllers
{
    public sealed class WifiServerWaitingStateHelper : TaskWaitingStateHelperBase
    {
        public WifiServerWaitingStateHelper(ISyncService service)
            : base(service)
        {
            // The block is set before subscribing, so a completion arriving early cannot raise the
            // normal state.
            BlockNormalState = true;
            SubscribeToEvents();
        }

        private void OnLoadStarting(object sender, System.EventArgs e)
        {
            lock (_taskRunningLock)
            {
                TaskRunning = true;
                // The waiting state is shown now rather than after the base countdown.
                OnEnableViewWaitStateCountdownElapsed(sender, e);
            }
        }

        private void OnLoadComplete(object sender, System.EventArgs e)
        {
            lock (_taskRunningLock)
            {
                TaskComplete(sender, e);
            }
        }

        private void OnLibraryLoadedFromLoader(DataSource dataSource)
        {
            // A null data source is ignored. So is any data source whose MediaSource.Base() is not
            // WifiServer.
            if (dataSource != null && dataSource.MediaSource.Base() == MediaSource.WifiServer)
            {
                BlockNormalState = false;

                var eventAggregator = MediaSyncApplication.Resolver.Resolve<IEventAggregator>();
                // This is a one-shot subscription. After the first matching load, later library
                // loads no longer reach this handler.
                eventAggregator.GetEvent<LibraryLoadedFromLoader>().Unsubscribe(OnLibraryLoadedFromLoader);
                // TaskComplete raises EnableNormalState only if the waiting state was shown
                // earlier and its start time was recorded.
                TaskComplete(this, System.EventArgs.Empty);
            }
        }

        protected override void SubscribeToEvents()
        {
            _service.AfterRefreshComplete += OnLoadComplete;
            _service.RefreshFailed += OnLoadComplete;
            _service.SourceReady += TaskComplete;
            _service.SourceRefreshStarting += OnLoadStarting;
            _service.DataSourceLoadStarting += OnLoadStarting;
            _service.DataSourceLoadComplete += TaskComplete;
            _service.DataSourceLoadFailed += TaskComplete;

            // OnLibraryLoadedFromLoader removes this subscription itself after its first match.
            // UnsubscribeFromEvents does not remove it.
            var eventAggregator = MediaSyncApplication.Resolver.Resolve<IEventAggregator>();
            eventAggregator.GetEvent<LibraryLoadedFromLoader>().Subscribe(OnLibraryLoadedFromLoader);
        }

        protected override void UnsubscribeFromEvents()
        {
            _service.AfterRefreshComplete -= OnLoadComplete;
            _service.RefreshFailed -= OnLoadComplete;
            _service.SourceReady -= TaskComplete;
            _service.SourceRefreshStarting -= OnLoadStarting;
            _service.DataSourceLoadStarting -= OnLoadStarting;
            _service.DataSourceLoadComplete -= TaskComplete;
            _service.DataSourceLoadFailed -= TaskComplete;
        }
    }
}
