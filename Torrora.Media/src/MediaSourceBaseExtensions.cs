namespace Torrora.Media
{
    /// <summary>
    /// The kind of a media source without any qualifier (the media feature module compares sources by it, CalneVio.Media). The
    /// sources of this version carry no qualifier, so a source's base is the source itself.
    /// </summary>
    public static class MediaSourceBaseExtensions
    {
        public static MediaSource Base(this MediaSource source)
        {
            return source;
        }
    }
}
