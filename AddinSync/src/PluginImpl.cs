/*
 * Wraps one native desktop API client as an IPlugin, returning its name, vendor, version,
 * description and databases straight from fields. Uninitialize drops the native pointer and the
 * database list and clears the savable flag under m_Lock. Dispose and the finalizer both lead to
 * Uninitialize, so the reset can run more than once.
 */
using System;
using System.Collections.Generic;
using CalneVio.AddinSync;

internal partial class PluginImpl : IPlugin, IDisposable
{
  protected Object m_Lock;
  protected Boolean m_savabled;

  protected unsafe DesktopApiClientMgmt.DesktopApiClient* m_plugin = null;
  protected List<String> m_databases = null;
  protected String m_Name = null;
  protected String m_Vendor = null;
  protected String m_Version = null;
  protected String m_Description = null;


  public virtual String Name
  {
    get { return m_Name; }
  }
  public virtual String Vendor
  {
    get { return m_Vendor; }
  }
  public virtual String Version
  {
    get { return m_Version; }
  }
  public virtual String Description
  {
    get { return m_Description; }
  }
  public virtual List<String> Databases
  {
    get { return m_databases; }
  }
  public virtual Boolean IsSavable
  {
    get { return m_savabled; }
    set { m_savabled = value; }
  }

  #region "IDisposable"
  public void Dispose()
  {
    Dispose(true);
    // Keeps the finalizer from calling Uninitialize again after an explicit Dispose.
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
  ~PluginImpl()
  {
    this.Uninitialize();
  }
  #endregion

  #region "Plugin"
  public unsafe void Uninitialize()
  {
    // m_Lock must already hold an object here, since locking on null throws ArgumentNullException.
    lock (m_Lock)
    {
      m_plugin = null;
      m_savabled = false;
      m_databases = null;
    }
  }
  #endregion
}
