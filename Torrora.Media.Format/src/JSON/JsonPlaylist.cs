/*
 * Data contract for a playlist entry with its name, plid, base path, file name and modification
 * time.
 */
using System.Runtime.Serialization;
using Torrora.Media.Format;

namespace Torrora.Media.Format.JSON
{
    [DataContract]
    public class JsonPlaylist
    {
        private string _basePath;

        [DataMember(Name = "playlist_name")]
        public string PlaylistName { get; set; }
        [DataMember(Name = "plid")]
        public long PlaylistId { get; set; }
        [DataMember(Name = "basepath")]
        public string BasePath
        {
            // Swaps forward slashes for backslashes and trims leading backslashes, so "/lists/a"
            // becomes "lists\a".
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
        [DataMember(Name = "filename")]
        public string FileName { get; set; }
        [DataMember(Name = "date_modified")]
        public long LastModified { get; set; }
    }
}
