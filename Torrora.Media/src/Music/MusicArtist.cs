/*
 * Collects one artist's tracks and supplies the artist's name, id and match signature. The id
 * comes from the name unless one is passed in, and each added track is pointed at this artist
 * before the base list stores it.
 */
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;

namespace Torrora.Media.Music
{
    public class MusicArtist : MusicTrackList, IMusicArtist
    {
        private string _artistName;

        public MusicArtist(string artistName)
            : this(artistName, new IntegerArtistId(artistName))
        {
        }

        public MusicArtist(string artistName, IntegerArtistId id) : base(id)
        {
            _artistName = artistName;
        }

        // The media sources' (Torrora.Media.Source) forms, which name the owning library (they pass none).
        public MusicArtist(IMusicLibrary owner, string artistName) : this(artistName) { }
        public MusicArtist(IMusicLibrary owner, string artistName, IntegerArtistId id) : this(artistName, id) { }

        #region Methods

        /// <summary>
        /// The track must be a MusicTrack, or the cast throws InvalidCastException.
        /// </summary>
        public override void AddTrack(IMusicTrack musicTrack, bool guaranteedUnique)
        {
            ((MusicTrack)musicTrack).Artist = this;
            base.AddTrack(musicTrack, guaranteedUnique);
        }

        #endregion

        #region Properties

        public IntegerArtistId Id => base.Id as IntegerArtistId;

        public override ILocation Location => null;

        /// <summary>
        /// A null name reads as empty, so GenerateMatchSignature never lowercases null.
        /// </summary>
        public override string Name { get { return _artistName ?? string.Empty; } set { _artistName = value; } }

        #endregion

        protected override MatchSignature GenerateMatchSignature()
        {
            // "The Ravens" and "THE RAVENS" both give "the ravens", so they match.
            return new ArtistMatchSignature(Name.ToLowerInvariant());
        }
    }
}
