/*
 * Represents one artist as a track list whose id is derived from the artist name. It has no
 * location and is not an all-items provider, so tracks added to it are reference-counted by a
 * MusicLibrary owner.
 */
using Torrora.Common.Filesystem;
using Torrora.Media.Music;

namespace Torrora.Media.Source.Music
{
    /// <summary>
    /// Artist in a music library.
    /// </summary>
    internal sealed class MusicArtist : MusicTrackList, IMusicArtist
    {
        private readonly string _artistName;

        /// <summary>
        /// The id is derived from the name alone.
        /// </summary>
        internal MusicArtist(IMusicLibrary owner, string artistName)
            : this(owner, artistName, new IntegerArtistId(artistName))
        {
        }

        internal MusicArtist(IMusicLibrary owner, string artistName, IntegerArtistId id)
            : base(owner, id)
        {
            _artistName = artistName;
        }

        #region IMusicArtist Members

        public new IntegerArtistId Id
        {
            // Null if the base id is not an IntegerArtistId.
            get { return base.Id as IntegerArtistId; }
        }

        #endregion IMusicArtist Members

        #region MusicTrackList Members

        public override IFilePath Location
        {
            get { return null; }
        }

        public override string Name
        {
            // A null name is shown as an empty string.
            get { return _artistName ?? string.Empty; }
        }

        public override bool IsAllItemsProvider
        {
            get { return false; }
        }

        #endregion MusicTrackList Members
    }
}
