/*
 * Treats every MusicTrackList as compatible with the destination device and leaves all other items
 * to the base compatibility check.
 */
using Torrora.Media.Device;
using Torrora.Media.Source.Music;
using Torrora.Media.Music;
using Torrora.Media.Sync.SyncProviders.Device.Destination;

namespace Torrora.Media.Sync.SyncProviders.Device.Destination.Music
{
    public class MusicMediaCompatibility : DestinationMediaCompatibility
    {
        public MusicMediaCompatibility(ICapability capability) : base(capability){}

        public override bool IsCompatible(IMediaItem item)
        {
            // Track lists skip the capability check entirely.
            if (item as MusicTrackList != null)
            {
                return true;
            }

            return base.IsCompatible(item);
        }
    }
}
