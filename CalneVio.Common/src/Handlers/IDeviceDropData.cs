/*
 * Lets dropped data decide whether a drop may run against a given device.
 */
namespace CalneVio.Common.Handlers
{
    using CalneVio.Services.Device;

    public interface IDeviceDropData
    {
        bool CanDropExecute(IDevice device);
    }
}
