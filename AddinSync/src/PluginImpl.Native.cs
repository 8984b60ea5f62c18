/*
 * Wraps one native add-in client. The constructor copies the client's name, vendor, version,
 * description and databases once, so later changes on the native side are not seen here. The
 * enabled, configurable and configure members call through to the client under one lock; while the
 * native pointer is null, the getters answer false and the setter and Configure do nothing.
 */
using CalneVio.AddinSync;

/// <summary>The members of the add-in wrapper over the native add-in client.</summary>
internal partial class PluginImpl
{
    internal unsafe PluginImpl(DesktopApiClientMgmt.DesktopApiClient* plugin)
    {
        m_Lock = new object();
        m_plugin = plugin;
        m_Name = plugin->GetName();
        m_Vendor = plugin->GetVendor();
        m_Version = plugin->GetVersion();
        m_Description = plugin->GetDescription();
        m_databases = plugin->GetDatabases();
        // Set before any caller can reach the object, together with the copied fields above.
        m_savabled = true;
    }

    internal unsafe DesktopApiClientMgmt.DesktopApiClient* NativeClient
    {
        get { return m_plugin; }
    }

    public virtual unsafe bool IsConfigurable
    {
        get { lock (m_Lock) return m_plugin != null && m_plugin->IsConfigurable(); }
    }

    public virtual unsafe bool IsEnabled
    {
        get { lock (m_Lock) return m_plugin != null && m_plugin->IsEnabled(); }
        set { lock (m_Lock) if (m_plugin != null) m_plugin->SetEnabled(value); }
    }

    /// <summary>Opens the add-in's own settings dialog over the given window.</summary>
    public virtual unsafe void Configure(uint ulHWnd)
    {
        lock (m_Lock)
        {
            if (m_plugin != null)
            {
                m_plugin->Configure(ulHWnd);
            }
        }
    }
}
