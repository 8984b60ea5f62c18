using System;
using CalneVio.Services.Common;

namespace CalneVio.Services.Device.DeviceReboot
{
    /// <summary>
    /// Interface for the reboot control.
    /// </summary>
    public interface IDeviceRebootService : IDisposable
    {
        /// <summary>
        /// Returns true if the service participated in a reboot, false otherwise
        /// </summary>
        bool IsRebootInitiated { get; }

        /// <summary>
        /// Waits for the device to reset. Called after the reboot request has been sent.
        /// </summary>
        /// <param name="rebootHandler">Called with progress updates while waiting for the device to reboot.</param>
        bool WaitForDeviceReboot(HandleProgressDelegate<IRebootProgressInformation> rebootHandler);
    }
    
    public interface IRebootProgressInformation : IProgressInformation
    {
        /// <summary>
        /// Estimated time left before the device is expected back.
        /// </summary>
        TimeSpan TimeRemaining { get; }
    }
}
