/*
 * Event arguments carrying the ids of music tracks that received album art, serialized through
 * DataContract.
 */
#region

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

#endregion

namespace Torrora.Media
{
    [DataContract]
    public class AlbumArtAddedEventArgs : EventArgs
    {
        [DataMember]
        public HashSet<long> TrackIds { get; set; }

        public AlbumArtAddedEventArgs(HashSet<long> musicTrackIds)
        {
            TrackIds = musicTrackIds;
        }
    }
}
