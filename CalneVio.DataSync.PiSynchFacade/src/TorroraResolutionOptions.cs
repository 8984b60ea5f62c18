/*
 * Conflict resolution choices as four numeric values, each also reachable through the alias names
 * the organizer uses.
 */
using iAnywhere.SyncApi.SyncActions;

namespace CalneVio.DataSync.PiSynchFacade
{ 
    public enum TorroraResolutionOptions
    {
        CopyBoth = 0,
        ExcludeFromSync = 1,
        DeviceWins = 2,
        DesktopWins = 3,

        // Names the organizer uses.
        Identical = CopyBoth, Ignore = ExcludeFromSync, AskPerConflict = DeviceWins, AskForDesktopPerConflict = DesktopWins
    };
}
