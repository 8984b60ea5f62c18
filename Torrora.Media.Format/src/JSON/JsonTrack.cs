/*
 * Data contract for a track entry that carries its artist, album, album artist and genre as names.
 * It also holds file details, title, duration, track and disc numbers, and audio properties.
 */
using System.Runtime.Serialization;
using Torrora.Media.Format;

namespace Torrora.Media.Format.JSON
{
    [DataContract]
    public class JsonTrack
    {
        private string _basePath;

        [DataMember(Name = "filename")]
        public string FileName { get; set; }
        [DataMember(Name = "basepath")]
        public string BasePath
        {
            // Converts forward slashes to backslashes and removes leading backslashes, so "/m/x"
            // reads as "m\x". Serialization writes this normalized value.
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
        [DataMember(Name = "filesize")]
        public long FileSize { get; set; }
        [DataMember(Name = "creation_date")]
        public long CreationDate { get; set; }
        [DataMember(Name = "last_modified")]
        public long LastModified { get; set; }
        [DataMember(Name = "title")]
        public string Title { get; set; }
        /// <summary>
        /// JsonRefTrack and JsonPlaylistTrack use the same internal_track_fid key for track ids,
        /// which lets playlist rows refer to these tracks.
        /// </summary>
        [DataMember(Name = "internal_track_fid")]
        public long Id { get; set; }
        /// <summary>
        /// The artist, album and genre keys match the Name keys of JsonArtist, JsonAlbum and
        /// JsonGenre.
        /// </summary>
        [DataMember(Name = "artist")]
        public string ArtistName { get; set; }
        [DataMember(Name = "album")]
        public string AlbumName { get; set; }
        [DataMember(Name = "album_artist_name")]
        public string AlbumArtistName { get; set; }
        [DataMember(Name = "genre")]
        public string GenreName { get; set; }
        [DataMember(Name = "length_secs")]
        public int LengthInSeconds { get; set; }
        [DataMember(Name = "track_number")]
        public int TrackNumber { get; set; }
        [DataMember(Name = "disc_number")]
        public int DiscNumber { get; set; }
        [DataMember(Name = "audio_bitrate")]
        public int AudioBitrate { get; set; }
        [DataMember(Name = "audio_samplerate")]
        public int AudioSamplerate { get; set; }
        [DataMember(Name = "file_extension")]
        public string FileExtension { get; set; }
    }
}
