/*
 * Runs the native mail-server session calls as work methods on the session's single work queue
 * thread. Initialize starts the queue and creates the native session on it first, and the later
 * work methods rely on m_pSession being set. Work methods take and return Object so the queue can
 * carry them, and most native results go through CheckMSResult. The session holds its native
 * configuration and activation directives in fields, which destroySessionWork releases.
 */
using System;
using CalneVio.Services.BesMailServer;
using CalneVio.Services.Device;
using CalneVio.Services.Interfaces.BesIntegration;
using Torrora.Common.Utilities;

/// <summary>
/// The native half of BesSession: the work methods that run on the session's work queue thread and call the
/// native MailServer::Session.
/// </summary>
internal partial class BesSession
{
    /// <summary>Random data asked for when a new encryption key is needed (a SHA-512 digest's length).</summary>
    private const uint KeyRandomDataLength = 64;

    protected MailServerType m_type;

    public virtual MailServerType Type
    {
        get { return m_type; }
    }

    /// <summary>
    /// Starts the work queue and creates the native session on its thread.
    /// </summary>
    internal void Initialize(MailServerType type)
    {
        m_type = type;
        // The native session is created on the queue thread, the same thread the later work
        // methods run on.
        m_workQueue = new SingleThreadWorkQueue<SingleThreadWorkItem>("BesSession");
        m_workQueue.Start();
        m_workQueue.ExecuteWork(new SingleThreadWorkItem(new SingleThreadWorkDelegate(createSessionWork), null));
        m_bSessionInitialized = true;
    }

    private unsafe Object createSessionWork(Object param)
    {
        MailServer.Session* pSession = null;
        // CreateSession fills the out pointer, and the field is set only after CheckMSResult has
        // passed the result.
        CheckMSResult(m_MSManager->CreateSession(m_registrySettingsPath, &pSession));
        m_pSession = pSession;
        return null;
    }

    private unsafe Object destroySessionWork(Object param)
    {
        // Directives and configuration are released before the session that produced them.
        MailServer.Directives.Release(m_pDirectives);
        m_pDirectives = null;
        MailServer.Configuration.Release(m_pConfiguration);
        m_pConfiguration = null;
        MailServer.Session.Release(m_pSession);
        return null;
    }

    protected unsafe void ManageEncryptionKeys(MailServer.Configuration* pConfig, MailServer.EncryptKey.KeyType keyType, Byte[] randomData)
    {
        CheckMSResult(pConfig->ManageEncryptionKeys(keyType, randomData));
    }

    private unsafe Object EnumerateProfilesWork(Object param)
    {
        // The native result is returned as a MailServerError rather than passed to CheckMSResult.
        return (MailServerError)(Int32)m_pSession->EnumerateProfiles();
    }

    private unsafe Object RunConfigurationUIWork(Object param)
    {
        LoginParameters loginParams = (LoginParameters)param;
        return m_pSession->RunConfigurationUI(loginParams.hWnd, loginParams.PreConfig, loginParams.PreConfigParam);
    }

    private unsafe Object LoginWork(Object param)
    {
        CheckMSResult(m_pSession->Login(((LoginParameters)param).hWnd));
        return null;
    }

    private unsafe Object LogoutWork(Object param)
    {
        CheckMSResult(m_pSession->Logout());
        return null;
    }

    private unsafe Object GetProfileNameWork(Object param)
    {
        return m_pSession->GetProfileName();
    }

    /// <summary>The session keeps the native configuration; the managed one reads it.</summary>
    private unsafe Object GetConfigurationWork(Object param)
    {
        // The configuration is fetched once per session; later calls wrap the same native object
        // in a new BesConfiguration.
        if (m_pConfiguration == null)
        {
            MailServer.Configuration* pConfig = null;
            CheckMSResult(m_pSession->GetConfiguration(&pConfig));
            m_pConfiguration = pConfig;
        }
        return new BesConfiguration(m_pConfiguration);
    }

    private unsafe Object SaveConfigurationWork(Object param)
    {
        ((IConfiguration)param).Save();
        // The managed configuration saves its fields first, then the session saves
        // m_pConfiguration, which GetConfigurationWork must already have set.
        CheckMSResult(m_pSession->SaveConfiguration(m_pConfiguration));
        return null;
    }

    private unsafe Object GetActiveDeviceWork(Object param)
    {
        UInt32 pin = 0;
        Int32 radio = 0;
        CheckMSResult(m_pSession->GetActiveDevice(&pin, &radio));
        return new BesDevice(pin, (RadioType)radio);
    }

    private unsafe Object IsBesUserWork(Object param)
    {
        bool besUser = false;
        CheckMSResult(m_pSession->IsBesUser(&besUser));
        return besUser;
    }

    /// <summary>
    /// A key the server wants renewed becomes a pending key made from the provider's random data; it takes effect
    /// when the activation completes.
    /// </summary>
    private unsafe Object BeginActivationWork(Object param)
    {
        ActivationParameters actParams = (ActivationParameters)param;
        ActivationData data = new ActivationData();
        data.m_pin = actParams.Pin;
        data.m_type = (RadioType)actParams.Radio;

        // Called for its side effect, so that m_pConfiguration is set before it is queried.
        GetConfigurationWork(null);
        MailServer.EncryptKey.KeyType keyType;
        if (m_pConfiguration->IsKeyRegenerationRequired(out keyType))
        {
            // A null provider and a provider returning null both end in ActivationException; the
            // 64 bytes requested go to GenerateNewPendingKey.
            Byte[] randomData = actParams.RandomDataProvider == null ? null : actParams.RandomDataProvider(KeyRandomDataLength);
            if (randomData == null)
            {
                throw new ActivationException("No random data for the new encryption key");
            }
            GenerateNewPendingKey(m_pConfiguration, keyType, randomData);
            data.m_bUsePendingKey = true;
            data.m_pendingKeyType = keyType;
        }

        MailServer.Directives* pDirectives = null;
        // The pending-key flag tells the server whether the key made above is to be used.
        CheckMSResult(m_pSession->BeginActivation(data.m_pin, (Int32)data.m_type, actParams.CapabilityData,
            actParams.IncludeCICAL, data.m_bUsePendingKey, &pDirectives));
        // The previous directives are released and replaced; the service book and policy data are
        // read from the new ones, which stay held until the next activation or destroySessionWork.
        MailServer.Directives.Release(m_pDirectives);
        m_pDirectives = pDirectives;
        data.ServiceBookData = pDirectives->Data.ServiceBookData;
        data.PolicyData = pDirectives->Data.PolicyData;
        return data;
    }

    private unsafe Object CompleteActivationWork(Object param)
    {
        ActivationData data = (ActivationData)param;
        // The pending key, its type and whether the device took the injected data are passed on as
        // recorded in the ActivationData from BeginActivationWork.
        CheckMSResult(m_pSession->CompleteActivation(data.m_pin, data.m_bUsePendingKey, data.m_pendingKeyType,
            data.m_bDeviceDataInjectionSucceeded));
        return null;
    }

    private unsafe Object GetDesktopPolicyDataWork(Object param)
    {
        MailServer.Directives* pDirectives = null;
        CheckMSResult(m_pSession->GetDesktopPolicyData(&pDirectives));
        // The policy data is read before the directives are released, unlike the activation
        // directives, which the session keeps.
        Byte[] policyData = pDirectives->Data.PolicyData;
        MailServer.Directives.Release(pDirectives);
        return policyData;
    }

    private unsafe Object SetDeviceInCradleFlagWork(Object param)
    {
        CheckMSResult(m_pSession->SetDeviceInCradleFlag((Boolean)param));
        return null;
    }
}
