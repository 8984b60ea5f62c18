/*
 * Declares a composite presentation event named TracksDiscoveredEvent with a VoidType payload.
 */
using Microsoft.Practices.Composite.Presentation.Events;
using CalneVio.Common.Events;
namespace Torrora.Media.CommandRunner.SyncEvents
{
    public class TracksDiscoveredEvent : CompositePresentationEvent<VoidType> { }
}
