using System;
using System.Collections.Generic;
using System.Linq;

namespace CalneVio.Services.Device
{
    /// <summary>
    /// Holds only the nested enums shared by IDeviceNetworkAddress and IDeviceNetworkAddresses; it
    /// has no members of its own.
    /// </summary>
    public class DeviceNetworkAddress
    {
        /// <summary>
        /// Unknown is the default member, so an address whose transport was never set reads as
        /// Unknown.
        /// </summary>
        public enum Transport
        {
            /// <summary>
            /// Represents unknown transport type
            /// </summary>
            Unknown,

            /// <summary>
            /// Represents USB transport type
            /// </summary>
            Usb,

            /// <summary>
            /// Represents WiFi transport type
            /// </summary>
            Wifi,

            /// <summary>
            /// Represents WAN transport type
            /// </summary>
            Wan
        }

        /// <summary>
        /// Ipv4 is the default member, so an unset address type reads as Ipv4.
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// Represents IPV4 address type
            /// </summary>
            Ipv4,

            /// <summary>
            /// Represents IPV6 address type
            /// </summary>
            Ipv6
        }

        /// <summary>
        /// Rndis is the default member, so an unset interface reads as Rndis.
        /// </summary>
        public enum Interface
        {
            /// <summary>
            /// Represents RNDIS interface
            /// </summary>
            Rndis,

            /// <summary>
            /// Represents VPN tunnel interface
            /// </summary>
            Tunnel
        }
    }

    /// <summary>
    /// Defines an interface which represents a network address of a device
    /// </summary>
    public interface IDeviceNetworkAddress
    {
        /// <summary>
        /// Returns the IP address in the string format.
        /// </summary>
        string IpAddress { get; }

        /// <summary>
        /// Returns the type of the IP address.
        /// </summary>
        DeviceNetworkAddress.Type Type { get; }

        /// <summary>
        /// Returns the interface for this IP address.
        /// </summary>
        DeviceNetworkAddress.Interface Interface { get; }

        /// <summary>
        /// Returns the transport for this IP address.
        /// </summary>
        DeviceNetworkAddress.Transport Transport { get; }

        /// <summary>
        /// Returns true if the IP Address is valid. This is to protect the user in case they access the list when the item is not valid any more.
        /// </summary>
        bool IsValid { get; }
    }

    /// <summary>
    /// Defines an interface which represents a collection of Device_IpAddress objects.
    /// </summary>
    public interface IDeviceNetworkAddresses : IEnumerable<IDeviceNetworkAddress>
    {
        /// <summary>
        /// Returns a network address according the specified criteria.
        /// </summary>
        /// <param name="iface">The network interface type: VPN tunnel, Rndis, ...</param>
        /// <param name="type">The address type: IPV4, IPV6, ...</param>
        /// <returns>An IP address or null if not found.</returns>
        IDeviceNetworkAddress GetAddress(DeviceNetworkAddress.Interface iface, DeviceNetworkAddress.Type type);

        /// <summary>
        /// Retrieves a value indicating whether the current collection has an IP address in the specified interface.
        /// </summary>
        /// <param name="iface">The interface of the IP address to search.</param>
        /// <returns>true if the current collection has an IP address from the specified interface; otherwise, false.</returns>
        bool HasInterface(DeviceNetworkAddress.Interface iface);

        /// <summary>
        /// Retrieves the number of addresses in the current collection.
        /// </summary>
        int Count { get; }
    }
}
