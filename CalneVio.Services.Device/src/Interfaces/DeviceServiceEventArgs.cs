/*
 * Event arguments for a device attribute change, carrying the changed item fixed at construction
 * and a volume detail that can be set afterwards.
 */
using System;

namespace CalneVio.Services.Device.Interfaces
{
    /// <summary>
    /// Defines parameters of the DeviceAttributeChanged event.
    /// </summary>
    public class DeviceAttributeChangedEventArgs : EventArgs
    {
        public DeviceAttributeChangedEventArgs(Events.DeviceAttributeChangeItem changeAttribute)
        {
            this.ChangedAttribute = changeAttribute;
        }
        
        public Events.DeviceAttributeChangeItem ChangedAttribute { get; private set; }

        /// <summary>
        /// The constructor does not set this, so it stays VolumesMounted (0) unless assigned.
        /// </summary>
        public VolumeEventType VolumeChangeDetail { get; set; }
    }

    public enum VolumeEventType {
        VolumesMounted,
        VolumesRemoved,
        MediaFailed
    }
}
