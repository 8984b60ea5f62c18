using System;
using System.Collections.Generic;

using CalneVio.Services.Logging;
using CalneVio.Services.Device;


namespace CalneVio.Services.QNXDevice
{
    /// <remarks>
    /// This is the implementation for the IDeviceNetworkAddresses.
    /// </remarks>
    internal class DeviceNetworkAddressesImpl : IDeviceNetworkAddresses
    {
        #region Data Members
        private List<IDeviceNetworkAddress> m_addresses;
        #endregion

        #region Public Methods
        //  Summary
        //		GetEnumerator
        //
        //  Parameters
        //		NONE
        //  Return Value
        //		Return an enumerator (pointing before the first element) over the list
        //		of device network addresses.
        public virtual IEnumerator<IDeviceNetworkAddress> GetEnumerator()
        {
            // Hands out the list's own enumerator, so changing m_addresses while enumerating
            // throws.
            return (IEnumerator<IDeviceNetworkAddress>)m_addresses.GetEnumerator();
        }

        //	Summary
        //		GetAddress
        //
        //	Parameters
        //		iface
        //			The network interface type to get.
        //		type
        //			The address type to get.
        //	Return Value
        //		Returns an IDeviceNetworkAddress based on the network interface type
        //		and the address type.
        public virtual IDeviceNetworkAddress GetAddress(DeviceNetworkAddress.Interface iface, DeviceNetworkAddress.Type type)
        {
            // Linear scan; the first match in list order wins if several addresses share an
            // interface and type.
            foreach (IDeviceNetworkAddress addr in m_addresses)
            {
                if ((addr.Type == type) && (addr.Interface == iface))
                {
                    return (addr);
                }
            }
            // Null, not an exception, when no address matches, so callers must check for it.
            return (null);
        }

        //	Summary
        //		HasInterface
        //
        //	Parameters
        //		iface
        //			The device network interface to search for.
        //	Return Value
        //		Returns true if there is at least one device network address associated
        //		with the network interface type, false otherwise.
        public virtual bool HasInterface(DeviceNetworkAddress.Interface iface)
        {
            // True as soon as any address has this interface, whatever its type.
            foreach (IDeviceNetworkAddress addr in m_addresses)
            {
                if (addr.Interface == iface)
                {
                    return (true);
                }
            }
            return (false);
        }
        #endregion

        #region Public Properties
        //	Summary
        //		Count
        //
        //	Parameters
        //		NONE
        //	Return Value
        //		Returns the number of items in the list.
        public virtual int Count
        {
            get
            {
                return (m_addresses.Count);
            }
        }
        #endregion

        #region IEnumerable Members
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator forwards to the generic one so both walk the same list.
            return (this.GetEnumerator());
        }
        #endregion
    }
}
