/*
 * Runs computer-side picture handling on top of the generic file-system controller with the
 * picture sync service. On device connect it copies the device's picture-optimization capability
 * into the view model. It adds a subscription to picture destination changes, which is removed
 * again together with the base subscriptions.
 */
using CalneVio.Media.Controllers.FileSystem;
using CalneVio.Media.ViewModel.Pictures;
using Torrora.Media.Device;
using Torrora.Media.Sync;

namespace CalneVio.Media.Controllers.Pictures
{
    public sealed class ComputerPicturesController : ComputerFsdsController<PictureSyncService>
    {
        private readonly ComputerPicturesViewModel _viewModel;

        internal ComputerPicturesController(ComputerPicturesViewModel viewModel)
            : base(viewModel)
        {
            _viewModel = viewModel;
        }

        protected override void OnDeviceConnected(object sender, DeviceStatusEventArgs e)
        {
            base.OnDeviceConnected(sender, e);

            // The capability is read inside InvokeHandler, and when no device is selected the view
            // model keeps its previous value.
            InvokeHandler(() =>
                          {
                              IGallaViaInfo device = Api.SelectedDevice;
                              if (device != null)
                              {
                                  _viewModel.IsOptimizationSupported = device.Capability.IsPictureOptimizationSupported;
                              }
                          });
        }

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            // The handler is attached after the base subscriptions and detached in
            // UnsubscribeFromEvents, which keeps the two lists matched.
            Api.PictureDestinationChanging += OnDestinationChanging;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            Api.PictureDestinationChanging -= OnDestinationChanging;
        }
    }
}
