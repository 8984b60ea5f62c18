/*
 * View models for home tiles that show thumbnails. One picks its controller by node kind; the
 * other holds a single item's thumbnail, showing the default image first, then starting a
 * controller on the item's own thumbnail and disposing that controller with itself.
 */
using System.Windows.Media.Imaging;
using CalneVio.Common;
using Torrora.Media;
using Torrora.Media.Sync.SyncNodes;

namespace CalneVio.Media.ViewModel.Home
{
    public class HomeVisualItemsViewModel : HomeItemViewModel
    {
        internal HomeVisualItemsViewModel(MediaSource mediaSource, INode node,
                                          Controllers.DefaultThumbHelperBase defaultThumbHelper)
            : base(mediaSource)
        {
            // A DeviceNode gets the device controller; any other node gets the desktop controller,
            // and so does null, because is returns false for null.
            if (node is DeviceNode)
            {
                _controller = new Controllers.Home.HomeDeviceVisualItemsController(this, node, defaultThumbHelper);
            }
            else
            {
                _controller = new Controllers.Home.HomeDesktopVisualItemsController(this, node, defaultThumbHelper);
            }
        }

        protected override void GenerateMediaButtonAutomationName()
        {
            // No text to display
        }
    }

    public class HomeVisualThumbnailViewModel : HomeItemThumbnailViewModel
    {
        private readonly Controllers.Home.HomeVisualThumbnailController _thumbnailController;

        internal HomeVisualThumbnailViewModel(IDiscreteMediaItem discreteItem, long ticks, uint pin,
            IThumbnailAccess thumbnailAccess, BitmapSource defaultThumb, MediaType mediaType)
            : base(mediaType, discreteItem.Id, ticks, pin)
        {
            MediaItemPath = discreteItem.FilePath;
            MediaItem=discreteItem;
            // The default image is set before the controller exists, so the tile already has a
            // picture when AccessThumbnail is called.
            SetThumbnail(defaultThumb);
            _thumbnailController = new Controllers.Home.HomeVisualThumbnailController(this, discreteItem, thumbnailAccess);
            _thumbnailController.AccessThumbnail();
        }

        public IDiscreteMediaItem MediaItem { get; set; }

        protected override void Dispose(bool disposing)
        {
            // The controller is released only on explicit disposal, not when disposing is false.
            if (disposing)
            {
                _thumbnailController.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
