/*
 * Holds one user's mail configuration as plain managed fields, built over a native
 * MailServer.Configuration pointer. The constructor keeps the pointer and then calls Load. Each
 * property only reads or writes its backing field. ServiceUID, UserId, IsSMIMEEnabledServer,
 * IsDeviceSMIMECapable and EmailAddress have no setter, so only code in this class can change
 * them.
 */
using System;
using Torrora.Common.Utilities;
using CalneVio.Services.BesMailServer;
using System.Runtime.InteropServices;

internal partial class BesConfiguration : IConfiguration
{
    public unsafe BesConfiguration(MailServer.Configuration * pConfiguration)
    {
        // The pointer is stored before Load runs, so it is already in place for anything Load
        // reads through m_pConfig.
        m_pConfig = pConfiguration;
        Load();
    }

    public virtual String AutoSignature
    {
        get{
            return m_AutoSignature;
        }
        set{
            m_AutoSignature = value;
        }
    }

    public virtual Boolean HasAutoSignaturePolicy
    {
        // MarshalAs U1 makes the Boolean cross to native code as a single byte, matching a
        // one-byte C++ bool; the same holds for the other Boolean members here.
        [return:MarshalAs(UnmanagedType.U1)]
        get
        {
            return m_HasAutoSignaturePolicy;
        }
        [param:MarshalAs(UnmanagedType.U1)]
        set
        {
            m_HasAutoSignaturePolicy = value;
        }
    }

    public virtual String ServiceName
    {
        get{
            return m_ServiceName;
        }
        set{
            m_ServiceName = value;
        }
    }

    public virtual String ServiceUID
    {
        get{
            return m_ServiceUID;
        }
    }

    public virtual Boolean IsSentItemsSaveEnabled
    {
        [return:MarshalAs(UnmanagedType.U1)]
        get{
            return m_IsSentItemsSaveEnabled;
        }
        [param:MarshalAs(UnmanagedType.U1)]
        set{
            m_IsSentItemsSaveEnabled = value;
        }
    }

    public virtual UInt32 UserId
    {
        get{
            return m_UserId;
        }
    }

    public virtual Boolean IsSMIMEEnabledServer
    {
        [return:MarshalAs(UnmanagedType.U1)]
        get{
            return m_GetSMIMEEnabledServer;
        }
    }

    public virtual Boolean IsDeviceSMIMECapable
    {
        [return:MarshalAs(UnmanagedType.U1)]
        get{
            return m_GetDeviceSMIMECapable;
        }
    }

    /// <summary>
    /// Write-only: the certificate bytes can be set but not read back through this property.
    /// </summary>
    public virtual Byte[] UserCertificateData
    {
        set
        {
            m_UserCertificateData = value;
        }
    }

    public virtual String EmailAddress
    {
        get
        {
            return m_EmailAddress;
        }
    }


    protected unsafe MailServer.Configuration * m_pConfig;
    protected String m_AutoSignature;
    protected Boolean m_HasAutoSignaturePolicy;
    protected String m_ServiceName;
    protected String m_ServiceUID;
    protected Boolean m_IsSentItemsSaveEnabled;
    protected Boolean m_GetSMIMEEnabledServer;
    protected Boolean m_GetDeviceSMIMECapable;
    protected Byte[] m_UserCertificateData;
    protected String m_EmailAddress;
    protected UInt32 m_UserId;
}
