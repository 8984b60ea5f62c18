/*
 * Device update kinds: five base values plus four aliases that reuse them, so Connected equals
 * TransportAdded (0) and a switch cannot tell them apart.
 */
namespace CalneVio.Services.Device.Events
{
    internal enum DeviceUpdateEventType
    {
        TransportAdded = 0,
        TransportRemoved = 1,
        SoftwareUpdated = 2,
        SystemSoftwareUpdated = 3,
        DeviceReset = 4,
        // Names the device manager (CalneVio.Services.DeviceManager) uses.
        Connected = TransportAdded,
        TransportChange = TransportRemoved,
        InternalSoftwareUpdated = SoftwareUpdated,
        InternalSoftwareUpdateStateUpdated = SystemSoftwareUpdated
    }

}
