/*
 * Holds one static native pointer to the volume auto-mounter controller, starting null.
 */
namespace CalneVio.Services.Device.VolumeAutoMounter
{
    internal partial class VolumeAutoMounterController
    {
        private static unsafe desktop_device_connection.IVolumeAutoMounterController* s_controller = null;
    }
}
