using System.Collections.Generic;
using Torrora.Media.Source;
using Torrora.Media.Source.Music;
using Torrora.Media.Music;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// This class takes the original music library and creates a reduced library out of
    /// it. This library supports only the logic for building and calculating the reduced library.
    /// This is used when its quicker to build a new library than to reduce the original.
    /// </summary>
    class ReducedMusicLibraryImporter : IReadOnlyLibrarySimple
    {
        /// <summary>
        /// Keyed by track id so membership tests during playlist reduction are dictionary lookups;
        /// the dictionary is held as passed, not copied.
        /// </summary>
        private readonly Dictionary<IntegerTrackId, IMusicTrack> _tracks;
        private readonly List<IMusicPlaylist> _playlists = new List<IMusicPlaylist>();

        public ReducedMusicLibraryImporter(long sourceLibraryId, Dictionary<IntegerTrackId, IMusicTrack> 
            tracks)
        {
            this.Id = new IntegerLibraryId(sourceLibraryId);
            this._tracks = tracks;
        }

        #region IReadOnlyLibrarySimple implementation
        public IntegerLibraryId Id { get; set; }

        public IEnumerable<IMusicPlaylist> Playlists
        {
            get
            {
                return _playlists;
            }
        }

        /// <summary>
        /// Each enumeration yields a fresh MusicTrack wrapper per stored track, so callers never
        /// receive the stored instances themselves.
        /// </summary>
        public IEnumerable<IMusicTrack> Tracks
        {
            get
            {
                foreach (IMusicTrack track in _tracks.Values)
                {
                    yield return new MusicTrack(track);
                }
            }
        }

        public bool IsCached
        {
            get { return false; }
        }
        #endregion

        #region Public Methods

        public delegate bool IsTrackAcceptableDelegate(IntegerTrackId trackId);

        /// <summary>
        /// When allPlaylistsFit is true every playlist is copied whole without checking its tracks
        /// against the library, so callers must only pass true when that is already known.
        /// </summary>
        public void AddPlaylists(IEnumerable<IMusicPlaylist> playlists, bool allPlaylistsFit)
        {
            if (allPlaylistsFit)
            {
                // all playlists will fit in library
                foreach (IMusicPlaylist playlist in playlists)
                {
                    _playlists.Add(new PlaylistBuilder(playlist));
                }
            }
            else
            {
                // Only tracks whose ids are keys in this library survive; playlists left empty are
                // still added.
                _playlists.AddRange(GetLibraryCompatiblePlaylists(playlists, (t) => _tracks.ContainsKey(t)));
            }
            
        }
        #endregion

        /// <summary>
        /// <description>
        ///   This method examines all of the songs in the playlists and eliminates
        ///   any that are not also found in the library. Any playlist that continues to 
        ///   have songs in it is added to the return collection.
        /// </description>
        /// <cairo>false</cairo>
        /// </summary>
        /// <param name="playlists">The playlists to use as a source for building a compatible list</param>
        /// <param name="isTrackAcceptableDelegate">Indicates the delegate method that determines whether or not 
        /// a track is acceptable and should be considered for inclusion in the playlist</param>
        /// <returns>The list of playlists that are compatible with the library</returns>
        public static List<IMusicPlaylist> GetLibraryCompatiblePlaylists(
            IEnumerable<IMusicPlaylist> playlists, IsTrackAcceptableDelegate isTrackAcceptableDelegate)
        {
            List<IMusicPlaylist> returnPlaylists = new List<IMusicPlaylist>();

            // Every source playlist yields exactly one builder, even when no track passes the
            // delegate, so the result count always equals the input count.
            foreach (IMusicPlaylist IPlaylist in playlists)
            {
                PlaylistBuilder builder = new PlaylistBuilder();
                builder.Id = IPlaylist.Id;
                builder.Name = IPlaylist.Name;
                builder.IsAllMediaList = IPlaylist.IsAllMediaList;

                foreach (IntegerTrackId id in IPlaylist.TrackIds)
                {
                    // look for song in new library. If it doesn't exist, simply 
                    // continue on to the next song in the playlist.
                    if (!isTrackAcceptableDelegate(id))
                    {
                        continue;
                    }

                    // Tracks are added in source order, so the reduced playlist keeps the original
                    // ordering minus the rejected ids.
                    builder.AddTrack(id, false);
                }

                // set editable flag based on IMusicPlaylist editable flag and track count
                builder.IsEditable = IPlaylist.IsEditable && builder.Count == IPlaylist.Count;

                returnPlaylists.Add(builder);
            }

            return returnPlaylists;
        }
    }
}
