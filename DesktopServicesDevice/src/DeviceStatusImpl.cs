/*
 * Takes a one-time snapshot of a device's status by fetching its dynamic properties as XML. It
 * reads UpTime, BatteryLevel, RadioSignalStrengthIndicator and FreeApplicationSpace from that XML.
 * Each value that is missing is logged as a warning and left at zero. The parsed values are cached
 * in fields and are not refreshed from the device afterward; the setters only overwrite the cached
 * numbers.
 */
using System;
using System.Xml;
using CalneVio.Services.Device;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.QNXDevice;
using CalneVio.Services.QNXDevice.HttpControlChannel;

internal class DeviceStatusImpl : IDeviceStatus
{
    private QNXDeviceInternal m_device;
    private uint m_nRadioSignalStrengthIndicator;
    private ulong m_nFreeApplicationSpace;
    private uint m_nBatteryLevel;
    private ulong m_nUpTime;

    public DeviceStatusImpl(QNXDeviceInternal device)
    {
        XmlDocument result;
        string uptime, batteryLevel, radioSignalStrengthIndicator, freeApplicationSpace, uid;
        string exception_string = null;

        uptime = null;
        batteryLevel = null;
        freeApplicationSpace = null;
        radioSignalStrengthIndicator = null;

        m_device = device;
        result = new XmlDocument();
        exception_string = "";
        // All four values come from this single request, so they describe the same moment.
        m_device.GetDynamicProperties(ref result);

        /// UpTime
        uptime = WebResultParser.getNodeString(result, "UpTime", ref exception_string);

        // A missing node logs a warning tagged with the device Uid ("0" when there is no device)
        // and leaves m_nUpTime at its default 0.
        if (uptime == null)
        {
            if (this.m_device == null)
            {
                uid = "0";
            }
            else
            {
                uid = m_device.Uid;
            }
            LogService.Logger.WarnFormat("[DeviceStatusImpl::DeviceStatusImpl|{0}] There is no up time value", uid);
        }
        else
        {
            // The node text must be an unsigned integer, e.g. "3600" becomes 3600. Non-numeric or
            // negative text makes Convert throw, and that exception escapes the constructor.
            m_nUpTime = Convert.ToUInt64(uptime);
        }

        /// BatteryLevel
        batteryLevel = WebResultParser.getNodeString(result, "BatteryLevel", ref exception_string);

        if (batteryLevel == null)
        {
            if (this.m_device == null)
            {
                uid = "0";
            }
            else
            {
                uid = m_device.Uid;
            }
            LogService.Logger.WarnFormat("[DeviceStatusImpl::DeviceStatusImpl|{0}] There is no battery level value", uid);
        }
        else
        {
            // The same parsing rule applies; the value must also fit in a uint.
            m_nBatteryLevel = Convert.ToUInt32(batteryLevel);
        }

        /// RadioSignalStrengthIndicator
        radioSignalStrengthIndicator = WebResultParser.getNodeString(result, "RadioSignalStrengthIndicator", ref exception_string);

        if (radioSignalStrengthIndicator == null)
        {
            if (this.m_device == null)
            {
                uid = "0";
            }
            else
            {
                uid = m_device.Uid;
            }
            LogService.Logger.WarnFormat("[DeviceStatusImpl::DeviceStatusImpl|{0}] There is no RSSI value", uid);
        }
        else
        {
            // A missing RSSI leaves the value at 0, which cannot be told apart from a reported
            // reading of 0.
            m_nRadioSignalStrengthIndicator = Convert.ToUInt32(radioSignalStrengthIndicator);
        }

        /// FreeApplicationSpace
        freeApplicationSpace = WebResultParser.getNodeString(result, "FreeApplicationSpace", ref exception_string);

        if (freeApplicationSpace == null)
        {
            if (this.m_device == null)
            {
                uid = "0";
            }
            else
            {
                uid = m_device.Uid;
            }
            LogService.Logger.WarnFormat("[DeviceStatusImpl::DeviceStatusImpl|{0}] There is no free application state value", uid);
        }
        else
        {
            // A missing value leaves free space at 0, so a zero reading may mean either no data or
            // a full device.
            m_nFreeApplicationSpace = Convert.ToUInt64(freeApplicationSpace);
        }
    }

    /// <summary>
    /// Setters change only the cached value; nothing is sent to the device.
    /// </summary>
    public virtual ulong UpTime
    {
        get
        {
            return m_nUpTime;
        }
        set
        {
            m_nUpTime = value;
        }
    }

    public virtual uint BatteryLevel
    {
        get
        {
            return m_nBatteryLevel;
        }
        set
        {
            m_nBatteryLevel = value;
        }
    }

    public virtual uint RadioSignalStrengthIndicator
    {
        get
        {
            return m_nRadioSignalStrengthIndicator;
        }
        set
        {
            m_nRadioSignalStrengthIndicator = value;
        }
    }

    public virtual ulong FreeApplicationSpace
    {
        get
        {
            return m_nFreeApplicationSpace;
        }
        set
        {
            m_nFreeApplicationSpace = value;
        }
    }
}
