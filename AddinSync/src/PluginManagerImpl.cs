/*
 * Manages native desktop API plugins behind IPluginManager. The constructor initializes the native
 * management library, keeps whether that succeeded, and takes the manager pointer.
 * UninitializePlugins resets every held plugin and empties the list. AsyncCancel asks the native
 * progress object, when one is set, to cancel the running plugin. Dispose and the finalizer both
 * call Uninitialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalneVio.AddinSync;
using CalneVio.Services.Device;
using CalneVio.Services.Device.DesktopChannel;
using CalneVio.Services.Logging;

public partial class PluginManagerImpl : IPluginManager, IDisposable
{

  #region "Members"
  /// <summary>
  /// Flag indicating the managed library should be initialized/uninitialized.
  /// </summary>
  protected Boolean m_initMgmtLib;
  /// <summary>
  /// Plugin manager managing DesktopApiClientMgmt API from here-on.
  /// </summary>
  protected unsafe DesktopApiClientMgmt.DesktopApiManager* m_manager = null;
  /// <summary>
  /// A list of plugins used by the manager.
  /// </summary>
  protected List<IPlugin> m_plugins = null;

  /// <summary>
  /// Null after construction, and AsyncCancel does nothing while it stays null.
  /// </summary>
  protected unsafe ProcessPluginProgress* m_pPluginProgress = null;

  public unsafe PluginManagerImpl()
  {
    m_pPluginProgress = null;
    m_initMgmtLib = DesktopApiClientMgmt.DesktopApiClientMgmt.DesktopClientMgmtInitialize(default(DesktopApiClientMgmt.InitOption));
    m_manager = DesktopApiClientMgmt.DesktopApiClientMgmt.DesktopClientMgmtGetManager();
  }

  #endregion


  #region "IDisposable"
  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing)
  {
    if (disposing)
    {
      this.Uninitialize();
    }
    else
    {
      this.Uninitialize();
    }
  }
  ~PluginManagerImpl()
  {
    this.Uninitialize();
  }
  #endregion

  #region "PluginManager Interface"
  public void UninitializePlugins()
  {
    if (m_plugins != null)
    {
      // Each entry is cast to PluginImpl, so any other IPlugin type in the list throws
      // InvalidCastException here.
      for (int i = 0; i < m_plugins.Count; i++)
      {
        ((PluginImpl)m_plugins[i]).Uninitialize();
      }
      // Clearing after the loop keeps the same list object for refilling.
      m_plugins.Clear();
    }
  }

  public virtual unsafe void AsyncCancel()
  {
    if (this.m_pPluginProgress != null)
    {
      DesktopApiClientMgmt.DesktopApiClientProgress.DesktopClientExecutionProgressRequestCancel(m_pPluginProgress, true);
    }
  }
  #endregion

}
