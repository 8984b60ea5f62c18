/*
 * Ordering numbers for media menu entries, spaced by ten, with RemoteMediaServer lowest.
 */
namespace CalneVio.Common.Constants
{
    public static class MediaMenuSequence
    {
        public const int RemoteMediaServer = 10;
        public const int MediaSharingOptions = 20;
        public const int ImportITunesAlbumArt = 30;
        public const int MediaOptions = 40;
    }
}
