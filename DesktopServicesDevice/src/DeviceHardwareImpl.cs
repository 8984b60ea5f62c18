/*
 * Builds the hardware description of a device from its dynamic-properties XML, read once in the
 * constructor. The IMEI, radio name and board serial number are cached as strings, each replaced
 * by an empty string when its node is absent. The getters return only these cached values. Imei
 * falls back to the board serial number when no IMEI was found.
 */
using System.Xml;
using CalneVio.Services.Device;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.QNXDevice;
using CalneVio.Services.QNXDevice.HttpControlChannel;

internal partial class DeviceHardwareImpl : IDeviceHardware
{
    private QNXDeviceInternal m_device;
    private string m_Imei;
    private string m_RadioName;
    private string m_BoardSerialNumber;

    /// <summary>
    /// Reads hardware identifiers from the device's dynamic properties. Missing values become empty
    /// strings, so these properties are never null.
    /// </summary>
    public DeviceHardwareImpl(QNXDeviceInternal device)
    {
        XmlDocument result = null;
        // The same error string is passed by reference to all three node lookups, and its contents
        // are never checked here.
        string exception_string = null;

        m_device = device;
        result = new XmlDocument();
        exception_string = "";
        // The document is filled once, before any node is read, so later changes on the device are
        // not seen by this instance.
        m_device.GetDynamicProperties(ref result);

        /// Imei
        m_Imei = WebResultParser.getNodeString(result, "Imei", ref exception_string);

        if (m_Imei == null)
        {
            LogService.Logger.InfoFormat("[DeviceHardwareImpl::DeviceHardwareImpl] There is no IMEI");
            m_Imei = string.Empty;
        }

        /// RadioName
        m_RadioName = WebResultParser.getNodeString(result, "RadioName", ref exception_string);

        if (m_RadioName == null)
        {
            LogService.Logger.InfoFormat("[DeviceHardwareImpl::DeviceHardwareImpl] There is no RadioName");
            m_RadioName = string.Empty;
        }

        /// BoardSerialNumber
        m_BoardSerialNumber = WebResultParser.getNodeString(result, "BoardSerialNumber", ref exception_string);

        if (m_BoardSerialNumber == null)
        {
            LogService.Logger.InfoFormat("[DeviceHardwareImpl::DeviceHardwareImpl] There is no BoardSerialNumber");
            m_BoardSerialNumber = string.Empty;
        }
    }

    public virtual string NetworkType
    {
        get
        {
            // NetworkType reports the cached radio name, not a separate network-type value.
            return m_RadioName;
        }
    }

    public virtual string Imei
    {
        get
        {
            string imei;

            // When there is no IMEI, the board serial number is reported instead. The serial can
            // itself be empty.
            if (m_Imei != "")
            {
                imei = m_Imei;
            }
            else
            {
                imei = m_BoardSerialNumber;
            }
            return imei;
        }
    }

    public virtual string BoardSerialNumber
    {
        get
        {
            return m_BoardSerialNumber;
        }
    }
}
