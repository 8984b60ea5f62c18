/*
 * Data contract for a track entry that refers to its album, artist, album artist and genre by
 * numeric id. It also holds file details, title, duration, track and disc numbers, and audio
 * properties.
 */
using System.Runtime.Serialization;
using Torrora.Media.Format;

namespace Torrora.Media.Format.JSON
{
    [DataContract]
    public class JsonRefTrack
    {
        private string _basePath;

        [DataMember(Name = "internal_track_fid")]
        public long Id { get; set; }
        [DataMember(Name = "filesize")]
        public long FileSize { get; set; }
        [DataMember(Name = "filename")]
        public string FileName { get; set; }
        [DataMember(Name = "basepath")]
        public string BasePath
        {
            // Returns the base path with backslash separators and no leading backslash, so
            // "/music/a" gives "music\a". The same normalized value is written when serializing.
            get
            {
                return _basePath.Replace('/', '\\')
                    .TrimStart('\\');
            }
            set
            {
                _basePath = value;
            }
        }
        [DataMember(Name = "creation_date")]
        public long CreationDate { get; set; }
        [DataMember(Name = "last_modified")]
        public long LastModified { get; set; }
        [DataMember(Name = "title")]
        public string Title { get; set; }
        /// <summary>
        /// AlbumId, ArtistId and GenreId use the same keys as the Id of JsonAlbum, JsonArtist and
        /// JsonGenre, which lets a track be matched to those entries.
        /// </summary>
        [DataMember(Name = "internal_album_id")]
        public long AlbumId { get; set; }
        [DataMember(Name = "internal_artist_id")]
        public long ArtistId { get; set; }
        [DataMember(Name = "internal_album_artist_id")]
        public long AlbumArtistId { get; set; }
        [DataMember(Name = "internal_genre_id")]
        public long GenreId { get; set; }
        [DataMember(Name = "length_secs")]
        public int LengthInSeconds { get; set; }
        [DataMember(Name = "file_extension")]
        public string FileExtension { get; set; }
        [DataMember(Name = "track_number")]
        public int TrackNumber { get; set; }
        [DataMember(Name = "disc_number")]
        public int DiscNumber { get; set; }
        [DataMember(Name = "audio_bitrate")]
        public int AudioBitrate { get; set; }
        [DataMember(Name = "audio_samplerate")]
        public int AudioSamplerate { get; set; }
    }
}
