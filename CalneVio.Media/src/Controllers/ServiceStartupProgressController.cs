/*
 * Holds the user behind a modal progress window while the music, picture and video sync and import
 * services finish starting, but only after a USB connection or device acquisition has armed it.
 * Device events flip a shared IsEnabled flag. USB connection and acquiring set it. Connection
 * failure, disconnection, Cancel and Dispose clear it. When WaitForStartupIfNecessary finds a
 * service still loading, it runs PollForServicesReady as a task shown in a TaskProgressView. The
 * poll checks service state once a second for up to sixty rounds and animates the bar toward the
 * share of services that are done, and clearing IsEnabled ends it at its next check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Practices.Composite.Presentation.Events;
using Torrora.Application.Logging;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.Extensions;
using CalneVio.Common.Resources;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Media.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Tasks;
using Torrora.Media.Device;
using Torrora.Media.Sync;

namespace CalneVio.Media.Controllers
{
    /// <summary>
    /// This class controls how the progress bar and wait label are displayed when the services are loading. It waits a maximum of
    /// 60 seconds for all services to finish loading and updates a progress bar with estimated wait progress.
    /// </summary>
    internal sealed class ServiceStartupProgressController : ProgressController
    {
        /// <summary>
        /// Progress runs on a 0-100 scale. The poll gives up after NumberOfIntervals rounds of
        /// PollingInterval milliseconds, which is about sixty seconds of sleeping plus the time
        /// spent animating the bar.
        /// </summary>
        private const int MaximumProgress = 100;
        private const int NumberOfIntervals = 60;
        private const int PollingInterval = 1000;

        /// <summary>
        /// A fixed set of five services built once in the constructor; its Count is the total that
        /// GetNumberOfReadyOrFailedServices must reach for no wait to be shown.
        /// </summary>
        private IList<ISyncService> Services { get; set; }
        /// <summary>
        /// Starts false, so no wait is shown until a device event calls Enable; the poll loop also
        /// reads it as its stop signal.
        /// </summary>
        private bool IsEnabled { get; set; }

        public ServiceStartupProgressController(ProgressViewModel viewModel)
            : base(viewModel)
        {
            Services = new List<ISyncService>
                           {
                               Api.GetService<MusicService>(),
                               Api.GetService<PictureSyncService>(),
                               Api.GetService<PictureImportService>(),
                               Api.GetService<VideoSyncService>(),
                               Api.GetService<VideoImportService>(),
                           };

            ViewModel.CancelEnabled = false;
            SubscribeToEvents();
        }

        internal override void Cancel()
        {
            Disable();
        }

        internal void Disable()
        {
            IsEnabled = false;
        }

        internal void Enable()
        {
            IsEnabled = true;
        }

        /// <summary>
        /// Returns at once when disabled, or when every service is already ready, disabled or
        /// failed; otherwise it shows the wait window.
        /// </summary>
        internal void WaitForStartupIfNecessary()
        {
            if (!IsEnabled)
            {
                return;
            }

            if (GetNumberOfReadyOrFailedServices() != Services.Count)
            {
                ShowWaitProgress();
            }
        }

        private void ShowWaitProgress()
        {
            ViewModel.Description = Language.___WaitForMediaLibraryInspections;

            var task = new Task(Language.___WaitForMediaLibraryStatus, LogManager.Logger);
            task.AddOperation(new Operation(PollForServicesReady));
            // The TaskViewModel is disposed once ShowModalWindow returns.
            using (var progressViewModel = new TaskViewModel(task, ViewModel))
            {
                var progressView = new TaskProgressView(new List<TaskViewModel> { progressViewModel }, Language.___WaitForMediaLibraryInspections, true, false);
                progressView.ShowModalWindow();
            }
        }

        /// <summary>
        /// Each round counts finished services, animates the bar up to the matching percentage,
        /// then sleeps one second. The loop ends when IsEnabled is cleared, after sixty rounds, or
        /// once progress reaches 100, which needs all five services counted as done.
        /// </summary>
        private void PollForServicesReady()
        {
            int currentInterval = 0;
            int currentProgress = 0;
            int numberOfServicesTotal = Services.Count;

            while (IsEnabled && (currentInterval < NumberOfIntervals) && (currentProgress < MaximumProgress))
            {
                int numberOfServicesReady = GetNumberOfReadyOrFailedServices();

                currentProgress = AdvanceProgress(numberOfServicesReady, numberOfServicesTotal, currentProgress);

                Thread.Sleep(PollingInterval);
                currentInterval++;
            }
        }

        /// <summary>
        /// A disabled service counts as done too, so a service that will never load cannot hold the
        /// wait open until the timeout.
        /// </summary>
        private int GetNumberOfReadyOrFailedServices()
        {
            int numberReadyOrFailed = 0;

            foreach (var service in Services)
            {
                // Count a service as ready for work or having failed to refresh (and thus won't be loading again)
                if (!service.IsEnabled
                    || service.IsReadyForAutoSync
                    || service.ServiceRefreshFailureReason != ServiceRefreshFailedReason.None)
                {
                    numberReadyOrFailed++;
                }
            }

            return numberReadyOrFailed;
        }

        /// <summary>
        /// Advances the progress between where it is now and where it should be if all services were refreshed.
        /// Stop when an incremental amount of movement is reached for this band of progress to have a smoother
        /// advancement since the service may not refresh in this amount of time.
        /// </summary>
        /// <param name="numberOfServicesReady">Number of services ready.</param>
        /// <param name="numberOfServicesTotal">Number of services total.</param>
        /// <param name="previousProgressValue">Last progress update.</param>
        /// <returns>New progress value.</returns>
        private int AdvanceProgress(int numberOfServicesReady, int numberOfServicesTotal, int previousProgressValue)
        {
            // Target percentage from the done fraction: with 3 of 5 services done, 3/5*100 gives
            // 60. The float division keeps the fraction from truncating to 0 as integer division
            // would.
            int newProgress = Convert.ToInt32(((float)numberOfServicesReady / (float)numberOfServicesTotal) * MaximumProgress);

            int progressValue = previousProgressValue;

            // Steps one point at a time with a 10 ms pause (PollingInterval/100) for a smooth bar.
            // The post-increment posts the old value, so going from 0 to 60 posts 0 through 59 and
            // returns 60, which becomes the start for the next round. If the target is not above
            // the previous value, nothing is posted.
            while (progressValue < newProgress)
            {
                UpdateProgress(progressValue++, string.Empty);
                Thread.Sleep(PollingInterval / 100);
            }

            return progressValue;
        }

        /// <summary>
        /// Marshals through InvokeHandler. AdvanceProgress passes string.Empty, so the first update
        /// replaces the wait description set in ShowWaitProgress.
        /// </summary>
        private void UpdateProgress(int currentValue, string statusMessage)
        {
            InvokeHandler(() =>
                              {
                                  ViewModel.ProgressValue = currentValue;
                                  ViewModel.ProgressMaxValue = MaximumProgress;
                                  ViewModel.Description = statusMessage;
                              });
        }

        #region Event Handling

        private void OnDeviceNotAvailable(object sender, EventArgs e)
        {
            Disable();
        }

        /// <summary>
        /// Only USB transport arms the wait; any other transport leaves IsEnabled unchanged.
        /// </summary>
        private void OnDeviceConnected(IDevice device)
        {
            if (device.TransportSupported(TransportType.Usb))
            {
                Enable();
            }
        }

        private void OnAcquiringDevice(object sender, EventArgs e)
        {
            Enable();
        }

        #endregion

        private void SubscribeToEvents()
        {
            var deviceConnectedEvent = MediaSyncApplication.Events.GetEvent<DeviceConnectedEvent>();
            // ThreadOption.UIThread delivers this handler on the UI thread.
            deviceConnectedEvent.Subscribe(OnDeviceConnected, ThreadOption.UIThread);
            Api.DeviceConnectionFailed += OnDeviceNotAvailable;
            Api.DeviceDisconnected += OnDeviceNotAvailable;
            Api.DeviceAcquiring += OnAcquiringDevice;
        }

        private void UnsubscribeFromEvents()
        {
            var deviceConnectedEvent = MediaSyncApplication.Events.GetEvent<DeviceConnectedEvent>();
            deviceConnectedEvent.Unsubscribe(OnDeviceConnected);
            Api.DeviceConnectionFailed -= OnDeviceNotAvailable;
            Api.DeviceDisconnected -= OnDeviceNotAvailable;
            Api.DeviceAcquiring -= OnAcquiringDevice;
        }

        /// <summary>
        /// Disabling as well as unsubscribing lets a poll still running exit at its next check.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UnsubscribeFromEvents();
                Disable();
            }

            base.Dispose(isDisposing);
        }
    }
}
