using System;
using System.Collections.Generic;
using CalneVio.Services.Device;

namespace CalneVio.Services.DeviceManager
{
    /// <summary>
    /// Send and Receive take no arguments and return nothing, so any payload must travel through
    /// implementer state.
    /// </summary>
    public interface IDeviceChannel
    {
        void Send();
    
        void Receive();
    }

    public interface IDeviceTransitionEventData
    {
        IDevice OriginalDevice { get; }
        IDevice NewDevice { get; }
    }

    public interface IDeviceManager
    {
        #region Standard Device Management
        /// <summary>
        /// Devices this manager has seen, as distinct from the single CurrentDevice.
        /// </summary>
        IEnumerable<IDevice> KnownDevices { get; } 

        /// <summary>
        /// The PIN identifies a device; the result for an unknown PIN is left to the
        /// implementation.
        /// </summary>
        IDevice FindDevice(uint pin);
        /// <summary>
        /// Priority orders competing login handlers for the given transport; onDeviceAcquired
        /// reports when acquisition completes.
        /// </summary>
        void RegisterDeviceLoginHandler(IDeviceClient client, int priority, TransportType transport, DeviceAcquiredCompleteDelegate onDeviceAcquired);
        IDevice CurrentDevice { get; }
        void SetCurrentDevice(IDevice device);
        void ForgetDevice(IDevice device);
        /// <summary>
        /// Raised after UpdateDeviceCharacteristics refreshes the characteristics data.
        /// </summary>
        event EventHandler DeviceCharacteristicsUpdated;
        void UpdateDeviceCharacteristics();
        /// <summary>
        /// Takes a native window handle, so Start is expected before other members are used and
        /// Stop when done.
        /// </summary>
        void Start(IntPtr hWnd);
        void Stop();
        #endregion

        #region Capability Management
        bool IsCapabilitySupported(DeviceManagerCapability capability);
        bool GetCapabilityEnabled(DeviceManagerCapability capability);
        /// <summary>
        /// Returns a bool so callers can tell whether the change was applied.
        /// </summary>
        bool SetCapabilityEnabled(DeviceManagerCapability capability, bool enable);
        bool ConfigureCapability(DeviceManagerCapability capability, IntPtr hWnd);
        #endregion

        #region Features for Media Server Interop
        /// <summary>
        /// Returns true if there are media server clients that are available to service client requests.
        /// </summary>
        bool AreMediaServerClientsAvailable { get; }
        #endregion
    }

    public enum DeviceManagerCapability
    {
        Bluetooth,
    }
}
