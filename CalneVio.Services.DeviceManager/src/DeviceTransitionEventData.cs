/*
 * Holds a read-only pair of devices describing a transition, the original device and the new one,
 * both set once by the constructor.
 */
using CalneVio.Services.Device;

namespace CalneVio.Services.DeviceManager
{
    internal class DeviceTransitionEventData : IDeviceTransitionEventData
    {
        #region Constructors
        public DeviceTransitionEventData( IDevice originalDevice, IDevice newDevice )
        {
            OriginalDevice = originalDevice;
            NewDevice = newDevice;
        }
        #endregion

        #region Public Properties
        public IDevice OriginalDevice { get; private set; }
        public IDevice NewDevice { get; private set; }

        #endregion
    }
}
