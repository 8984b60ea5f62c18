using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using CalneVio.Services.Device;
using CalneVio.Services.Interfaces;

namespace CalneVio.Services.DeviceManager
{
    /// <summary>
    /// Distinct optional device capabilities managed by the Device Manager.
    /// </summary>
    public enum DeviceManagerCapability : int
    {
        /// <summary>
        /// Bluetooth communications. Supported on 4.5 and higher.
        /// </summary>
        Bluetooth = 1000,

        BluetoothConnectivity = Bluetooth,
    }

    /// <summary>
    /// DeviceManager Library Interface
    /// </summary>
    public interface IDeviceManager : INotifyPropertyChanged, IDevicePasswordProvider
    {
        /// <summary>
        /// Known device.  This is the list of devices the device manager is aware of.
        /// </summary>
        IEnumerable<IDevice> KnownDevices { get; }

        /// <summary>
        /// Find a device from the set of known devices.
        /// </summary>
        /// <param name="pin">PIN</param>
        /// <returns>Returns a device object or null if the device is not known.</returns>
        IDevice FindDevice(uint pin);

        /// <summary>
        /// Current device.
        /// Returns the current selected device.
        /// Set the current selected device.
        /// </summary>
        IDevice CurrentDevice { get; set; }

        /// <summary>
        /// Sets the current device to the desired device object.
        /// </summary>
        /// <param name="device">Desired device.</param>
        void SetCurrentDevice(IDevice device);

        /// <summary>
        /// Start the Device Manager's background processing.
        /// </summary>
        /// <param name="hWnd">Window handle to use while processing device changes.</param>
        void Start(IntPtr hWnd);

        /// <summary>
        /// Stop the Device Managers background processing.
        /// </summary>
        void Stop();

        /// <summary>
        /// Registeres a client.  
        /// Registered clients will participate in the login process required for device access.
        /// </summary>
        /// <param name="client">Registering client.</param>
        /// <param name="priority">
        /// Defines the client's position in the login process.
        /// Lower numbered clients will login first.
        /// Clients registered with the same priority will be login in order.
        /// </param>
        /// <param name="onDeviceAcquired">Delegate to be called when the device is acquired.</param>
        void RegisterDeviceLoginHandler(IDeviceClient client, int priority, TransportType transport, DeviceAcquiredCompleteDelegate onDeviceAcquired);

        /// <summary>
        /// Update the device manager device model characteristics
        /// </summary>
        void UpdateDeviceCharacteristics();

        /// <summary>
        /// Indicates if a DeviceManager capability is supported on the current platform.
        /// </summary>
        /// <param name="capability">DeviceMonitorCapability query mask.</param>
        /// <returns>Supported state</returns>
        bool IsCapabilitySupported(DeviceManagerCapability capability);

        /// <summary>
        /// Get current device manager capability setting.
        /// </summary>
        /// <param name="capability">DeviceStatusCapability</param>
        /// <returns>Current device status capability setting.</returns>
        bool GetCapabilityEnabled(DeviceManagerCapability capability);

        /// <summary>
        /// Set device manager capability setting.
        /// </summary>
        /// <param name="capability">DeviceStatusCapability</param>
        /// <param name="enable">True to enable capability.</param>
        bool SetCapabilityEnabled(DeviceManagerCapability capability, bool enable);

        /// <summary>
        /// Queries platform to allow capability settings to be configured.
        /// </summary>
        /// <param name="capability">DeviceManager Capability to configure.</param>
        /// <param name="hWnd">Window handle.</param>
        bool ConfigureCapability(DeviceManagerCapability capability, IntPtr hWnd);

        /// <summary>
        /// Indicate if the necessary software clients/server for media sync are installed
        /// </summary>
        bool AreMediaServerClientsAvailable { get; }

        /// <summary>
        /// An event that the client can use to be notified whenever the characteristics
        /// of supported devices change
        /// </summary>
        event EventHandler DeviceCharacteristicsUpdated;

        /// <summary>
        /// Forgets the device
        /// </summary>
        /// <param name="device">The device manager device object to forget</param>
        void ForgetDevice(IDevice device);
    }
}
