/*
 * Maps a media id object to the type of the first of nine id subtypes it is an instance of,
 * falling back to IntegerMediaId when none match.
 */
using System;
using Torrora.Media.Common;
using Torrora.Media.Music;

namespace Torrora.Media.Sync
{
    internal static class IntegerMediaIdTypeExtensions
    {
        #region Methods (1)

        // Public Methods (1)

        /// <summary>
        /// Maps to specific Media Id Type based on Media Com
        /// </summary>
        /// <param name = "id"></param>
        /// <returns></returns>
        public static Type ToSpecificMediaType(this IntegerMediaId id)
        {
            // Checks run in this fixed order and the first match returns, so an id that is an
            // instance of two listed types gets the earlier one.
            if (id is IntegerTrackId)
            {
                return typeof(IntegerTrackId);
            }
            if (id is IntegerPlaylistId)
            {
                return typeof(IntegerPlaylistId);
            }
            if (id is IntegerAlbumId)
            {
                return typeof(IntegerAlbumId);
            }
            if (id is IntegerAlbumArtId)
            {
                return typeof(IntegerAlbumArtId);
            }
            if (id is IntegerGenreId)
            {
                return typeof(IntegerGenreId);
            }
            if (id is IntegerArtistId)
            {
                return typeof(IntegerArtistId);
            }
            if (id is IntegerFsdsFileItemId)
            {
                return typeof(IntegerFsdsFileItemId);
            }
            if (id is IntegerFsdsListId)
            {
                return typeof(IntegerFsdsListId);
            }
            if (id is IntegerLibraryFolderId)
            {
                return typeof(IntegerLibraryFolderId);
            }
            // Reached for any other subtype and for a null id, since the is test is false for
            // null.
            return typeof(IntegerMediaId);
        }

        #endregion Methods
    }
}
