using System;

namespace CalneVio.SoftwareUpdates.Model
{
    /// <summary>
    /// What changed in a device's software management model (DeviceSoftwareManagerModel.NewInformationAvailable).
    /// </summary>
    public class DeviceSoftwareManagementEventArgs : EventArgs
    {
        public DeviceSoftwareManagementEventArgs(DeviceSoftwareManagerModel device, SoftwareManagementEventType eventType)
        {
            Device = device;
            EventType = eventType;
        }

        /// <summary>The model that raised the event.</summary>
        public DeviceSoftwareManagerModel Device { get; private set; }

        public SoftwareManagementEventType EventType { get; private set; }
    }
}
