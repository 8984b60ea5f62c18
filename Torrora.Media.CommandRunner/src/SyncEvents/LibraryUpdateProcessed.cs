/*
 * Declares a composite presentation event named LibraryUpdateProcessed that carries no payload
 * (VoidType).
 */
using Microsoft.Practices.Composite.Presentation.Events;
using CalneVio.Common.Events;
namespace Torrora.Media.CommandRunner.SyncEvents
{
    public class LibraryUpdateProcessed : CompositePresentationEvent<VoidType> { }
}
