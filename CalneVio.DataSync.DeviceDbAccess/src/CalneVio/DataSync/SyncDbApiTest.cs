/*
 * Declares an empty class whose constructor takes no arguments and does nothing.
 */
using CalneVio.Services.Device.DatabaseAPI;
using CalneVio.Services.Device.Interfaces;

namespace CalneVio.DataSync
{
    public class SyncDbApiTest 
    {
        public SyncDbApiTest() { }
    };
}
