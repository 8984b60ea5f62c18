/*
 * Models an artist held on a device, adding a device id, a verified flag, a metadata source and a
 * link back to its desktop artist.
 */
using Torrora.Media.Music;
using CalneVio.Services.Device.HttpControlChannel;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Source.Device
{
    public class DeviceMusicArtist : MusicArtist, IDeviceMediaItem
    {
        public DeviceMusicArtist(string artistName, IntegerArtistId id)
            : base(artistName, id)
        {
            IsVerified = true;
        }

        public long DeviceId { get; set; }

        public bool IsVerified { get; set; }

        public IMediaItem OriginalDesktopItem { get; set; }

        public MetadataSource MetaDataSource { get; set; }

        /// <summary>
        /// Copies the desktop artist's name and id into an unverified device artist; unlike the
        /// album builder, it leaves SuppressIdGeneration untouched.
        /// </summary>
        internal static DeviceMusicArtist BuildArtistFromDesktop(IMusicArtist desktopMusicArtist)
        {
            return new DeviceMusicArtist(desktopMusicArtist.Name, desktopMusicArtist.Id)
            {
                IsVerified = false,
                OriginalDesktopItem = desktopMusicArtist
            };
        }
    }
}
