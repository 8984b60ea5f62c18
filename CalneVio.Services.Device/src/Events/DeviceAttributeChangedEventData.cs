using CalneVio.Services.Device.Storage;

namespace CalneVio.Services.Device.Events
{
    /// <summary>
    /// Represents the type of device attribute that changed.
    /// </summary>
    public enum DeviceAttributeChangeItem
    {
        /// <summary>
        /// Of these members, only Volume makes VolumeChangeDetail meaningful. For the other values,
        /// the detail field holds whatever default the implementation leaves.
        /// </summary>
        Transport,
        Volume,
        Online,
        /// <summary>
        /// The values are implicit, running 0 to 3 in declaration order, so appending is the only
        /// change that keeps existing numbers.
        /// </summary>
        Characteristics,
        // Names the callers use.
        BatteryLevelChanged,
        PropertyManager,
        IsBackupRestoreDisallowed,
        IsComputerAccessDisallowed,
        IsOnline = Online,
        ONLINE = Online,
        DeviceOnLine = Online,
        Connected = Online,
        ConnectStatus = Online,
        ConnectionStatus = Online,
        State = Online,
        DesktopPresence = Online,
        TransportAvailable = Transport,
        TransportStatus = Transport,
        ConnectivityChanged = Transport,
        StorageVolumes = Volume,
        MountVolumeAttribute = Volume,
        Features = Characteristics
    }

    /// <summary>
    /// Represents the type of volume device event this is.
    /// </summary>
    public enum DeviceVolumeEventType
    {
        /// <summary>
        /// VolumeChangeDetail is only read when ChangedAttribute is Volume. VolumeArrived is zero,
        /// so it is also what an unset detail reads as.
        /// </summary>
        VolumeArrived,
        VolumeRemoved,
        /// <summary>
        /// The Media events differ from the Volume events: they refer to a media card being mounted
        /// or removed on a volume, not to the volume itself coming or going.
        /// </summary>
        MediaMounted,
        MediaRemoved,
        // Names the callers use.
        VolumeAdded = VolumeArrived,
        MountSuccess = VolumeArrived
    }

    /// <summary>
    /// The interface for the device driver event data.
    /// Used for volume arrived / removed as well as media card mounted / unmounted events.
    /// </summary>
    public interface IDeviceAttributeChangedEventData
    {
        /// <summary>
        /// Gets the device who this event relates to.
        /// </summary>
        IDevice Device { get; }

        /// <summary>
        /// Gets what attribute changed on the device.
        /// </summary>
        DeviceAttributeChangeItem ChangedAttribute { get; }

        /// <summary>
        /// Gets what the volume change detail is.
        /// (value of this attribute is only relevant if ChangedAttribute.Volume).
        /// </summary>
        DeviceVolumeEventType VolumeChangeDetail { get; }

        /// <summary>
        /// Gets the volume the event is for.
        /// </summary>
        IMassStorageVolume Volume { get; }
    }
}
