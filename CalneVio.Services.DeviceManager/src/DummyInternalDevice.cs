/*
 * A placeholder device built from a real IDeviceInternal, keeping only its Uid (wrapped) and its
 * HardwareId.
 */
using CalneVio.Services.Device;
using CalneVio.Services.Device.HandheldAgent;

namespace CalneVio.Services.DeviceManager
{
    internal class DummyInternalDevice : CachedDeviceInternal
    {
        public DummyInternalDevice(IDeviceInternal sourceDevice)
            : base(null,null)
        {
            // For example, a source Uid of "A1" gives "[DUMMYDEVICE:A1]".
            Uid = string.Format("[DUMMYDEVICE:{0}]", sourceDevice.Uid);
            HardwareId = sourceDevice.HardwareId;
        }

        /// <summary>
        /// Always throws a NotConnected DeviceConnectionException and ignores the validator.
        /// </summary>
        public IHandheldAgentService HandheldAgentService(IDeviceServiceValidator serviceValidator)
        {
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.NotConnected);
        }
    }
}
