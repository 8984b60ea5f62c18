/*
 * Plain holders for radio data: a SIM record, a cellular status and a partial DeviceRadioImpl
 * whose RadioVersion, CellularStatus and Sims getters return their fields as stored, each of which
 * may be null.
 */
using System.Collections.Generic;

using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.QNXDevice;
using CalneVio.Services.QNXDevice.HttpControlChannel;

/// <summary>
/// Fields are set only in the constructor and have no setters, so a record never changes after
/// creation.
/// </summary>
class IDeviceSimImpl : IDeviceSim
{
    string m_HomeNpc = null;
    string m_IccId = null;
    string m_Msisdn = null;
    string m_Efgid1 = null;
    string m_Imsi = null;

    /// <summary>
    /// All five parameters are strings in this order, so swapped arguments still compile.
    /// </summary>
    public IDeviceSimImpl(string homeNpc, string iccid, string msisdn, string efgid1, string imsi)
    {
        m_HomeNpc = homeNpc;
        m_IccId = iccid;
        m_Msisdn = msisdn;
        m_Efgid1 = efgid1;
        m_Imsi = imsi;
    }

    public string HomeNpc
    {
        get { return m_HomeNpc; }
    }

    public string IccId
    {
        get { return m_IccId; }
    }

    public string Msisdn
    {
        get { return m_Msisdn; }
    }

    public string Efgid1
    {
        get { return m_Efgid1; }
    }

    public string Imsi
    {
        get { return m_Imsi; }
    }
}

class IDeviceCelluarStatusImpl : IDeviceCelluarStatus
{
    string m_Npc = null;
    string m_SimIccId = null;
    string m_CellId = null;

    /// <summary>
    /// Parameter order (simIccId, cellId, npc) differs from the field order above; callers must
    /// follow the parameter list.
    /// </summary>
    public IDeviceCelluarStatusImpl(string simIccId, string cellId, string npc)
    {
        m_Npc = npc;
        m_SimIccId = simIccId;
        m_CellId = cellId;
    }

    public string Npc 
    {
        get
        {
            return m_Npc;
        }
    }

    public string CellId 
    {
        get
        {
            return m_CellId;
        }
    }

    public string SimIccId
    {
        get
        {
            return m_SimIccId;
        }
    }
}

partial class DeviceRadioImpl : IDeviceRadio
{
    #region data members
    QNXDeviceInternal m_device = null;
    string m_RadioVersion = null;
    IDeviceCelluarStatus m_CelluarStatus = null;
    List<IDeviceSim> m_Sims = null;
    #endregion

    public string RadioVersion
    {
        get
        {
            return m_RadioVersion;
        }
    }

    public IDeviceCelluarStatus CellularStatus
    {
        get
        {
            return m_CelluarStatus;
        }
    }

    public IEnumerable<IDeviceSim> Sims
    {
        get
        {
            // Hands out the stored list itself, not a copy, and null when no SIM list was set.
            return m_Sims;
        }
    }

}
