/*
 * Gives access to an associated media item through its SupportingItem property.
 */
namespace Torrora.Media
{
    public interface ISupportingItem
    {
        IMediaItem SupportingItem { get; }
    }
}
