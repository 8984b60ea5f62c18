/*
 * A read-only view over a list of modem connection profiles. Count reports the list size as a
 * uint, and GetProfile searches the list in order by Uid, returning the first match or null when
 * none matches. Enumeration goes straight to the underlying list.
 */
using CalneVio.Services.Device.DataModem;
using System.Collections;
using System.Collections.Generic;

internal partial class DataModemConnectionProfiles : IDataModemConnectionProfiles
{
    private List<IDataModemConnectionProfile> m_listProfile;
    private uint m_nextUid;

    public virtual uint Count
    {
        get
        {
            return (uint)m_listProfile.Count;
        }
    }

    public virtual IDataModemConnectionProfile GetProfile(uint uid)
    {
        foreach (IDataModemConnectionProfile profile in m_listProfile)
        {
            if (profile.Uid == uid)
            {
                return profile;
            }
        }
        return null;
    }

    public virtual IEnumerator<IDataModemConnectionProfile> GetEnumerator()
    {
        return m_listProfile.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
