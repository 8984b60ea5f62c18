/*
 * Disposable cache that returns the thumbnail for a given media reference.
 */
namespace Torrora.Media
{
    public interface IThumbnailCache : System.IDisposable
    {
        IThumbnail this[IMediaRef id] { get; }
    }
}
