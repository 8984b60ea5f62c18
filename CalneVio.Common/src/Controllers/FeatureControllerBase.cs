/*
 * Reflects device connection changes in a FeatureViewModelBase. The connecting, connected and
 * disconnected hooks, which subclasses may override, swap the status message, status bar content
 * and connected flag through InvokeHandler. The connecting phase is timed, and the connected hook
 * blocks until a minimum wait has passed so the connecting view stays visible. A lock-protected
 * pending text and a DispatcherTimer drive delayed status text that clears itself ten seconds
 * after it is shown. Dispose stops that timer.
 */
using System;
using System.Threading;
using Torrora.Common.Utilities;
using CalneVio.Common.Constants;
using CalneVio.Common.ViewModel;
using CalneVio.Common.Resources;
using System.Windows.Threading;

namespace CalneVio.Common.Controllers
{
    public abstract class FeatureControllerBase : ControllerBase
    {
        #region Constructors

        public FeatureControllerBase(FeatureViewModelBase viewModel)
            : base(viewModel)
        {
            Validate.ParamNotNull(viewModel, "viewModel");

            ViewModel = viewModel;
            // The timer belongs to the dispatcher of the thread running the constructor, and its
            // Tick runs there. It must exist before Dispose or ClearNextStatusTimer use it.
            _nextStatusTimer = new DispatcherTimer();
            SetDefaultStatusMessage();
        }

        #endregion

        #region Public Abstract Methods

        /// <summary>
        /// Hook method to handle device connection failure.
        /// </summary>
        public abstract void OnDeviceConnectionFailed(object sender, EventArgs e);

        #endregion

        #region Protected Methods

        protected virtual string GetDeviceDisconnectMessage()
        {
            return Language.ReconnectLabel;
        }

        /// <summary>
        /// Hook method to handle device disconnection.
        /// </summary>
        protected virtual void OnDeviceDisconnected(object sender, EventArgs e)
        {
            InvokeHandler(() =>
            {
                StatusMessageViewModel msgViewModel = new StatusMessageViewModel();
                msgViewModel.ShowProgressBar = false;
                msgViewModel.ShowConnectDeviceImage = true;
                ViewModel.StatusMessage = msgViewModel;
                ViewModel.StatusBarContent = null;
                ViewModel.IsDeviceConnected = false;
            });
        }

        /// <summary>
        /// Hook method to handle device connection.
        /// </summary>
        protected virtual void OnDeviceConnected(object sender, EventArgs e)
        {
            // Runs on the calling thread before the UI update is queued, so any wait delays the
            // switch to the connected view.
            StopViewWaitingToConnectState();

            InvokeHandler(() =>
            {
                ViewModel.IsDeviceConnected = true;
                ViewModel.StatusBarContent = ViewModel.GetStatusPaneContent();
                if (ViewModel.IsFeatureSupported)
                {
                    ViewModel.StatusMessage = null;
                }
            });
        }

        /// <summary>
        /// Hook method to handle device connecting.
        /// </summary>
        protected virtual void OnDeviceConnecting(object sender, EventArgs e)
        {
            InvokeHandler(() =>
            {
                if (ViewModel.IsFeatureSupported)
                {
                    // The start time is recorded only inside this queued action and only for
                    // supported features. Otherwise it keeps its default DateTime value, and the
                    // elapsed time is then measured from DateTime.MinValue.
                    StartViewWaitingToConnectState();

                    StatusMessageViewModel msgViewModel = new StatusMessageViewModel();
                    msgViewModel.ShowConnectDeviceImage = false;
                    msgViewModel.ShowProgressBar = true;
                    msgViewModel.Title = Language.ConnectingDevice;
                    msgViewModel.Message = null;
                    msgViewModel.ShowHelpLink = false;
                    ViewModel.StatusMessage = msgViewModel;
                    ViewModel.StatusBarContent = null;
                    ViewModel.IsDeviceConnected = false;
                }
            });
        }

