/*
 * Serves device queries only from two objects handed in at construction, without contacting a
 * device. Hardware and software lookups return those objects whatever load type is asked for.
 * Every other lookup throws DeviceConnectionException with NotConnected, so callers can treat
 * missing data the same way they treat an unplugged device.
 */
using CalneVio.Services.Device;
using CalneVio.Services.Device.FileSystem;
using CalneVio.Services.Device.HandheldAgent;

namespace CalneVio.Services.DeviceManager
{
    public class CachedHandheldAgent : IHandheldAgentService
    {
        /// <summary>
        /// Both fields are set once in the constructor and never reassigned in this class.
        /// </summary>
        private CachedDeviceHardware _deviceHardwareImpl;
        private CachedDeviceSoftware _deviceSoftware;

        /// <summary>
        /// Takes software first, then hardware, and stores each reference as given with no null
        /// check, so a null argument is later returned from the matching getter.
        /// </summary>
        public CachedHandheldAgent(CachedDeviceSoftware deviceSoftware, CachedDeviceHardware devicehardware)
        {
            _deviceHardwareImpl = devicehardware;
            _deviceSoftware = deviceSoftware;
        }

        /// <summary>
        /// The load type is ignored; the cached object is always returned as it is, even if null.
        /// </summary>
        public IDeviceHardware GetDeviceHardware(HandheldAgentLoadType type)
        {
            return _deviceHardwareImpl;
        }

        /// <summary>
        /// Like GetDeviceHardware, ignores the load type and returns the stored object, which may
        /// be null.
        /// </summary>
        public IDeviceSoftware GetDeviceSoftware(HandheldAgentLoadType type)
        {
            return _deviceSoftware;
        }

        /// <summary>
        /// Group, book, capability, module, status, radio and perimeter data are not cached, so
        /// asking for them fails the same way a disconnected device would.
        /// </summary>
        public IDeviceALXGroups GetDeviceALXGroups(HandheldAgentLoadType type)
        {
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.NotConnected);
        }

        public IDeviceServiceBooks GetDeviceServiceBooks(HandheldAgentLoadType type)
        {
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.NotConnected);
        }

        public IDeviceCapabilities GetDeviceCapabilities(HandheldAgentLoadType type)
        {
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.NotConnected);
        }

        public IDeviceModules GetDeviceModules(HandheldAgentLoadType type)
        {
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.NotConnected);
        }

        public IDeviceStatus GetDeviceStatus(HandheldAgentLoadType type)
        {
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.NotConnected);
        }

        public IDeviceRadio GetDeviceRadioInformation(HandheldAgentLoadType type)
        {
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.NotConnected);
        }

        /// <summary>
        /// Forwards with CachedOnly to the overload above, which throws NotConnected, so this form
        /// throws too.
        /// </summary>
        public IDeviceStatus GetDeviceStatus()
        {
            return GetDeviceStatus(HandheldAgentLoadType.CachedOnly);
        }

        public IDevicePerimeters GetDevicePerimeters(HandheldAgentLoadType type)
        {
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.NotConnected);
        }
    }
}
