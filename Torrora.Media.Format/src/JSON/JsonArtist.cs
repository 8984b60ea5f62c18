/*
 * Data contract that binds a JSON artist's id and name to the internal_artist_id and artist keys.
 */
using System.Runtime.Serialization;
using Torrora.Media.Format;

namespace Torrora.Media.Format.JSON
{
    [DataContract]
    public class JsonArtist
    {
        [DataMember(Name = "internal_artist_id")]
        public long Id { get; set; }

        [DataMember(Name = "artist")]
        public string Name { get; set; }
    }
}
