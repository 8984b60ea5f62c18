using System.Runtime.Serialization;
using Torrora.Media.Format;

namespace Torrora.Media.Format.JSON
{
    [DataContract]
    public class JsonGenre
    {
        /// <summary>
        /// The key internal_genre_id matches GenreId on ref tracks.
        /// </summary>
        [DataMember(Name = "internal_genre_id")]
        public long Id { get; set; }

        [DataMember(Name = "genre")]
        public string Name { get; set; }
    }
}
