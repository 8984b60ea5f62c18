/*
 * Holds the display names of the music library's top-level lists and the top-level list id built
 * from the playlists name.
 */
namespace Torrora.Media.Music
{
    public static class MusicLibraryConstants
    {
        public static readonly string PlaylistsName = "Playlists";
        public static readonly string ArtistsName = "Artists";
        public static readonly string AlbumsName = "Albums";
        public static readonly string GenresName = "Genres";
        public static readonly string AllMusicName = "All Music";

        public static readonly IntegerTopLevelListId PlaylistsId = new IntegerTopLevelListId(PlaylistsName);
    }
}
