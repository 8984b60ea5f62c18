/*
 * Collects one genre's tracks and supplies its name, id and lowercased match signature. The id
 * comes from the name unless one is passed in, and each added track is pointed at this genre
 * before the base list stores it.
 */
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;

namespace Torrora.Media.Music
{
    public class MusicGenre : MusicTrackList, IMusicGenre
    {
        private string _genreName;

        public MusicGenre(string genreName)
            : this(genreName, new IntegerGenreId(genreName))
        {
        }

        public MusicGenre(string genreName, IntegerGenreId id) : base(id)
        {
            // A genre must be built with a non-empty name.
            Validate.ParamNotNullOrEmpty(genreName, "genreName");
            _genreName = genreName;
        }

        // The media sources' (Torrora.Media.Source) forms, which name the owning library (they pass none).
        public MusicGenre(IMusicLibrary owner, string genreName) : this(genreName) { }
        public MusicGenre(IMusicLibrary owner, string genreName, IntegerGenreId id) : this(genreName, id) { }

        #region Properties

        public IntegerGenreId Id => base.Id as IntegerGenreId;

        public override ILocation Location => null;

        public override string Name { get { return _genreName; } set { _genreName = value; } }

        #endregion

        /// <summary>
        /// The track must be a MusicTrack, or the cast throws; its genre is set before the base
        /// list stores it.
        /// </summary>
        public override void AddTrack(IMusicTrack musicTrack, bool guaranteedUnique)
        {
            ((MusicTrack)musicTrack).Genre = this;
            base.AddTrack(musicTrack, guaranteedUnique);
        }

        protected override MatchSignature GenerateMatchSignature()
        {
            // Names differing only in case, such as "Jazz" and "jazz", give the same signature.
            return new GenreMatchSignature(Name.ToLowerInvariant());
        }
    }
}
