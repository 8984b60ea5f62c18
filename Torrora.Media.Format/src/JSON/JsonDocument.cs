/*
 * Data contract for one document entry in JSON: file size, name, base path, timestamps and an id,
 * each under a snake_case key.
 */
using System.Runtime.Serialization;
using Torrora.Media.Format;

namespace Torrora.Media.Format.JSON
{
    [DataContract]
    public class JsonDocument
    {
        private string _basePath;

        [DataMember(Name = "filesize")]
        public long FileSize { get; set; }
        [DataMember(Name = "filename")]
        public string FileName { get; set; }
        [DataMember(Name = "basepath")]
        public string BasePath
        {
            // Turns forward slashes into backslashes and strips leading backslashes, so "/docs/a"
            // reads as "docs\a". The serializer also reads this getter, so the normalized form is
            // what gets written.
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

        [DataMember(Name = "internal_document_id")]
        public long Id { get; set; }
    }
}
