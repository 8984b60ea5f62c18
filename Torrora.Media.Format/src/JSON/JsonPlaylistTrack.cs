/*
 * Data contract linking a track id to a playlist id, with the track's order_id position in that
 * playlist.
 */
using System.Runtime.Serialization;
using Torrora.Media.Format;

namespace Torrora.Media.Format.JSON
{
    [DataContract]
    public class JsonPlaylistTrack
    {
        [DataMember(Name = "internal_track_fid")]
        public long TrackId { get; set; }
        [DataMember(Name = "plid")]
        public long PlaylistId { get; set; }
        [DataMember(Name = "order_id")]
        public int PositionInPlaylist { get; set; }
    }
}
