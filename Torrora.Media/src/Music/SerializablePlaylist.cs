/*
 * Flat form of a playlist that stores its tracks only by id; SerializationHelper resolves the ids
 * back to tracks.
 */
using System;
using System.Collections.Generic;

namespace Torrora.Media.Music
{
    public class SerializablePlaylist
    {
        /// <summary>
        /// Leaves TrackIds null, while the other constructor starts it as an empty list.
        /// </summary>
        public SerializablePlaylist()
        {
        }

        public SerializablePlaylist(long id, string name)
        {
            Id = id;
            Name = name;
            TrackIds = new List<long>();
        }

        /// <summary>
        /// Order is kept: ToMusicPlaylist sets the tracks in this order.
        /// </summary>
        public List<long> TrackIds { get; set; }
        public long Id { get; set; }
        public string Name { get; set; }
        public bool IsEditable { get; set; }
        public bool IsAllMediaList { get; set; }
        public DateTime LastModified { get; set; }
    }
}
