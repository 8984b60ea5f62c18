/*
 * Declares an iTunes track source with paired initialize and release calls and access to its
 * tracks by enumeration, by id or as a count.
 */
using System.Collections.Generic;
using Torrora.Media.Music;

namespace Torrora.Media.Source.iTunes
{
    public interface IITunesAdapter
    {
        void InitializeItunesAdapter();
        void ReleaseItunesAdapter();
        IEnumerable<ITunesTrack> GetTracks();
        ITunesTrack GetTrack(IntegerTrackId trackId);
        int TrackCount { get; }
    }
}