        private void StartViewWaitingToConnectState()
        {
            DeviceConnectingStartTime = DateTime.Now;
        }

        private void StopViewWaitingToConnectState()
        {
            TaskTotalTime = DateTime.Now - DeviceConnectingStartTime;

            if (TaskTotalTime < ViewDeviceConnectionWaitTime.MinWaitTime)
            {
                TimeSpan sleepTime = ViewDeviceConnectionWaitTime.MinWaitTime - TaskTotalTime;
                // Blocks the current thread for the remainder. Example: if MinWaitTime were 2 s
                // and connecting began 0.5 s ago, this sleeps 1.5 s.
                Thread.Sleep(sleepTime);
            }
        }

        private DateTime DeviceConnectingStartTime { get; set; }

        private TimeSpan TaskTotalTime { get; set; }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>The view model.</value>
        protected FeatureViewModelBase ViewModel { get; set; }

        #endregion

        #region Status Text Helpers

        /// <summary>
        /// Guards _nextStatus and the timer's state and Tick handler between callers.
        /// </summary>
        private object _nextStatusLock = new object();

        private void SetStatus(string statusText)
        {
            ClearNextStatusTimer();

            if (statusText == null)
            {
                // Null becomes an empty string, so this path never assigns null to StatusText.
                statusText = string.Empty;
            }

            InvokeHandler(() => { ViewModel.StatusText = statusText; });
        }

        private void SetStatusAfterDelay(string statusText, TimeSpan delay)
        {
            lock (_nextStatusLock)
            {
                // Clearing first removes any earlier Tick handler, so the += below leaves exactly
                // one attached. A new call therefore replaces a pending status instead of adding
                // one.
                ClearNextStatusTimer();

                _nextStatus = statusText;

                _nextStatusTimer.Interval = delay;
                _nextStatusTimer.Tick += OnSetNextStatus;
                _nextStatusTimer.Start();
            }
        }

        private void ClearNextStatusTimer()
        {
            lock (_nextStatusLock)
            {
                _nextStatus = null;

                _nextStatusTimer.Stop();
                _nextStatusTimer.Tick -= OnSetNextStatus;
            }
        }

        private void OnSetNextStatus(object sender, EventArgs e)
        {
            // Copied first because SetStatus calls ClearNextStatusTimer, which sets _nextStatus to
            // null.
            string nextStatus = _nextStatus;

            SetStatus(_nextStatus);

            // If a status was shown, erase it after some time
            if (!string.IsNullOrEmpty(nextStatus))
            {
                // Example: a pending text is shown, then a null status is scheduled for 10 s
                // later. That tick sets an empty string, and because the text is empty the chain
                // stops.
                const int StatusTimeoutSeconds = 10;
                TimeSpan statusTimeout = TimeSpan.FromSeconds(StatusTimeoutSeconds);

                SetStatusAfterDelay(null, statusTimeout);
            }
        }

        private string _nextStatus;
        private DispatcherTimer _nextStatusTimer;

        private void SetDefaultStatusMessage()
        {
            StatusMessageViewModel msgViewModel = new StatusMessageViewModel();
            msgViewModel.ShowConnectDeviceImage = true;
            msgViewModel.ShowProgressBar = false;

            // Queued like the other status updates. InvokeHandler skips it if the controller is
            // disposed by the time it runs.
            InvokeHandler(() => ViewModel.StatusMessage = msgViewModel);
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Frees all resources associated with this object.
        /// </summary>
        /// <param name="isDisposing">Whether or not this object is being disposed.</param>
        protected override void Dispose(bool isDisposing)
        {
            // Stopping the timer and detaching its handler keeps a pending status from firing
            // after disposal.
            if (isDisposing)
            {
                ClearNextStatusTimer();
            }

            base.Dispose(isDisposing);
        }

        #endregion
    }
}
