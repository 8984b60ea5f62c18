namespace CalneVio.Services.Interfaces
{
    using CalneVio.Services.Device;

    /// <summary>
    /// Access control works through an opaque token, so a release must hand back the same object
    /// that the acquire returned.
    /// </summary>
    public interface IDesktopDeviceManager
    {
        /// <summary>
        /// Modules may use this API to help in handling exclusive access to the device. This API is only a request that the DDM pipeline
        /// does not access the device. The DDM pipeline operates independently of any given module, and will continue to
        /// send commands to the device unless its operation is explicitly disabled via this API.
        /// </summary>
        /// <returns>An instance of an implementation of <see cref="IDdmControl"/> that the module can use to control the DDM pipeline's access to the currently connected device.</returns>
        object AcquireDesktopDeviceManagementControl();

        /// <summary>
        /// Releases thre DDM pipeline's access to the currently connected device.
        /// Has no action if supplied token is not equal to token passed to AcquireDesktopDeviceManagement.
        /// </summary>
        /// <param name="token">The DDM Control that was passed to AcquireDesktopDeviceManagement.</param>
        void ReleaseDesktopDeviceManagementControl(object token);

        /// <summary>
        /// Re-establish the pipeline for the unlocked device with current operating mode.
        /// </summary>
        void RequestBrickedDeviceReconnection(IDevice device);
    }
}
