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

        /// <summary>The device the user has selected; null when none is.</summary>
        IGallaViaInfo SelectedDevice { get; }

        /// <summary>The known devices by PIN.</summary>
        IDictionary<uint, IGallaViaInfo> Devices { get; }

        /// <summary>Disconnects and removes the device with the given PIN.</summary>
        void ForgetDevice(uint pin);

        /// <summary>A device became known.</summary>
        event EventHandler<DeviceStatusEventArgs> DeviceAdded;

        /// <summary>A device was forgotten.</summary>
        event EventHandler<DeviceStatusEventArgs> DeviceRemoved;

        /// <summary>
        /// Disconnect event. Always occurs after Connected event
        /// </summary>
        event EventHandler<DeviceStatusEventArgs> DeviceDisconnected;

        /// <summary>
        /// Action after event argument is successfully connected.
        /// </summary>
        event EventHandler<DeviceStatusEventArgs> DeviceConnected;

        /// <summary>
        /// Failure event
        /// </summary>
        event EventHandler<DeviceStatusEventArgs> DeviceAcquireFailed;

        /// <summary>
        /// Occurs when the initial device detection logic finishes and we're ready to try to connect to a detected device.
        /// </summary>
        event EventHandler DeviceAcquireStarting;
    }
}
