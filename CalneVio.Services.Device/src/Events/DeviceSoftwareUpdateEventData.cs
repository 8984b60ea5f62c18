using CalneVio.Services.Device.Storage;

namespace CalneVio.Services.Device.Events
{
    /// <summary>
    /// Only two kinds of update are told apart. Consumers that switch on this enum need a new case
    /// if a member is added.
    /// </summary>
    public enum SoftwareUpdateEvent
    {
        SoftwareUpdated,
        /// <summary>
        /// This member is kept apart from SoftwareUpdated so that listeners can react differently
        /// to a system-level update.
        /// </summary>
        SystemSoftwareUpdated,
        // Names the callers use.
        NotAvailable,
        Available = SoftwareUpdated
    }

    /// <summary>
    /// The interface for DeviceSoftwareUpdateEventData.
    /// </summary>
    public interface IDeviceSoftwareUpdateEventData
    {
        /// <summary>
        /// Gets the device who this event relates to.
        /// </summary>
        IDevice Device { get; }

        /// <summary>
        /// Gets which event this instance relates to.
        /// </summary>
        SoftwareUpdateEvent Event { get; }
    }
}
