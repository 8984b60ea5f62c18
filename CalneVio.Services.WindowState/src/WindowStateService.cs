/*
 * Tracks the window state and turns state change requests into WindowStateChangeRequested events,
 * published through the event aggregator resolved from the container. A Tray request publishes
 * Tray at once, then starts a thread-pool task that blocks on a named auto-reset wait handle. A
 * later Normal request sets that handle, so the task records Normal and publishes it. Close is
 * published from a separate thread-pool task without changing CurrentWindowState. Dispose stops
 * the waiting task and closes the handle.
 */
using System;
using System.Threading;
using System.Windows;

using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;

using Torrora.Common.Utilities;
using CalneVio.Services.Tasks;

namespace CalneVio.Services.WindowState
{
    /// <summary>
    /// Window State Service.
    /// </summary>
    public class WindowStateService : DisposableBase, IWindowStateService
    {
        private readonly IUnityContainer _resolver;
        private EventWaitHandle _waitHandle;
        private Task _windowStateChangeTask;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="resolver">Injected Container Resolver.</param>
        public WindowStateService(IUnityContainer resolver)
        {
            CurrentWindowState = DesktopWindowState.Normal;
            _resolver = resolver;
            // The handle is named, so a Set on any handle opened under the same name, in this
            // process or another, also releases the waiting task.
            _waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, Application.Current.ToString());
        }

        /// <summary>
        /// Requests Application Window state change.
        /// Supported states are Close (Application window closed), Tray (minimized to tray),
        /// Normal (restored to normal since tray) states.
        /// </summary>
        /// <param name="requestedState">Desired state.</param>
        public void RequestWindowStateChange(DesktopWindowState requestedState)
        {
            // A request for the state already held does nothing, e.g. Tray while in Tray starts no
            // second waiter.
            if (CurrentWindowState != requestedState)
            {
                switch (requestedState)
                {
                    case DesktopWindowState.Tray:
                        HideApplicationToTray();
                        break;
                    case DesktopWindowState.Close:
                        PublishWindowStateRequestEventOnWorkerThread(requestedState);
                        break;
                    default:
                        // Normal and its alias names land here; this only signals the handle, and
                        // CurrentWindowState becomes Normal later, on the waiting task's thread.
                        RequestToBringOutOfTray(this, new EventArgs());
                        break;
                }
            }
        }

        /// <summary>
        /// Gets or sets current window state.
        /// </summary>
        public DesktopWindowState CurrentWindowState { get; set; }

        private void PublishWindowStateRequestEvent(DesktopWindowState requestedState)
        {
            var eventAggregator = _resolver.Resolve<IEventAggregator>();
            eventAggregator.GetEvent<WindowStateChangeRequested>().Publish(requestedState);
        }

        private void PublishWindowStateRequestEventOnWorkerThread(DesktopWindowState requestedState)
        {
            var task = new Task("CloseTask");
            task.AddOperation(new Operation(() => PublishWindowStateRequestEvent(requestedState)));
            task.ExceptionDelegate = e => true;
            task.RunOnThreadPool();
        }

        private void HideApplicationToTray()
        {
            // The state is set before publishing so subscribers that read CurrentWindowState see
            // Tray.
            CurrentWindowState = DesktopWindowState.Tray;
            PublishWindowStateRequestEvent(CurrentWindowState);
            WaitForNormalModeRequests();
        }

        private void WaitForNormalModeRequests()
        {
            // Any earlier waiter is stopped first, so at most one task from this service waits on
            // the handle.
            Task.Stop(_windowStateChangeTask);
            _windowStateChangeTask = new Task("WindowStateChangeTask");
            _windowStateChangeTask.AddOperation(new Operation(ShowAppInNormalMode));
            _windowStateChangeTask.ExceptionDelegate = OnStateChangeException;
            _windowStateChangeTask.RunOnThreadPool();
        }

        /// <summary>
        /// If the waiting operation throws, the state falls back to Normal and Normal is published.
        /// </summary>
        private bool OnStateChangeException(Exception exception)
        {
            CurrentWindowState = DesktopWindowState.Normal;
            PublishWindowStateRequestEvent(CurrentWindowState);
            return true;
        }

        private void ShowAppInNormalMode()
        {
            // Reset clears any signal left from before, so only a Set made after this point
            // releases WaitOne, which then clears the auto-reset signal again.
            _waitHandle.Reset();
            _waitHandle.WaitOne();
            CurrentWindowState = DesktopWindowState.Normal;
            PublishWindowStateRequestEvent(CurrentWindowState);
        }

        private void ApplicationCloseClick(object sender, EventArgs e)
        {
            PublishWindowStateRequestEvent(DesktopWindowState.Close);
        }

        private void RequestToBringOutOfTray(object sender, EventArgs e)
        {
            _waitHandle.Set();
        }

        /// <summary>
        /// Disposes dependencies.
        /// </summary>
        /// <param name="disposing">'true' if called from Dispose(), 'false' from the destructor.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The waiting task is stopped before the handle it blocks on is closed.
                Task.Stop(_windowStateChangeTask);
                _waitHandle.Close();
            }

            base.Dispose(disposing);
        }
    }
}
