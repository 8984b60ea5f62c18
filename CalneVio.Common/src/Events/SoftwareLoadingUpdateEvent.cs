/*
 * Prism aggregator event whose subscribers receive SoftwareLoadingEventArgs payloads.
 */
using Microsoft.Practices.Prism.Events;

namespace CalneVio.Common.Events
{
    public class SoftwareLoadingUpdateEvent
        : CompositePresentationEvent<SoftwareLoadingEventArgs>
    {
    }
}
