/*
 * Data contract that binds a JSON album's id and name to the internal_album_id and album keys.
 */
using System.Runtime.Serialization;
using Torrora.Media.Format;

namespace Torrora.Media.Format.JSON
{
    [DataContract]
    public class JsonAlbum
    {
        [DataMember(Name = "internal_album_id")]
        public long Id { get; set; }

        [DataMember(Name = "album")]
        public string Name { get; set; }
    }
}
