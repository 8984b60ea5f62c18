/*
 * Playlist read from a device, holding its track data, its name and its ids; the track list starts
 * empty, not null.
 */
using System.Collections.Generic;

namespace Torrora.Media.Music
{
    public class DeviceImportedPlaylist
    {
        public DeviceImportedPlaylist()
        {
            Tracks = new List<SerializableMusicTrack>();
        }
        public List<SerializableMusicTrack> Tracks { get; set; }
        public long? NativePlaylistId { get; set; }

        public long Id { get; set; }
        public string Name { get; set; }
    }
}
