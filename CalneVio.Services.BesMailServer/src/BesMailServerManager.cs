using System;
using Torrora.Common.Utilities;
using CalneVio.Services.Interfaces.BesIntegration;
using CalneVio.Services.BesMailServer;
using System.Runtime.InteropServices;
using log4net;
using CalneVio.Services.Logging;

/// <summary>
/// Implements IBesMailServerManager as a managed representation of the MailServerManager 
/// C++ class.
/// </summary>
public partial class BesMailServerManager : IBesMailServerManager, IDisposable
{
    /// <summary>
    /// Inits a new instance of BesMailServerManager
    /// </summary>
    public unsafe BesMailServerManager() : base()
    {
        // The pointers start null so that DestroyManagers can tell which managers were actually
        // created if Initialize fails part way.
        m_pMAPIMgr = null;
        m_pNotesMgr = null;
        Initialize();
    }

    /// <summary>
    /// Disposes the underlying MailServerManager instances.
    /// </summary>
    public void Dispose()
    {
        // Native managers are released only on an explicit Dispose; there is no finalizer, so
        // dropping the object without disposing leaks them.
        Dispose(true);

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Disposes the underlying MailServerManager instance, if created.
    /// </summary>
    /// <param name="disposing">if set to <c>true</c> explicitly called.</param>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
    {
        if (disposing)
        {
            DestroyManagers();
        }
    }
    
    /// <summary>
    /// One native manager per mail system type; either pointer may be null.
    /// </summary>
    protected unsafe MailServerManager* m_pMAPIMgr;
    protected unsafe MailServerManager* m_pNotesMgr;
}
