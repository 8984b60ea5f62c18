/*
 * Wraps TryResolve so that a reference the library can't resolve yields null instead of a false
 * result.
 */
#region


#endregion

namespace Torrora.Media
{
    public static class MediaItemLibraryExtensions
    {
        public static IMediaItem GetItemOrNull(this IMediaLibrary library, IMediaRef mediaItemId)
        {
            IMediaItem item;
            return library.TryResolve(mediaItemId, out item) ? item : null;
        }
    }
}
