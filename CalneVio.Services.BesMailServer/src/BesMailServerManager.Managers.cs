/*
 * Owns two native mail-server managers, one per mail system, created together in Initialize and
 * released together in DestroyManagers. GetMailServerTypes reports which systems can be used, and
 * CreateSession picks the manager for the requested type and builds an initialized session on it.
 */
using System;
using System.Collections.Generic;
using CalneVio.Services.BesMailServer;
using CalneVio.Services.Interfaces.BesIntegration;

/// <summary>
/// The native half of BesMailServerManager: one native manager per mail system, MAPI for Exchange and Notes for
/// Domino.
/// </summary>
public partial class BesMailServerManager
{
    private unsafe void Initialize()
    {
        m_pMAPIMgr = MailServerManager.Create(MailServerManager.MailSystem.MAPI);
        m_pNotesMgr = MailServerManager.Create(MailServerManager.MailSystem.NOTES);
    }

    private unsafe void DestroyManagers()
    {
        MailServerManager.Release(m_pMAPIMgr);
        m_pMAPIMgr = null;
        MailServerManager.Release(m_pNotesMgr);
        m_pNotesMgr = null;
    }

    public unsafe IList<MailServerType> GetMailServerTypes(Boolean includeUnavailable)
    {
        List<MailServerType> types = new List<MailServerType>();
        // A null manager is never listed; with includeUnavailable a non-null one is listed even
        // when IsAvailable is false.
        if (m_pMAPIMgr != null && (includeUnavailable || m_pMAPIMgr->IsAvailable()))
            types.Add(MailServerType.Exchange);
        if (m_pNotesMgr != null && (includeUnavailable || m_pNotesMgr->IsAvailable()))
            types.Add(MailServerType.Domino);
        return types;
    }

    public unsafe ISession CreateSession(MailServerType type, String registrySettingsPath)
    {
        // Any type other than Exchange or Domino, or a type whose manager is null, throws
        // MailSystemNotSupported.
        MailServerManager* manager = type == MailServerType.Exchange ? m_pMAPIMgr : type == MailServerType.Domino ? m_pNotesMgr : null;
        if (manager == null)
            throw new MailServerException(String.Format("Mail server type {0} is not supported", type), MailServerError.MailSystemNotSupported);

        BesSession session = new BesSession(manager, registrySettingsPath);
        session.Initialize(type);
        return session;
    }
}
