#region

using CalneVio.Services.Device.HttpControlChannel;

#endregion

namespace Torrora.Media
{
    public static class DeviceMediaItemExtensions
    {
        /// <summary>
        /// An item counts as loaded from metadata whenever its source is anything other than
        /// NoMetaData.
        /// </summary>
        public static bool IsLoadedFromMetadata(this IDeviceMediaItem deviceMediaItem)
        {
            // We consider every non-NoMetadata source to be preferred.
            return deviceMediaItem.MetaDataSource != MetadataSource.NoMetaData;
        }

        /// <summary>
        /// A device item counts once the device has confirmed it; any other item is verified.
        /// </summary>
        public static bool IsVerified(this IMediaItem mediaItem)
        {
            var deviceMediaItem = mediaItem as IDeviceMediaItem;
            return deviceMediaItem == null || deviceMediaItem.IsVerified;
        }
    }
}
