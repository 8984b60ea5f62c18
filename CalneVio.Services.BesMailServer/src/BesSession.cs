/*
 * Wraps a native mail server session behind ISession by handing each operation to m_workQueue as a
 * SingleThreadWorkItem, whose delegate names a matching Work method and whose state is the call's
 * argument, then casting the object ExecuteWork returns. Each operation other than Dispose calls
 * ValidateSession first, so none reaches the queue while m_pSession is null. Login and Logout use
 * m_bLoggedIn to skip repeated calls. DestroySession, reached through Dispose, logs out, runs the
 * destroy work, stops the queue and clears the session pointer, in that order. CheckMSResult turns
 * a nonzero MSRESULT into a MailServerException.
 */
using System;
using CalneVio.Services.Interfaces.BesIntegration;
using CalneVio.Services.BesMailServer;
using Torrora.Common.Utilities;
using System.Runtime.InteropServices;

internal partial class BesSession : ISession
{
    /// <summary>
    /// The constructor only records the manager pointer and registry path; m_pSession stays null,
    /// so every operation throws MailServerException from ValidateSession until that pointer is
    /// assigned.
    /// </summary>
    public unsafe BesSession(MailServerManager* rMSManager, String regSettings)
    {
        m_registrySettingsPath = regSettings;
        m_MSManager = rMSManager;
        m_pSession = null;
        m_pConfiguration = null;
        m_pDirectives = null;
        m_bSessionInitialized = false;
        m_bLoggedIn = false;
    }

    private unsafe void DestroySession()
    {
        // A null pointer means the session was never set up or was already destroyed, so a second
        // Dispose does nothing.
        if (m_pSession != null)
        {
            // Logout must run first: it calls ValidateSession and uses the queue, and once the
            // pointer is cleared below it would throw instead.
            this.Logout();
            m_workQueue.ExecuteWork(new SingleThreadWorkItem(
                                        new SingleThreadWorkDelegate(destroySessionWork),
                                        null)
                                    );
            m_workQueue.Stop();
            // After this, every operation fails in ValidateSession rather than reaching the
            // stopped queue.
            m_pSession = null;
        }
    }
    
    public virtual MailServerError EnumerateProfiles()
    {
        Object result = null;
        ValidateSession();
        result = m_workQueue.ExecuteWork(new SingleThreadWorkItem(
                                        new SingleThreadWorkDelegate(EnumerateProfilesWork),
                                        null));

        return (MailServerError)result;
    }

    [return:MarshalAs(UnmanagedType.U1)]
    public virtual Boolean RunConfigurationUI(LoginParameters loginParams)
    {
        Object result = null;
        ValidateSession();
        result = m_workQueue.ExecuteWork(new SingleThreadWorkItem(
                                        new SingleThreadWorkDelegate(RunConfigurationUIWork),
                                        loginParams));
        return (Boolean)result;
    }

    public virtual void Login(LoginParameters loginParams)
    {
        ValidateSession();
        if (!m_bLoggedIn)
        {
            // The flag is set only after LoginWork returns, so a login that throws leaves the
            // session marked as logged out and the next Login tries again.
            m_workQueue.ExecuteWork(new SingleThreadWorkItem(
                                            new SingleThreadWorkDelegate(LoginWork),
                                            loginParams));
            m_bLoggedIn = true;
        }
    }
    
    public virtual void Logout()
    {
        ValidateSession();
        // As with Login, the flag clears only after LogoutWork returns, so a logout that throws
        // leaves the session marked as logged in.
        if (m_bLoggedIn)
        {
            m_workQueue.ExecuteWork(new SingleThreadWorkItem(
                                            new SingleThreadWorkDelegate(LogoutWork),
                                            null));
            m_bLoggedIn = false;
        }
    }

    public virtual String GetProfileName()
    {
        Object result = null;
        ValidateSession();
        result = m_workQueue.ExecuteWork(new SingleThreadWorkItem(
                                        new SingleThreadWorkDelegate(GetProfileNameWork),
                                        null));
        return (String)result;
    }

    public virtual IConfiguration GetConfiguration()
    {
        Object result = null;
        ValidateSession();
        result = m_workQueue.ExecuteWork(new SingleThreadWorkItem(
                                        new SingleThreadWorkDelegate(GetConfigurationWork),
                                        null));

        return (IConfiguration)result;
    }

    public virtual void SaveConfiguration(IConfiguration Config)
    {
        ValidateSession();
        m_workQueue.ExecuteWork(new SingleThreadWorkItem(
                                new SingleThreadWorkDelegate(SaveConfigurationWork),
                                Config)
                            );
    }

    public virtual IBesDevice GetActiveDevice()
    {
        Object result = null;
        ValidateSession();
        result = m_workQueue.ExecuteWork(new SingleThreadWorkItem(
                                        new SingleThreadWorkDelegate(GetActiveDeviceWork),
                                        null));
        return (IBesDevice)result;
    }

    [return:MarshalAs(UnmanagedType.U1)]
    public virtual Boolean IsBesUser()
    {
        Object result = null;
        ValidateSession();
        result = m_workQueue.ExecuteWork(new SingleThreadWorkItem(
                                        new SingleThreadWorkDelegate(IsBesUserWork),
                                        null));
        return (Boolean)result;
    }

