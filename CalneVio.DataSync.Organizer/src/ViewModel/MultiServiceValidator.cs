/*
 * Declares an empty internal class with no members, state or behavior.
 */
using CalneVio.Services.Configuration;
using CalneVio.Services.DeviceManager;
using    CalneVio.Services.Logging;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    internal class MultiServiceValidator
    {
    }
}
