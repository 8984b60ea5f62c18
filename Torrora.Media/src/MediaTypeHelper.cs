/*
 * Maps each media source to the kind of media it supplies: iTunes, WMP and both music sources to
 * Music, and the desktop and device variants of pictures, videos and docs to their matching types.
 */
#region


#endregion

namespace Torrora.Media
{
    public static class MediaTypeHelper
    {
        public static MediaType ToMediaType(this MediaSource mediaSource)
        {
            switch (mediaSource)
            {
                case MediaSource.iTunes:
                case MediaSource.WMP:
                case MediaSource.MusicDesktop:
                case MediaSource.MusicDevice:
                    return MediaType.Music;

                case MediaSource.PicturesDesktop:
                case MediaSource.PicturesDevice:
                    return MediaType.Picture;

                case MediaSource.VideosDesktop:
                case MediaSource.VideosDevice:
                    return MediaType.Video;

                case MediaSource.DocsDesktop:
                case MediaSource.DocsDevice:
                    return MediaType.Docs;

                default:
                    // Any unlisted source falls back to Home instead of throwing.
                    return MediaType.Home; // should not happen
            }
        }
    }
}
