using System;

using Torrora.Common.Utilities.Attributes;
using CalneVio.Common.Resources;

namespace CalneVio.Media.Model
{

    /// <summary>
    /// Used to describe the method or list from which to collect the music
    /// </summary>
    [Flags]
    public enum CollectionType
    {
        /// <summary>
        /// Signifies that all collections should be included
        /// </summary>
        All = -1,

        /// <summary>
        /// Value indicating the absence of any collection type (and the collection is created based on requested media type)
        /// </summary>
        None = 0,

        // No music category: the menu item for it is not supported.
        NotSupported = None,

        /// <summary>
        /// Value indicating that the grouping is done on the per artist basis
        /// </summary>
        [LocalizedResourceDescription("___Artists", typeof(Language))]
        Artist = 1 << 0,

        /// <summary>
        /// Value indicating that the grouping is done on the per playlist basis
        /// </summary>
        [LocalizedResourceDescription("___Playlists", typeof(Language))]
        Playlist = 1 << 1,

        /// <summary>
        /// Value indicating that the grouping is done on the per album basis
        /// </summary>
        [LocalizedResourceDescription("___Albums", typeof(Language))]
        Album = 1 << 2,

        /// <summary>
        /// Value indicating that the grouping is done on the per genre basis
        /// </summary>
        [LocalizedResourceDescription("___Genres", typeof(Language))]
        Genre = 1 << 3
    }
}
