/*
 * Limits the COM adapter to a fixed list of 64-bit persistent track ids. Each id is looked up in
 * the library playlist only as GetTracks is enumerated.
 */
using System.Collections.Generic;
using iTunesLib;

namespace Torrora.Media.Source.iTunes
{
    public class ITunesComAdapterSubset : ITunesComAdapter
    {
        private IList<ulong> _trackIds;

        public ITunesComAdapterSubset(IITunesDataSource source, IList<ulong> trackIds) : base(source)
        {
            _trackIds = trackIds;
        }

        public override IEnumerable<ITunesTrack> GetTracks()
        {
            IITTrackCollection tracks = _iTunes.Com.LibraryPlaylist.Tracks;

            foreach (ulong id in _trackIds)
            {
                // The 64-bit id is split into its high and low 32 bits for the COM lookup; for
                // example, 0x0000000500000007 becomes 5 and 7. A half above int.MaxValue becomes a
                // negative int with the same bits.
                IITTrack track = tracks.get_ItemByPersistentID((int)(id >> 32), (int)(id & 0xFFFFFFFF));
                // Ids no longer in the library are skipped, so fewer tracks than TrackCount may be
                // yielded.
                if (track == null)
                    continue;
                ITunesTrack t = new ITunesTrack(track.Album, track.Artist, true, track.Artwork[1]);
                t.PersistentId = new Torrora.Media.Music.IntegerTrackId((long)id);
                yield return t;
            }
        }

        public override int TrackCount
        {
            get
            {
                // Counts the requested ids, not the tracks found.
                return _trackIds.Count;
            }
        }
    }
}
