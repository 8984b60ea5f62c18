/*
 * Models an album held on a device, adding a device id, a verified flag, a metadata source and a
 * link back to the desktop album it was built from.
 */
using Torrora.Media.Music;
using CalneVio.Services.Device.HttpControlChannel;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Source.Device
{
    public class DeviceMusicAlbum : MusicAlbum, IDeviceMediaItem
    {
        public DeviceMusicAlbum(string albumName, string preferredArtist, IntegerAlbumId id)
            : base(albumName, preferredArtist, id)
        {
            // Albums built through this constructor count as verified; BuildAlbumFromDesktop
            // overrides this to false.
            IsVerified = true;
        }

        public long DeviceId { get; set; }

        public bool IsVerified { get; set; }

        public IMediaItem OriginalDesktopItem { get; set; }

        public MetadataSource MetaDataSource { get; set; }

        /// <summary>
        /// Copies the desktop album's name, artist and id, marks the result unverified, sets
        /// SuppressIdGeneration and keeps the desktop album as OriginalDesktopItem.
        /// </summary>
        internal static DeviceMusicAlbum BuildAlbumFromDesktop(IMusicAlbum desktopMusicAlbum)
        {
            return new DeviceMusicAlbum(desktopMusicAlbum.Name, desktopMusicAlbum.ArtistName, desktopMusicAlbum.Id)
                       {
                           IsVerified = false, 
                           SuppressIdGeneration=true,
                           OriginalDesktopItem = desktopMusicAlbum
                       };
        }
    }
}
