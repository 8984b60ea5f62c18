/*
 * Data contract for one picture entry: file size, name, base path, timestamps, pixel dimensions,
 * orientation, an id, and an original date kept as an unparsed string.
 */
using System.Runtime.Serialization;
using Torrora.Media.Format;

namespace Torrora.Media.Format.JSON
{
    [DataContract]
    public class JsonPicture
    {
        private string _basePath;

        [DataMember(Name = "filesize")]
        public long FileSize { get; set; }
        [DataMember(Name = "filename")]
        public string FileName { get; set; }
        [DataMember(Name = "basepath")]
        public string BasePath
        {
            // Uses backslash separators and strips leading backslashes, so "/pics/b" reads as
            // "pics\b". The serializer also writes this normalized form.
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
        [DataMember(Name = "orientation")]
        public int Orientation { get; set; }
        [DataMember(Name = "internal_pic_fid")]
        public long Id { get; set; }
        /// <summary>
        /// Kept as a string, so any date parsing happens outside this type.
        /// </summary>
        [DataMember(Name = "date_original")]
        public string DateTaken { get; set; }
    }
}
