/*
 * Describes the desktop as a media destination: it marks media items that carry a status as last
 * sent to the desktop, reports the primary screen's size from WPF system parameters, and always
 * accepts scaled bitmaps.
 */
namespace Torrora.Media.Device
{
    /// <summary>
    /// Represents desktop's implementation method that represents device capabilities
    /// </summary>
    public class DesktopCapability : ICapability
    {
        public void UpdateMediaItemStatus(IMediaItem item)
        {
            var mediaItemStatus = item as IMediaItemStatus;
            // Items that do not implement IMediaItemStatus are left unchanged.
            if (mediaItemStatus != null)
            {
                mediaItemStatus.LastKnownDestinationStatus = MediaItemStatusDestination.Desktop;
            }
        }

        /// <summary>The computer's own primary screen.</summary>
        public DeviceScreenDimensions PrimaryScreenDimensions
        {
            // Height comes before width here, and the fractional screen sizes are truncated to
            // whole pixels.
            get { return new DeviceScreenDimensions((int)System.Windows.SystemParameters.PrimaryScreenHeight, (int)System.Windows.SystemParameters.PrimaryScreenWidth); }
        }

        public bool IsScaledBitmapSupported
        {
            get { return true; }
        }
    }
}
