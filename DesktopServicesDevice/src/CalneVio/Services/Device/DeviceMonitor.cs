/*
 * Defines the contract for a device monitor: StartMonitor takes a window handle and a
 * characteristics provider, StopMonitor ends monitoring, and Devices exposes the current device
 * list. Capabilities, where Bluetooth is the only one, can be queried, enabled, configured against
 * a window and described per device.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CalneVio.Services.Device
{
    public enum DeviceMonitorErrorCode
    {
        None = 0,
        CapabilityNotSupported = 1,
        Error = 2
    }

    public enum DeviceMonitorCapability
    {
        Bluetooth
    }

    interface IDeviceMonitorService : IDisposable
    {
        void StartMonitor(IntPtr hWnd, IDeviceInternalCharacteristicsProvider characteristicsProvider);
        void StopMonitor();

        List<IDeviceInternal> Devices
        {
            get;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        bool IsCapabilitySupported(DeviceMonitorCapability capability);
        
        [return: MarshalAs(UnmanagedType.U1)]
        bool GetCapabilityEnabled(DeviceMonitorCapability capability);
        
        /// <summary>
        /// The MarshalAs U1 attributes here pass each bool as a single byte across interop.
        /// </summary>
        void SetCapabilityEnabled(DeviceMonitorCapability capability, [MarshalAs(UnmanagedType.U1)] bool enable);
        
        void ConfigureCapability(DeviceMonitorCapability capability, IntPtr hWnd);

        IDeviceServiceCapabilities GetDeviceServiceCapabilities(IDeviceInternal device);

    }
}
