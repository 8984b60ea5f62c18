/*
 * Looks up per-model characteristics by hardware id and optional variant; the result reports how
 * many mass-storage volumes that model has.
 */
using CalneVio.Services.Device.Storage;
using Torrora.Common.Utilities;

namespace CalneVio.Services.Device
{
    interface IDeviceInternalCharacteristicsProvider
    {
        IDeviceInternalCharacteristics FindByHardwareId(uint hardwareId, uint? hardwareVariant);
    }

    interface IDeviceInternalCharacteristics
    {
        int MassStorageVolumeCount
        {
            get;
        }
    }
}
