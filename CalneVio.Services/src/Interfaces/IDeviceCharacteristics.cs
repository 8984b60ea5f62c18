/*
 * Looks up a DeviceFormFactor from an hwid value and an optional variant.
 */
namespace CalneVio.Services.Interfaces
{
    using CalneVio.Services.Device;

    public interface IDeviceCharacteristics
    {
        DeviceFormFactor GetFormfactor(uint hwid, uint? variant);
    }
}
