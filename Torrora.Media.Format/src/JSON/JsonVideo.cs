/*
 * Data contract for one video entry: file size, name, base path, timestamps, frame size, duration,
 * audio sample rate and bitrate, an id, and an original date kept as a string.
 */
using System.Runtime.Serialization;
using Torrora.Media.Format;

namespace Torrora.Media.Format.JSON
{
    [DataContract]
    public class JsonVideo
    {
        private string _basePath;

        [DataMember(Name = "filesize")]
        public long FileSize { get; set; }
        [DataMember(Name = "filename")]
        public string FileName { get; set; }
        [DataMember(Name = "basepath")]
        public string BasePath
        {
            // Turns forward slashes into backslashes and drops leading backslashes, so "/vid/a"
            // reads as "vid\a". The serializer writes this normalized form.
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
        [DataMember(Name = "width")]
        public int Width { get; set; }
        [DataMember(Name = "height")]
        public int Height { get; set; }
        /// <summary>
        /// Stored as an int under the duration key, unlike the length_secs key the track contracts
        /// use.
        /// </summary>
        [DataMember(Name = "duration")]
        public int Duration { get; set; }
        [DataMember(Name = "audio_samplerate")]
        public int AudioSampleRate { get; set; }
        [DataMember(Name = "audio_bitrate")]
        public int AudioBitrate { get; set; }
        [DataMember(Name = "internal_vid_fid")]
        public long Id { get; set; }
        [DataMember(Name = "date_original")]
        public string DateTaken { get; set; }
    }
}
