namespace Torrora.Media.Music
{
    #region enum PlaylistKind

    /// <summary> The kinds of regular playlists that are supported. </summary>
    public enum PlaylistKind : short
    {
        /// <summary>A normal playlist.</summary>
        User = 0,
        /// <summary>An "artist" playlist.  This list consists of all the tracks performed by a certain artist.</summary>
        Artist = 1,
        /// <summary>An "album" playlist.  This list consists of all the tracks on an album.</summary>
        Album = 2,
        /// <summary>A "genre" playlist.  This list consists of all the tracks from a certain genre.</summary>
        Genre = 3,
        /// <summary>A "nowplaying" playlist.</summary>
        NowPlaying = 4,
    }
    #endregion
}
