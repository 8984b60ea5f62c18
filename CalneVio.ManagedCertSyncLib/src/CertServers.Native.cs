/*
 * Gives managed callers the native engine's certificate servers and server options. Every call
 * reaches the engine through the native server library pointer. Native servers come back as
 * CertServer objects whose properties are copied from the server's data when wrapped. Servers are
 * made with Create*, handed to the engine with Add*, and removed by type and uid; CommitServers is
 * a separate call. Options are read and written by name, and each getter supplies its own default.
 * ICertSyncPreferenceLib does the same for the preference options, and CertServer adds connection
 * tests and LDAP searches.
 */
using System.Collections;

namespace CalneVio.CertSync
{
    /// <summary>
    /// The native half of the server library: the engine's CRL, OCSP and LDAP servers (ServerType 0, 1, 2) and
    /// their options.
    /// </summary>
    public unsafe partial class ICertSyncServerLib
    {
        /// <summary>
        /// Read on each use, so it follows whatever engine the native server library holds at that
        /// moment.
        /// </summary>
        private CertSyncEngine Engine
        {
            get { return _certSyncServerLib->Engine; }
        }

        /// <summary>
        /// The records belong to this call: they are released right after the engine has produced
        /// its actions, so callers must not use them again.
        /// </summary>
        private ArrayList synchronize(DatabaseRecord** records, int numRecords)
        {
            ArrayList actions = ICertSyncLib.Wrap(Engine.SynchronizeServers(records, numRecords));
            DbAccessHelper.releaseNativeRecords(records, numRecords);
            return actions;
        }

        /// <summary>
        /// Fills an array as long as the engine's list, with one wrapper per server in the engine's
        /// order; an empty list gives an empty array.
        /// </summary>
        private CertServer[] GetServers(int type)
        {
            CertificateServer*[] servers = Engine.GetServers(type);
            CertServer[] result = new CertServer[servers.Length];
            for (int i = 0; i < servers.Length; i++)
            {
                result[i] = CertServer.From(servers[i]);
            }
            return result;
        }

        public CertServer[] getCrlCertificateServers() { return GetServers(CertificateServerData.Crl); }
        public CertServer[] getOcspCertificateServers() { return GetServers(CertificateServerData.Ocsp); }
        public CertServer[] getLdapCertificateServers() { return GetServers(CertificateServerData.Ldap); }

        /// <summary>
        /// CRL and OCSP servers need only a name and a URL; the LDAP-only arguments go in as null
        /// and zeros.
        /// </summary>
        public CertServer CreateCrlCertificateServer(string name, string url) { return CertServer.From(Engine.CreateServer(CertificateServerData.Crl, name, url, null, 0, 0, 0)); }
        public CertServer CreateOcspCertificateServer(string name, string url) { return CertServer.From(Engine.CreateServer(CertificateServerData.Ocsp, name, url, null, 0, 0, 0)); }

        public CertServer CreateLdapCertificateServer(string name, string url, string baseQuery, int port, int authType, int connectionType)
        {
            return CertServer.From(Engine.CreateServer(CertificateServerData.Ldap, name, url, baseQuery, port, authType, connectionType));
        }

        /// <summary>
        /// All three Add calls are identical: none of them passes a server type, only the server's
        /// native pointer.
        /// </summary>
        public void AddCrlCertificateServer(CertServer server) { Engine.AddServer(server.getCertificateServer()); }
        public void AddOcspCertificateServer(CertServer server) { Engine.AddServer(server.getCertificateServer()); }
        public void AddLdapCertificateServer(CertServer server) { Engine.AddServer(server.getCertificateServer()); }

        public void deleteCrlCertificateServer(int uid) { Engine.DeleteServer(CertificateServerData.Crl, uid); }
        public void deleteOcspCertificateServer(int uid) { Engine.DeleteServer(CertificateServerData.Ocsp, uid); }
        public void deleteLdapCertificateServer(int uid) { Engine.DeleteServer(CertificateServerData.Ldap, uid); }

        public void CommitServers() { Engine.CommitServers(); }

        public bool updateCrlsNow() { return Engine.UpdateCrlsNow(); }