    public virtual IActivationData BeginActivation(ActivationParameters actParams)
    {
        Object result = null;
        ValidateSession();
        result = m_workQueue.ExecuteWork(new SingleThreadWorkItem(
                                        new SingleThreadWorkDelegate(BeginActivationWork),
                                        actParams));
        return (IActivationData)result;
    }

    public virtual void CompleteActivation(IActivationData actData, [MarshalAs(UnmanagedType.U1)] Boolean succeeded)
    {
        ActivationData aData = null;
        ValidateSession();
        // The cast requires an ActivationData instance; any other IActivationData class throws
        // InvalidCastException here, and null throws NullReferenceException on the next line.
        aData = (ActivationData)actData;
        // The work item's only state is actData, so this field is how the succeeded flag reaches
        // CompleteActivationWork; it must be set before queuing.
        aData.m_bDeviceDataInjectionSucceeded = succeeded;
        m_workQueue.ExecuteWork(new SingleThreadWorkItem(
                                        new SingleThreadWorkDelegate(CompleteActivationWork),
                                        actData));
    }

    public virtual Byte[] GetDesktopPolicyData()
    {
        Object result = null;
        ValidateSession();
        result = m_workQueue.ExecuteWork(new SingleThreadWorkItem(
                                        new SingleThreadWorkDelegate(GetDesktopPolicyDataWork),
                                        null));

        return (Byte[])result;
    }

    public virtual void SetDeviceInCradleFlag([MarshalAs(UnmanagedType.U1)] Boolean bInCradle)
    {
        ValidateSession();
        m_workQueue.ExecuteWork(new SingleThreadWorkItem(
                                        new SingleThreadWorkDelegate(SetDeviceInCradleFlagWork),
                                        bInCradle));
    }

    /// <summary>
    /// Verifies that this object has an initialized
    /// MailServer::Session object.
    /// </summary>
    /// <exception cref="MailServerException"/>
    protected unsafe void ValidateSession()
    {
        // This gate is shared by every operation; after DestroySession clears m_pSession, later
        // calls fail here.
        if (m_pSession == null)
        {
            throw new MailServerException(String.Format("No valid MailServer::Session established"));
        }
    }

    protected unsafe void CheckMSResult(MailServer.MSRESULT msResult)
    {
        CheckMSResult(msResult, null);
    }

    protected unsafe void CheckMSResult(MailServer.MSRESULT msResult, ushort * wszExceptionDetailMsg)
    {
        // Any nonzero MSRESULT counts as failure. The code is logged at Info level and passed as
        // an int, so MailServerException maps it to the MailServerError of equal value: 6 becomes
        // UserOffline, while 9, which the enum does not define, becomes Unknown with MSErrorCode
        // still 9.
        if ((Int32)msResult != 0)
        {
            LogService.Logger.InfoFormat("[BesSession::CheckMSResult] MailServer error, error = {0}", (Int32)msResult);
            throw new MailServerException(String.Format("MailServer error"), (Int32)msResult);
        }
    }

    /// <summary>
    /// Forwards its arguments unchanged to the three-argument ManageEncryptionKeys.
    /// </summary>
    protected unsafe void GenerateNewPendingKey(MailServer.Configuration * pConfig, MailServer.EncryptKey.KeyType keyType, Byte[] randomData)
    {
        ManageEncryptionKeys(pConfig, keyType, randomData);
    }

    /// <summary>
    /// Calls the three-argument form with the default key type and no random data.
    /// </summary>
    protected unsafe void ManageEncryptionKeys(MailServer.Configuration * pConfig)
    {
        ManageEncryptionKeys(pConfig, default(MailServer.EncryptKey.KeyType), null);
    }

    /// <summary>
    /// Only disposing set to true tears down the session; false does nothing here.
    /// </summary>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
    {
        if (disposing)
        {
            DestroySession();
        }
    }

    #region IDisposable Members
    /// <summary>
    /// SuppressFinalize follows the teardown, so the runtime skips finalization of an object
    /// already disposed.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion

    protected unsafe MailServerManager * m_MSManager;
    /// <summary>
    /// A non-null value marks a live session; ValidateSession and DestroySession both key off this
    /// pointer.
    /// </summary>
    protected unsafe MailServer.Session * m_pSession;
    protected unsafe MailServer.Configuration * m_pConfiguration;
    protected unsafe MailServer.Directives * m_pDirectives;
    /// <summary>
    /// Every operation goes through this queue. The constructor does not create it, so it must be
    /// assigned before m_pSession becomes non-null, or the first operation throws
    /// NullReferenceException.
    /// </summary>
    protected SingleThreadWorkQueue<SingleThreadWorkItem> m_workQueue;
    protected Boolean m_bSessionInitialized;
    /// <summary>
    /// Guards Login and Logout so that repeated calls do not run the native work twice.
    /// </summary>
    protected Boolean m_bLoggedIn;
    protected String m_registrySettingsPath;
}
