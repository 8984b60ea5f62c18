/*
 * Minimal device and scheduler client, used as the identity object when the device manager model
 * registers its login handler; its Status text is settable and it supplies no operation context
 * strings.
 */
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities.Zip;
using CalneVio.Services.Device;
using CalneVio.Services.Common.Scheduler;

namespace CalneVio.DataSync.Organizer.Model
{
    public class PimSyncDeviceClient : IDeviceClient,ISchedulerClient
    {


        public bool LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            return false;
        }

        public string Status { get; set; }

        public string Name
        {
            get { return "PimSyncDeviceClient"; }
        }
    }

}