        // ServerMode flags; the update interval in hours.
        public uint getCrlMode() { return (uint)Engine.GetOption("CrlMode", 0); }
        /// <summary>
        /// Set takes an int while get returns a uint; the stored int is cast, so a value with the
        /// top bit set reads back as a large unsigned number.
        /// </summary>
        public void setCrlMode(int mode) { Engine.SetOption("CrlMode", mode); }
        public uint getOcspMode() { return (uint)Engine.GetOption("OcspMode", 0); }
        public void setOcspMode(int mode) { Engine.SetOption("OcspMode", mode); }
        /// <summary>
        /// When the option is unset, the interval reads as 24 hours.
        /// </summary>
        public int getCrlUpdateInterval() { return Engine.GetOption("CrlUpdateInterval", 24); }
        public void setCrlUpdateInterval(int hours) { Engine.SetOption("CrlUpdateInterval", hours); }
        /// <summary>
        /// Booleans are stored as 1 and 0, and any nonzero stored value reads as true.
        /// </summary>
        public bool getNotifyOnFailedCrlUpdate() { return Engine.GetOption("NotifyOnFailedCrlUpdate", 0) != 0; }
        public void setNotifyOnFailedCrlUpdate(bool notify) { Engine.SetOption("NotifyOnFailedCrlUpdate", notify ? 1 : 0); }
        public bool getSearchLdapWithDeviceAddressBook() { return Engine.GetOption("SearchLdapWithDeviceAddressBook", 0) != 0; }
        public void setSearchLdapWithDeviceAddressBook(bool search) { Engine.SetOption("SearchLdapWithDeviceAddressBook", search ? 1 : 0); }
    }

    /// <summary>
    /// The native half of the preference library: the sync options kept for the device.
    /// </summary>
    public unsafe partial class ICertSyncPreferenceLib
    {
        /// <summary>
        /// Same lookup as in the server library, but through the preference library's own pointer.
        /// </summary>
        private CertSyncEngine Engine
        {
            get { return _certSyncPrefLib->Engine; }
        }

        // -1: no automatic sync.
        public int getAutoSyncOnDeviceConnectionInterval() { return Engine.GetOption("AutoSyncInterval", -1); }
        public void setAutoSyncOnDeviceConnectionInterval(int interval) { Engine.SetOption("AutoSyncInterval", interval); }
        /// <summary>
        /// Unlike the other flags, seeding defaults to on (1).
        /// </summary>
        public bool getSeedRngOnDeviceConnection() { return Engine.GetOption("SeedRng", 1) != 0; }
        public void setSeedRngOnDeviceConnection(bool seed) { Engine.SetOption("SeedRng", seed ? 1 : 0); }
        // SecurityLevel: 1 low, 2 high, 3 medium.
        public int getDefaultSigningSecurityLevel() { return Engine.GetOption("DefaultSigningSecurityLevel", 1); }
        public void setDefaultSigningSecurityLevel(int level) { Engine.SetOption("DefaultSigningSecurityLevel", level); }
        public int getDefaultEncryptionSecurityLevel() { return Engine.GetOption("DefaultEncryptionSecurityLevel", 1); }
        public void setDefaultEncryptionSecurityLevel(int level) { Engine.SetOption("DefaultEncryptionSecurityLevel", level); }
        // Filter bits; all shown by default.
        public int getCertificateUsageFilters() { return Engine.GetOption("CertificateUsageFilters", -1); }
        public void setCertificateUsageFilters(int filters) { Engine.SetOption("CertificateUsageFilters", filters); }
        public int getCertificateTabFilters() { return Engine.GetOption("CertificateTabFilters", -1); }
        public void setCertificateTabFilters(int filters) { Engine.SetOption("CertificateTabFilters", filters); }
    }

    public partial class CertServer
    {
        /// <summary>
        /// Copies the native data into the wrapper's properties and keeps the server pointer for
        /// later calls.
        /// </summary>
        internal static unsafe CertServer From(CertificateServer* server)
        {
            CertificateServerData data = server->Data;
            CertServer result = new CertServer(server)
            {
                Name = data.Name, Url = data.Url, Uid = data.Uid, BaseQuery = data.BaseQuery, Port = data.Port, AuthType = data.AuthType,
                ConnectionType = data.ConnectionType, ServerType = data.Type, LastSuccessfulUpdate = data.LastSuccessfulUpdate
            };
            // Only LDAP servers get the ldapServer pointer that Search uses; for CRL and OCSP
            // servers it is left unset.
            if (data.Type == CertificateServerData.Ldap)
            {
                result.ldapServer = (LdapCertificateServer*)server;
            }
            return result;
        }

        public unsafe bool TestConnection()
        {
            // Tests through the server's current native data, not through the copied properties.
            return _certificateServer->Data.TestConnection();
        }

        /// <summary>Searches this LDAP server with the credentials set on it.</summary>
        public unsafe ICertificate[] Search(string firstName, string lastName, string emailAddress)
        {
            CertificateServerData data = ldapServer->Data;
            // The credentials held on the wrapper are put on the data just before searching, and
            // each certificate found is wrapped as an ICertificate.
            data.Username = m_username;
            data.Password = m_password;
            return ICertSyncLib.Wrap(CertSyncEngine.Pointers(data.Search(firstName, lastName, emailAddress)));
        }
    }
}
