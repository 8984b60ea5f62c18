/*
 * Declares a composite presentation event named SourceLoadedEvent that carries a MediaSource
 * payload.
 */
using Microsoft.Practices.Composite.Presentation.Events;

namespace Torrora.Media.CommandRunner.SyncEvents
{
    public class SourceLoadedEvent : CompositePresentationEvent<MediaSource> { }
}
