/*
 * Adds video-specific reactions to device, service and view events on top of the shared file-sync
 * controller. The constructor stores the view model and hooks its content activation events. As a
 * result, the import service pauses gathering item information while the video content is
 * deactivated. It resumes when the content becomes active again, or when a video refresh completes
 * while the content is active. A refresh that fails by timeout or COM server error marks the
 * feature unsupported and shows a failure status. Dispose unhooks the view model events before
 * base disposal runs.
 */
using System;
using CalneVio.Media.Controllers.FileSystem;
using CalneVio.Media.ViewModel.Videos;
using Torrora.Media;
using Torrora.Media.Sync;
using CalneVio.Common.ViewModel;
using CalneVio.Common.Resources;
using CalneVio.Media.Controllers.Photos;
using CalneVio.Media.Controllers.Music;
using Torrora.Application.Logging;

namespace CalneVio.Media.Controllers.Videos
{
    internal sealed class VideoController : FsdsFeatureController<VideoSyncService, VideoImportService>
    {
        /// <summary>
        /// Creates a new instance of <see cref="VideoController"/>.
        /// </summary>
        /// <param name="viewModel"></param>
        internal VideoController(VideoViewModel viewModel) : base(viewModel)
        {
            // The property must be assigned before SubscribeToEvents runs, because that method
            // attaches handlers to it; the base constructor has already received the same view
            // model.
            ViewModel = viewModel;
            SubscribeToEvents();
        }

        private VideoViewModel ViewModel { get; set; }

        /// <summary>
        /// Handler for Device Disconnected event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnDeviceDisconnected(object sender, EventArgs e)
        {
            // Filters are cleared first, so the base handler runs with the view model already
            // reset.
            ViewModel.ResetFilters();
            base.OnDeviceDisconnected(sender, e);
        }

        /// <summary>
        /// Handles the refresh complete event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnServiceRefreshComplete(object sender, MediaSourceEventArgs e)
        {
            // Refreshes for other media sources, or refreshes that arrive while the video content
            // is inactive, are ignored here, so a paused info gathering stays paused.
            if (ViewModel.IsContentActive && e.MediaSource == MediaSource.Video)
            {
                ImportService.ResumeInfoGathering();
            }
        }

        /// <summary>
        /// handle the refresh failed event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnServiceRefreshFailed(object sender, ServiceRefreshFailedEventArgs e)
        {
            // Only timeouts and COM server errors change the view; any other failure reason leaves
            // the view model untouched. The updates run through InvokeHandler, set a status
            // without the connect-device image and clear the filters.
            if (e.Reason == ServiceRefreshFailedReason.TimedOut || e.Reason == ServiceRefreshFailedReason.ComServerError)
            {
                InvokeHandler(() =>
                {
                    ViewModel.IsFeatureSupported = false;
                    var status = new StatusMessageViewModel
                    {
                        Title = Language.___VideoServicesFailedToLoadTitle,
                        Message = Language.___ServicesFailedToLoadMessage,
                        ShowConnectDeviceImage = false
                    };

                    ViewModel.StatusMessage = status;
                    ViewModel.ResetFilters();
                });
            }
           
        }

        /// <summary>
        /// Handles the viewmodel's Deactivated event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnVideoViewDeactivated(object sender, EventArgs e)
        {
            // Paired with OnVideoViewActivated, so that info gathering runs only while the video
            // content is active.
            ImportService.PauseInfoGathering();
        }

        /// <summary>
        /// Handles the viewmodel's Activated event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnVideoViewActivated(object sender, EventArgs e)
        {
            ImportService.ResumeInfoGathering();
        }

        private void SubscribeToEvents()
        {
            ViewModel.ApplicationContentActivated += OnVideoViewActivated;
            ViewModel.ApplicationContentDeactivated += OnVideoViewDeactivated;
        }

        private void UnsubscribeFromEvents()
        {
            ViewModel.ApplicationContentActivated -= OnVideoViewActivated;
            ViewModel.ApplicationContentDeactivated -= OnVideoViewDeactivated;
        }

        /// <summary>
        /// Handlers are removed only on explicit disposal, but the base disposal runs afterwards in
        /// both cases.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UnsubscribeFromEvents();
            }
            base.Dispose(isDisposing);
        }
    }
}
