namespace CalneVio.SoftwareUpdates.Model {
        
    /// <summary>
    /// The event types a device management may send to the client
    /// </summary>
    [System.Flags]
    public enum SoftwareManagementEventType {

        /// <summary>
        /// Execute for current software version available events.
        /// </summary>
        CurrentSoftwareAvailable = 0x01,

        /// <summary>
        /// Execute for new software version available events.
        /// </summary>
        NewSoftwareAvailable = 0x02,

        /// <summary>
        /// Execute for update check state changes.
        /// </summary>
        UpdateCheckStateInformation = 0x04,

        /// <summary>
        /// Execute if the device is disconnected.
        /// </summary>
        DeviceDisconnected = 0x08,
    }
}
