/*
 * Declares the payloads and Composite Application Library event types that announce device
 * changes: content protection switching, device-monitor initialisation, device attach and detach,
 * device updates, and mass-storage volume changes. Each event subclasses
 * CompositePresentationEvent with its payload type, so subscribers receive that payload when it is
 * published through an event aggregator. Payload fields are readonly and are set only by the
 * internal constructors.
 */
using Microsoft.Practices.Composite.Events;

// for WPF
using Microsoft.Practices.Composite.Presentation.Events;

namespace CalneVio.Services.Device.Events
{
    class DeviceContentProtectionEventData
    {
        /// <summary>
        /// Typed as object, so a subscriber must cast it to use the publishing service.
        /// </summary>
        public readonly object service;
        public readonly bool enabled;

        internal DeviceContentProtectionEventData(object service, bool enabled)
        {
            this.service = service;
            this.enabled = enabled;
        }
    }

    /// <summary>
    /// Device content protection event.
    /// </summary>
    class DeviceContentProtectionEvent : CompositePresentationEvent<DeviceContentProtectionEventData>
    {
    }

    /// <summary>
    /// Device monitor initialization complete event.
    /// </summary>
    class DeviceMonitorInitializedEvent : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// Device attached event.
    /// </summary>
    class DeviceAttachedEvent : CompositePresentationEvent<IDeviceInternal>
    {
    }

    /// <summary>
    /// Device detached event.
    /// </summary>
    class DeviceDetachedEvent : CompositePresentationEvent<IDeviceInternal>
    {
    }

    /// <summary>
    /// Device update event data.
    /// </summary>
    public class DeviceUpdateEventData
    {
        /// <summary>
        /// The fields are internal, so code outside this assembly can receive this public payload
        /// but cannot read its contents.
        /// </summary>
        internal readonly IDeviceInternal device;
        internal readonly DeviceUpdateEventType updateEvent;
        internal readonly TransportType transportType;

        internal DeviceUpdateEventData(IDeviceInternal device, DeviceUpdateEventType eventType, TransportType transport)
        {
            this.device = device;
            this.updateEvent = eventType;
            this.transportType = transport;
        }

        /// <summary>
        /// Used when no transport applies; the transport is set to TRANSPORT_TYPE_NONE so
        /// subscribers can test for it.
        /// </summary>
        internal DeviceUpdateEventData(IDeviceInternal device, DeviceUpdateEventType eventType)
        {
            this.device = device;
            this.updateEvent = eventType;
            this.transportType = TransportType.TRANSPORT_TYPE_NONE;
        }

    }

    /// <summary>
    /// Device update event.
    /// </summary>
    class DeviceUpdateEvent : CompositePresentationEvent<DeviceUpdateEventData>
    {
    }

    /// <summary>
    /// Device volume event data.
    /// </summary>
    class DeviceVolumeEventData
    {
        internal readonly IDeviceInternal device;
        internal readonly DeviceVolumeEventType volumeEvent;
        internal readonly CalneVio.Services.Device.Storage.IMassStorageVolume volume;

        /// <summary>
        /// The constructor parameter order (device, volume, event type) differs from the field
        /// declaration order.
        /// </summary>
        internal DeviceVolumeEventData(IDeviceInternal device, CalneVio.Services.Device.Storage.IMassStorageVolume volume, DeviceVolumeEventType eventType)
        {
            this.device = device;
            this.volume = volume;
            this.volumeEvent = eventType;
        }

    }

    /// <summary>
    /// Device volume event.
    /// </summary>
    class DeviceVolumeEvent : CompositePresentationEvent<DeviceVolumeEventData>
    {
    }
}
