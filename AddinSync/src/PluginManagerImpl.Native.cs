using System.Collections.Generic;
using CalneVio.AddinSync;
using CalneVio.Services.Device;

/// <summary>The members of the plug-in manager over the native add-in manager.</summary>
public partial class PluginManagerImpl
{
    /// <summary>The add-ins installed for the device (an empty list when the add-in library could not start).</summary>
    public virtual unsafe List<IPlugin> GetPlugins(IDevice device)
    {
        UninitializePlugins();
        if (m_plugins == null)
        {
            m_plugins = new List<IPlugin>();
        }
        if (m_manager != null)
        {
            int count = m_manager->GetClientCount();
            for (int i = 0; i < count; i++)
            {
                m_plugins.Add(new PluginImpl(m_manager->GetClient(i)));
            }
        }
        LogService.Logger.InfoFormat("{0} add-in(s) found for device {1}", m_plugins.Count, device == null ? 0 : device.PIN);
        return m_plugins;
    }

    /// <summary>
    /// Runs the enabled add-ins of the last GetPlugins list for the device, in order, until one is
    /// cancelled (AsyncCancel). Their progress reaches pluginEventHandler with the given sender.
    /// </summary>
    public virtual unsafe void ProcessPlugins(uint ulHWnd, IDevice device, object deviceAccessToken, object sender, IPluginManager.OnPluginEvent pluginEventHandler)
    {
        if (m_manager == null || m_plugins == null)
        {
            return;
        }
        m_pPluginProgress = ProcessPluginProgress.Create(sender, pluginEventHandler);
        try
        {
            foreach (IPlugin plugin in m_plugins)
            {
                if (!plugin.IsEnabled)
                {
                    continue;
                }
                LogService.Logger.InfoFormat("Synchronizing add-in {0} with device {1}", plugin.Name, device.PIN);
                if (!m_manager->ProcessClient(((PluginImpl)plugin).NativeClient, device.PIN, &m_pPluginProgress->Progress))
                {
                    LogService.Logger.InfoFormat("Add-in synchronization cancelled at {0}", plugin.Name);
                    break;
                }
            }
        }
        finally
        {
            ProcessPluginProgress* progress = m_pPluginProgress;
            m_pPluginProgress = null;
            ProcessPluginProgress.Free(progress);
        }
    }

    /// <summary>Drops the add-in list and shuts the add-in library down if this manager started it.</summary>
    public unsafe void Uninitialize()
    {
        UninitializePlugins();
        if (m_initMgmtLib)
        {
            DesktopApiClientMgmt.DesktopApiClientMgmt.DesktopClientMgmtUninitialize();
            m_initMgmtLib = false;
        }
        m_manager = null;
    }
}
