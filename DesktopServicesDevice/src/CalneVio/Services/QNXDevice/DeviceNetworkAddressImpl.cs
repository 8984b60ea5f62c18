using System;

using CalneVio.Services.Logging;
using CalneVio.Services.Device;


namespace CalneVio.Services.QNXDevice
{
    /// <remarks>
    /// This is an implementation class for IDeviceNetworkAddress.  It is simply a herald
    /// around the native IDeviceNetworkAddress*.
    /// </remarks>
    internal partial class DeviceNetworkAddressImpl : IDeviceNetworkAddress
    {
        #region Data Members
        /// <summary>
        /// Native pointer held by this wrapper; the members read in ToString come from it.
        /// </summary>
        private unsafe desktop_device_connection.IDeviceNetworkAddress* m_address;
        #endregion

        #region Public Methods
        //  Summary
        //		ToString
        //
        //  Parameters
        //		NONE
        //  Return Value
        //		Returns the Device Network Address in the form
        //		"[NetworkInterfaceTransport] interface type transport address" -- interface is not
        //		required.
        public override string ToString()
        {
            // Builds the text from the Interface, Type, Transport, IpAddress and IsValid members
            // rather than from the native pointer directly.
            return (string.Format("[Address] Interface: {0} Type: {1} Transport: {2} Address: {3} Valid: {4}",
                this.Interface, this.Type, this.Transport, this.IpAddress, this.IsValid));
        }
        #endregion
    }
}
