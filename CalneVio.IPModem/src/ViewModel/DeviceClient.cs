using CalneVio.Services.Device;

namespace CalneVio.IPModem.ViewModel
{
    /// <summary>
    /// The IP modem's claim on the device while it connects.
    /// </summary>
    internal class DeviceClient : DefaultDeviceClient
    {
        public DeviceClient()
        {
            Name = "IPModem";
            Status = "Connecting";
        }
    }
}
