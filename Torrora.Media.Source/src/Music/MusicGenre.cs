/*
 * Represents one genre as a track list whose id is derived from the genre name. It has no location
 * and is not an all-items provider, so tracks added to it are reference-counted by a MusicLibrary
 * owner. Unlike the artist list, it requires a name.
 */
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Music;

namespace Torrora.Media.Source.Music
{
    /// <summary>
    /// Represents music of a particular genre.
    /// </summary>
    internal sealed class MusicGenre : MusicTrackList, IMusicGenre
    {
        private readonly string _genreName;

        internal MusicGenre(IMusicLibrary owner, string genreName)
            : this(owner, genreName, new IntegerGenreId(genreName))
        {
        }

        internal MusicGenre(IMusicLibrary owner, string genreName, IntegerGenreId id)
            : base(owner, id)
        {
            // Null or empty names are rejected here, after the base constructor has run.
            Validate.ParamNotNullOrEmpty(genreName, "genreName");
            _genreName = genreName;
        }

        #region IMusicGenre Members

        public new IntegerGenreId Id
        {
            // Null if the base id is not an IntegerGenreId.
            get { return base.Id as IntegerGenreId; }
        }

        #endregion IMusicGenre Members

        #region MusicTrackList Members

        public override IFilePath Location
        {
            get { return null; }
        }

        public override string Name
        {
            get { return _genreName; }
        }

        public override bool IsAllItemsProvider
        {
            get { return false; }
        }

        #endregion MusicTrackList Members
    }
}
