/*
 * Composite presentation event whose payload is a single bool.
 */
using Microsoft.Practices.Composite.Presentation.Events;

namespace Torrora.Media.Sync {
    public class MediaSyncPolicyChangedEvent : CompositePresentationEvent<bool> {}
}
