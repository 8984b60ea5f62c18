using System;
using System.Collections.Generic;
using CalneVio.Services.Device;
using Torrora.Common.Utilities.Events;

namespace Torrora.Media.Device
{
    public enum DriveSpaceStatusMessage
    {
        /// <summary>
        /// This is the only status, used when reading drive space through Win32 fails.
        /// </summary>
        RefreshSpaceFailure
    }

    public interface IDeviceService : IDisposable
    {
        /// <summary>
        /// Access to the current device being managed. The device will always
        /// exist as a known device, but may not currently be connected.
        /// Only one device can be managed at any given time.
        /// </summary>
        IGallaViaInfo CurrentDevice { get; }

        /// <summary>
        /// Access to known devices. Known devices are ones that have been provisioned at some 
        /// time for use with a library.
        /// </summary>
        IEnumerable<IGallaViaInfo> KnownDevices { get; }

        /// <summary>
        /// Disconnect event. Always occurs after Connected event
        /// </summary>
        event EventHandler DeviceDisconnected;

        /// <summary>
        /// Action after event argument is successfully connected.
        /// </summary>
        event EventHandler DeviceConnected;

        /// <summary>
        /// Failure event
        /// </summary>
        event EventHandler<FailureEventArgs<UsbFailureInfo>> DeviceAcquireFailed;

        /// <summary>
        /// Occurs when the initial device detection logic finishes and we're ready to try to connect to a detected device.
        /// </summary>
        event EventHandler DeviceAcquireStarting;
    }
}
