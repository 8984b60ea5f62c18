/*
 * Declares a composite presentation event named UnsupportedDeviceAppVersionFound that carries a
 * string payload.
 */
using Microsoft.Practices.Composite.Presentation.Events;
namespace Torrora.Media.CommandRunner.SyncEvents
{
    public class UnsupportedDeviceAppVersionFound : CompositePresentationEvent<string> { }
}
