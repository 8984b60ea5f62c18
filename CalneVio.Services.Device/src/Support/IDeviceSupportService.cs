using CalneVio.Services.Common;

namespace CalneVio.Services.Device.Support
{
    /// <summary>
    /// Device Support task ids.
    /// </summary>
    public enum DeviceSupportTask
    {
        /// <summary>
        /// The values are implicit, starting from zero, and name the step shown in
        /// IDeviceSupportProgress.Operation.
        /// </summary>
        DeviceReport,
        ScreenShot,
        EventLog,
        DeviceInformation,
        DeviceModules,
        DumpDeviceFileSystem,
        /// <summary>
        /// ResetToFactory wipes the device. Its progress is reported through the same delegate as
        /// the report tasks.
        /// </summary>
        ResetToFactory,
        /// <summary>
        /// ConnectToDevice and WaitForDevice are steps inside other tasks rather than tasks
        /// requested on their own. Progress can show them while a report or reset is running.
        /// </summary>
        ConnectToDevice,
        WaitForDevice,
        // Names the callers use.
        SupportStart,
        Restart,
        Idle,
        Loading,
        Verifying,
        Erasing,
        Writing,
        Complete,
        Screenshot = ScreenShot,
        Eventlog = EventLog,
        ModuleList = DeviceModules,
        Information = DeviceInformation,
        FileSystem = DumpDeviceFileSystem,
        Restarting = Restart
    }

    /// <summary>
    /// IDeviceSupportProgress interfacec.
    /// </summary>
    public interface IDeviceSupportProgress : IProgressInformation
    {
        /// <summary>
        /// Gets the operation.
        /// </summary>
        DeviceSupportTask Operation { get; }
    }

    /// <summary>
    /// The interface for the device support service.
    /// </summary>
    public interface IDeviceSupportService
    {
        /// <summary>
        /// Extracts a device report.
        /// </summary>
        /// <param name="directory">the target directory for report</param>
        /// <param name="progress">the progress callback</param>
        void DeviceReport(string directory, HandleProgressDelegate progress);

        /// <summary>
        /// Dumps the device file system.
        /// </summary>
        /// <param name="filename">the filename to dump</param>
        /// <param name="progress">the progress callback</param>
        void DumpDeviceFileSystem(string filename, HandleProgressDelegate progress);

        /// <summary>
        /// Resets the device to factory settings.
        /// </summary>
        /// <param name="progress">the progress callback</param>
        void ResetToFactory(HandleProgressDelegate progress);

        /// <summary>
        /// Enable or disable the device radio.
        /// </summary>
        /// <param name="enable">enable or disable radio operations</param>
        void EnableRadio(bool enable);

        /// <summary>
        /// Enables or disables debug mode on the device.
        /// </summary>
        /// <param name="enable">whether or not to enable debug mode</param>
        void EnableDebugMode(bool enable);
    }
}
