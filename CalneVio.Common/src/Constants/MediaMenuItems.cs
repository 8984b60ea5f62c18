/*
 * String keys that name media menu entries; MediaMenuSequence gives ordering numbers to four of
 * these same names.
 */
namespace CalneVio.Common.Constants
{
    public static class MediaMenuItems
    {
        public const string ImportITunesAlbumArt = "ImportITunesAlbumArt";
        public const string RemoteMediaServer = "RemoteMediaServer";
        public const string MediaSharingOptions = "MediaSharingOptions";
        public const string MediaOptions = "MediaOptions";
        public const string WifiMediaOptions = "WifiMediaOptions";
    }
}
