/*
 * Contract for looking up model characteristics by hardware id and for filling a device's software
 * characteristics.
 */
using CalneVio.Services.Device;

namespace CalneVio.Services.DeviceManager.Characteristics
{
    /// <summary>
    /// Contract for acquiring Device Characteristics.
    /// </summary>
    internal interface IModelCharacteristicsManager
    {
        bool LoadedFromXmlResourceFile { get; }

        /// <summary>
        /// The variant is nullable, so callers may search by hardware id alone.
        /// </summary>
        ModelCharacteristics FindByHardwareId(uint hwid, uint? variant);

        bool GetSoftwareCharacteristics(IDevice device);
    }
}
