/*
 * Wraps a peer record as a cached device with no live connection: the constructor copies the
 * peer's identifiers and name into the base fields, and the agent-service accessor always refuses
 * with a not-connected error.
 */
namespace CalneVio.Services.DeviceManager
{
    using CalneVio.Services.Device;
    using CalneVio.Services.Device.Interfaces;
    using System;
    using Interop.PeerManagerLib;
    using CalneVio.Services.Device.HandheldAgent;

    /// <summary>
    /// This class handles the abstract representation of a peer device.
    /// </summary>
    internal class VirtualPeerDevice : CachedDeviceInternal
    {
        public VirtualPeerDevice(IPeerDevice peerDevice) 
            : base(null, null)
        {
            this.Uid = string.Format("[VirtualsPeerDevice:{0}]", peerDevice.pin);
            this.HardwareId = (uint)peerDevice.HardwareId;
            this.sPin = peerDevice.pin;
            // The pin text is parsed as hexadecimal, so "1A" gives 26; non-hex text makes Convert
            // throw and construction fails.
            this.Pin = Convert.ToUInt32(peerDevice.pin, 16);
            this.UpdateDeviceCharacteristics();
            // An OS type still Unknown after the characteristics update is replaced with OtherOS.
            if (this.OsType == DeviceOsType.Unknown)
            {
                this.OsType = DeviceOsType.OtherOS;
            }

            // A null or empty friendly name keeps the existing DeviceName.
            if (!String.IsNullOrEmpty(peerDevice.FriendlyName))
            {
                this.DeviceName = peerDevice.FriendlyName;
            }
        }

        /// <summary>
        /// This hides the base member with new, so callers holding a base-typed reference reach the
        /// base implementation instead.
        /// </summary>
        public new IHandheldAgentService HandheldAgentService(IDeviceServiceValidator serviceValidator)
        {
            throw new DeviceConnectionException("Device not connected", DeviceConnectionErrorCode.NotConnected);
        }
    }
}
