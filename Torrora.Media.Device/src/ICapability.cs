namespace Torrora.Media.Device
{
    /// <summary>
    /// Interface for the media capabilities of a device.
    /// </summary>
    public interface ICapability
    {
        /// <summary>
        /// The screen size can be used to decide how media is scaled or transcoded.
        /// </summary>
        DeviceScreenDimensions PrimaryScreenDimensions { get; }
        bool IsScaledBitmapSupported { get; }

        void UpdateMediaItemStatus(IMediaItem item);
    }
}
