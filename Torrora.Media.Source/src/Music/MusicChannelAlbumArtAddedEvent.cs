/*
 * Prism event type carrying AlbumArtAddedEventArgs to subscribers; adds no members.
 */
using Microsoft.Practices.Prism.Events;

namespace Torrora.Media.Source.Music
{
    public class MusicChannelAlbumArtAddedEvent : CompositePresentationEvent<AlbumArtAddedEventArgs>
    {
    }
}
