/*
 * Data contract carrying media counts for pictures, videos, tracks, genres, albums, artists,
 * playlists and documents, each an int under a camelCase JSON key.
 */
using System.Runtime.Serialization;
using Torrora.Media.Format;

namespace Torrora.Media.Format.JSON
{
    [DataContract]
    public class JsonMediaCountSummary
    {
        [DataMember(Name = "pictureCount")]
        public int PictureCount
        {
            get;
            set;
        }

        [DataMember(Name = "videoCount")]
        public int VideoCount
        {
            get;
            set;
        }

        /// <summary>
        /// Bound to the musicCount key, not a trackCount key; the JSON name, not the property name,
        /// is what appears in serialized data.
        /// </summary>
        [DataMember(Name = "musicCount")]
        public int TrackCount
        {
            get;
            set;
        }

        [DataMember(Name = "genreCount")]
        public int GenreCount
        {
            get;
            set;
        }

        [DataMember(Name = "albumCount")]
        public int AlbumCount
        {
            get;
            set;
        }

        [DataMember(Name = "artistCount")]
        public int ArtistCount
        {
            get;
            set;
        }

        [DataMember(Name = "playlistCount")]
        public int PlaylistCount
        {
            get;
            set;
        }

        [DataMember(Name = "documentCount")]
        public int DocumentCount
        {
            get;
            set;
        }
    }
}
