namespace CalneVio.Services.Interfaces
{
    /// <summary>
    /// The desktop's device controller (the Shell's MyGallaViaViewModel), as the wizards of the Shell and the feature
    /// modules (CalneVio.BackupRestore, CalneVio.Services.BesIntegration) use it: a wizard acquires control, logs devices in and out, and releases control with the
    /// device that should become current. Devices are passed as object (an IDevice).
    /// </summary>
    public interface IDesktopDeviceManagement
    {
        void AcquireDeviceManagementControl();

        void ReleaseDeviceManagementControl(object newActiveDevice);

        void DeviceLogin(object device);

        void DeviceLogout(object device);

        void SetDesktopCurrentDevice(object device);
    }
}
