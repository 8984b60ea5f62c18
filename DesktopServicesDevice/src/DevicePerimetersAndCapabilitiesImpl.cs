/*
 * Builds perimeter and capability objects for a QNX device from its dynamic-properties XML. Each
 * constructor has the device fill an XmlDocument through GetDynamicProperties, then selects nodes
 * by XPath: DevicePerimetersImpl turns the first PersonalPerimeter into at most one
 * DevicePersonalPerimeter, and DeviceCapabilitiesImpl gathers the text of each PatchType node. The
 * XML is read once, at construction, so an object does not follow later device changes. Lists stay
 * null until a value is found.
 */
using System.Collections.Generic;

using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.QNXDevice;
using System.Xml;
using CalneVio.Services.QNXDevice.HttpControlChannel;

/// <summary>
/// Personal perimeter identified by a GallaVia ID and an eco ID, either of which may be null.
/// </summary>
partial class DevicePersonalPerimeter : IDevicePersonalPerimeter
{
    string m_GallaViaId = null;
    string m_EcoId = null;

    public DevicePersonalPerimeter(string gallaViaId, string ecoId)
    {
        m_GallaViaId = gallaViaId;
        m_EcoId = ecoId;
    }

    public string GallaViaId
    {
        get
        {
            return m_GallaViaId;
        }
    }

    public string EcoId
    {
        get
        {
            return m_EcoId;
        }
    }
};

class DevicePerimetersImpl : IDevicePerimeters
{
    List<IDevicePerimeter> m_perimeters = null;
    QNXDeviceInternal m_device = null;        
    public DevicePerimetersImpl(QNXDeviceInternal device)
    {
        m_device = device;
        XmlDocument doc = new XmlDocument();
        string errorMessage = "";
        m_device.GetDynamicProperties(ref doc);
        // The leading // matches a Perimeters element at any depth; only its PersonalPerimeter
        // children are taken.
        XmlNodeList list = doc.SelectNodes("//" + "Perimeters" + "/" + "PersonalPerimeter");
        if ((list != null) && (list.Count != 0))
        {
            // Only the first match is used: with two PersonalPerimeter nodes the list still ends
            // with one entry.
            XmlNode perimeter = list.Item(0);                   

            string bbid = WebResultParser.getXPathNodeString(perimeter, "Bbid", ref errorMessage);
            string ecoId = WebResultParser.getXPathNodeString(perimeter, "Ecoid", ref errorMessage);
            // A perimeter is kept if Bbid or Ecoid is present; with both null m_perimeters stays
            // null.
            if ((bbid != null) || (ecoId != null))
            {
                if (m_perimeters == null)
                {
                    m_perimeters = new List<IDevicePerimeter>();                        
                }

                m_perimeters.Add(new DevicePersonalPerimeter(bbid, ecoId));
            }
            
        }
    }

    public IEnumerator<IDevicePerimeter> GetEnumerator()
    {
        // No perimeter found yields an empty enumerator rather than null, so foreach over this
        // object works with no perimeters.
        if (m_perimeters == null)
        {
            return new List<IDevicePerimeter>().GetEnumerator();
        }
        return (IEnumerator<IDevicePerimeter>)m_perimeters.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}

class DeviceCapabilitiesImpl : IDeviceCapabilities
{
    List<string> m_listPatchTypesSupported = null;

    QNXDeviceInternal m_device = null;

    public DeviceCapabilitiesImpl(QNXDeviceInternal device)
    {
        m_device = device;

        XmlDocument doc = new XmlDocument();
        string errorMessage = "";
        m_device.GetDynamicProperties(ref doc);           
        XmlNodeList list = doc.SelectNodes("//" + "UpdatePatchTypesSupported" + "/" + "PatchType");
        if ((list != null) && (list.Count != 0))
        {
            // Every PatchType node is used, so all supported patch types are listed.
            foreach (XmlNode patchType in list)
            {
                // For a PatchType element holding text A, FirstChild.Value is A; an empty element
                // has no child, and an element as first child has a null Value, so both are
                // skipped.
                if ((patchType.HasChildNodes) && (patchType.FirstChild.Value != null))
                {
                    if (m_listPatchTypesSupported == null)
                    {
                        m_listPatchTypesSupported = new List<string>();
                    }

                    m_listPatchTypesSupported.Add(patchType.FirstChild.Value);
                }
            }
        }
    }

    /// <summary>
    /// Fixed answers independent of the device: protocol 0, no capability data, and IsWebSLEnabled
    /// always 1.
    /// </summary>
    public uint ServiceBookProtocol
    {
        get { return 0; }
    }

    public byte[] CapabilityData
    {
        get { return null; }
    }

    public int IsWebSLEnabled
    {
        get { return 1; }
    }

    public IEnumerable<string> UpdatePatchTypesSupported
    {
        get
        {
            // Returns null, not an empty sequence, when no patch type was found.
            return m_listPatchTypesSupported;
        }
    }
}
