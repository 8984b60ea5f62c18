/*
 * Runs the pictures feature through the shared file-system feature controller, using the picture
 * sync and import services. It adds one override for refresh failures.
 */
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Media.ViewModel.Pictures;
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncOperations;
using Torrora.Media.Device;
using Torrora.Media.Sync;

namespace CalneVio.Media.Controllers.Pictures
{
    internal sealed class PictureController : FsdsFeatureController<PictureSyncService, PictureImportService>
    {
        internal PictureController(PictureViewModel viewModel)
            : base(viewModel)
        {
            ViewModel = viewModel;
        }

        private PictureViewModel ViewModel { get; set; }

        /// <summary>
        /// Only album-art-service errors and an unavailable database mark the feature as
        /// unsupported. They also show a status message without the connect-device image. Other
        /// reasons do nothing here.
        /// </summary>
        protected override void OnServiceRefreshFailed(object sender, ServiceRefreshFailedEventArgs e)
        {
            if (e.Reason == ServiceRefreshFailedReason.AlbumArtServiceError || e.Reason == ServiceRefreshFailedReason.DatabaseUnavailable)
            {
                InvokeHandler(
                    () =>
                    {
                        ViewModel.IsFeatureSupported = false;
                        var statusMessage = new StatusMessageViewModel { Title = Language.___PictureServicesFailedToLoadTitle, Message = Language.___ServicesFailedToLoadMessage, ShowConnectDeviceImage = false };
                        ViewModel.StatusMessage = statusMessage;
                    });
            }
        }
    }
}
