/*
 * Holds the details of a device attribute change as a read-only event payload, with every property
 * set once by a constructor. One constructor records a plain attribute change. The other unpacks a
 * storage-volume event and always reports the changed attribute as StorageVolumes.
 */
using CalneVio.Services.Device;
using CalneVio.Services.Device.Events;
using CalneVio.Services.Device.Storage;

namespace CalneVio.Services.DeviceManager
{
    internal class DeviceAttributeChangedEventData : IDeviceAttributeChangedEventData
    {
        #region Public Properties
        public IDevice Device { get; private set; }
        public DeviceAttributeChangeItem ChangedAttribute { get; private set; }
        public DeviceVolumeEventType VolumeChangeDetail { get; private set; }
        public IMassStorageVolume Volume { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// On this path Volume stays null and VolumeChangeDetail keeps its default value.
        /// </summary>
        public DeviceAttributeChangedEventData( IDevice device, DeviceAttributeChangeItem attr )
        {
            Device = device;
            ChangedAttribute = attr;
        }

        public DeviceAttributeChangedEventData( IDevice device, DeviceVolumeEventData volumeeventdata )
        {
            Device = device;
            Volume = volumeeventdata.volume;
            VolumeChangeDetail = volumeeventdata.volumeEvent;
            ChangedAttribute = DeviceAttributeChangeItem.StorageVolumes;
        }
        #endregion
    }
}
