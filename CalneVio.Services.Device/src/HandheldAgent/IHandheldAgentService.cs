namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// The interface for HandheldAgentService.
    /// </summary>
    public interface IHandheldAgentService
    {
        /// <summary>
        /// Gets the device software status.
        /// </summary>
        /// <param name="type">the load type</param>
        /// <returns>the device software state</returns>
        IDeviceSoftware GetDeviceSoftware(HandheldAgentLoadType type);

        /// <summary>
        /// Gets the device hardware status.
        /// </summary>
        /// <param name="type">the load type</param>
        /// <returns>the device hardware state</returns>
        IDeviceHardware GetDeviceHardware(HandheldAgentLoadType type);

        /// <summary>
        /// Gets the device os component versions.
        /// </summary>
        /// <param name="type">the load type</param>
        /// <returns>the device module state</returns>
        IDeviceModules GetDeviceModules(HandheldAgentLoadType type);

        /// <summary>
        /// Gets the device app loader group info.
        /// </summary>
        /// <param name="type">the load type</param>
        /// <returns>the device alx group state</returns>
        IDeviceALXGroups GetDeviceALXGroups(HandheldAgentLoadType type);

        /// <summary>
        /// Gets the device capabilities info.
        /// </summary>
        /// <param name="type">the load type</param>
        /// <returns>the device capabilities state</returns>
        IDeviceCapabilities GetDeviceCapabilities(HandheldAgentLoadType type);

        /// <summary>
        /// Gets the device's memory, battery, radio and other status.
        /// </summary>
        /// <param name="type">the load type</param>
        /// <returns>the device status state</returns>
        IDeviceStatus GetDeviceStatus(HandheldAgentLoadType type);

        /// <summary>
        /// Gets the device service books.
        /// </summary>
        /// <param name="type">the load type</param>
        /// <returns>the device servicebook state</returns>
        IDeviceServiceBooks GetDeviceServiceBooks(HandheldAgentLoadType type);

        /// <summary>
        /// Gets the device radio status.
        /// </summary>
        /// <param name="type">the load type</param>
        /// <returns>the device radio state</returns>
        IDeviceRadio GetDeviceRadioInformation(HandheldAgentLoadType type);

        /// <summary>
        /// Gets the device security perimeter.
        /// </summary>
        /// <param name="type">the load type</param>
        /// <returns>the device perimeter state</returns>
        IDevicePerimeters GetDevicePerimeters(HandheldAgentLoadType type);

        /// <summary>
        /// The status, read with the load type the service was obtained with (IDevice.GetHandheldAgentService(token, type)).
        /// </summary>
        IDeviceStatus GetDeviceStatus();
    }

    /// <summary>
    /// Load types for cached and current states.
    /// </summary>
    public enum HandheldAgentLoadType
    {
        /// <summary>
        /// Cached returns the last state read and does not query the device. It can therefore be
        /// stale after the device changes.
        /// </summary>
        Cached,
        /// <summary>
        /// Current asks the device for fresh state, which needs a working connection.
        /// </summary>
        Current,
        /// <summary>
        /// CachedOrCurrent uses the cached state when one exists and otherwise reads the current
        /// state.
        /// </summary>
        CachedOrCurrent,
        // Names the callers use.
        HAL_END_USER,
        DeviceApplicationLoad,
        Internal,
        ServiceBooksOnly,
        Software,
        CachedOnly = Cached,
        Full = Current
    }
}
