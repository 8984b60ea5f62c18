/*
 * Contract for a media item on a device, with an id, a verified flag, a metadata source and a
 * settable desktop item.
 */
using CalneVio.Services.Device.HttpControlChannel;

namespace Torrora.Media
{
    public interface IDeviceMediaItem : IMediaItem
    {
        long DeviceId { get; }
        bool IsVerified { get; }
        IMediaItem OriginalDesktopItem { get; set; }
        MetadataSource MetaDataSource { get; }
    }
}
