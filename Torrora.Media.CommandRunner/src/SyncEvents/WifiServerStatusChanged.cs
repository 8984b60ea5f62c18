/*
 * Declares a composite presentation event named WifiServerStatusChanged that carries a
 * WifiServerStatus payload.
 */
using Microsoft.Practices.Composite.Presentation.Events;
using Torrora.Media.MobileMediaSync;
namespace Torrora.Media.CommandRunner.SyncEvents
{
    public class WifiServerStatusChanged : CompositePresentationEvent<WifiServerStatus> { }
}
