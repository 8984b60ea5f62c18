// Stand-in for the native certificate sync engine (CertSyncLib) that part CalneVio.ManagedCertSyncLib wraps. It knows the certificates of the
// PC's certificate stores (current user: My, AddressBook, CA, Root) and of the device key stores (the records CalneVio.ManagedCertSyncLib
// hands it), keeps the sync options as values under the device's registry key and the certificate servers in
// CertServers.dat in the device's cache folder, and answers with the records to write to the device databases. The
// certificate list keeps to the usage filter option (bit 1 secure e-mail, 2 client authentication, the others any
// other usage, or none named).
// Key store records: tag 1 certificate (DER, PKCS#12 for a personal certificate with its key), 2 label, 3 security
// level, 4 other e-mail addresses (one per line), 5 undeletable. Key store password records: tag 1 status, 2 attempts
// left, 3 attempts allowed, 4 challenge, 5 password hash, 6 response. Server records: tag 1 type, 2 name, 3 url,
// 4 base query, 5 port, 6 authentication, 7 connection type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.Win32;
using NativeDevice;

public unsafe struct INativeLogger
{
    public IntPtr vtbl;

    public static INativeLogger* Create(Action<int, string> insertLogLine) { return Native.New<INativeLogger>(insertLogLine); }

    public void Log(int level, string line) { ((Action<int, string>)GCHandle.FromIntPtr(vtbl).Target)(level, line); }
}

public unsafe struct CertSyncLib
{
    public IntPtr vtbl;

    public CertSyncEngine Engine { get { return (CertSyncEngine)GCHandle.FromIntPtr(vtbl).Target; } }

    public static CertSyncLib* Create(string cacheFolder, string registryKey, INativeLogger* logger)
    {
        return Native.New<CertSyncLib>(new CertSyncEngine(cacheFolder, registryKey, logger));
    }

    public static void Release(CertSyncLib* lib)
    {
        CertSyncEngine engine = lib->Engine;
        Native.Release(engine.ServerLib);
        Native.Release(engine.PreferenceLib);
        Native.Release(lib);
    }

    /// <summary>Copies a device's options (registry key) and cache folder to another device.</summary>
    public static void CloneSettings(string sourceKey, string sourceFolder, string targetKey, string targetFolder)
    {
        using (RegistryKey source = Registry.CurrentUser.OpenSubKey(sourceKey))
        using (RegistryKey target = Registry.CurrentUser.CreateSubKey(targetKey))
            if (source != null)
                foreach (string name in source.GetValueNames()) target.SetValue(name, source.GetValue(name));
        if (Directory.Exists(sourceFolder))
        {
            Directory.CreateDirectory(targetFolder);
            foreach (string file in Directory.GetFiles(sourceFolder)) File.Copy(file, Path.Combine(targetFolder, Path.GetFileName(file)), true);
        }
    }

    public static void DiscardSettings(string key, string folder)
    {
        Registry.CurrentUser.DeleteSubKeyTree(key, false);
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
    }
}

public unsafe struct CertSyncServerLib
{
    public IntPtr vtbl;

    public CertSyncEngine Engine { get { return (CertSyncEngine)GCHandle.FromIntPtr(vtbl).Target; } }
}

public unsafe struct CertSyncPreferenceLib
{
    public IntPtr vtbl;

    public CertSyncEngine Engine { get { return (CertSyncEngine)GCHandle.FromIntPtr(vtbl).Target; } }
}

public unsafe struct Certificate
{
    public IntPtr vtbl;

    public CertificateData Data { get { return (CertificateData)GCHandle.FromIntPtr(vtbl).Target; } }
}

public unsafe struct CertificateServer
{
    public IntPtr vtbl;

    public CertificateServerData Data { get { return (CertificateServerData)GCHandle.FromIntPtr(vtbl).Target; } }
}

/// <summary>An LDAP server (the same object as its CertificateServer).</summary>
public unsafe struct LdapCertificateServer
{
    public IntPtr vtbl;

    public CertificateServerData Data { get { return (CertificateServerData)GCHandle.FromIntPtr(vtbl).Target; } }
}

public unsafe struct SyncAction
{
    public IntPtr vtbl;

    public SyncActionData Data { get { return (SyncActionData)GCHandle.FromIntPtr(vtbl).Target; } }
}

public unsafe struct BesAction
{
    public IntPtr vtbl;

    public byte[] UserCertificateData { get { return (byte[])GCHandle.FromIntPtr(vtbl).Target; } }
}

public sealed class CertificateData
{
    public X509Certificate2 X509;
    public bool MarkedForAddition, MarkedForDeletion, Undeletable, Changed;
    /// <summary>Where the certificate came from; DeviceKeyStore is the device key store holding it (null: not on the device).</summary>
    public string Label, Source = "PC", DeviceKeyStore;
    public int SecurityLevel, SyncFailError;
    public uint DeviceUid;
    public List<string> OtherEmailAddresses = new List<string>();
    internal IntPtr Native;

    public bool OnDevice { get { return DeviceKeyStore != null; } }

    public bool IsRoot { get { return X509.SubjectName.RawData.SequenceEqual(X509.IssuerName.RawData); } }

    public bool IsCa
    {
        get
        {
            X509BasicConstraintsExtension constraints = X509.Extensions.OfType<X509BasicConstraintsExtension>().FirstOrDefault();
            return constraints != null && constraints.CertificateAuthority;
        }
    }

    /// <summary>The usage filter bits the certificate falls under: 1 secure e-mail, 2 client authentication, the others any other usage (or none named).</summary>
    public int Usage
    {
        get
        {
            string[] usages = X509.Extensions.OfType<X509EnhancedKeyUsageExtension>().SelectMany(e => e.EnhancedKeyUsages.Cast<Oid>()).Select(o => o.Value).ToArray();
            string[] named = { "1.3.6.1.5.5.7.3.4", "1.3.6.1.5.5.7.3.2" };
            return (usages.Contains(named[0]) ? 1 : 0) | (usages.Contains(named[1]) ? 2 : 0) | (usages.Length == 0 || usages.Except(named).Any() ? ~3 : 0);
        }
    }

    public string[] EmailAddresses
    {
        get
        {
            string email = X509.GetNameInfo(X509NameType.EmailName, false);
            return string.IsNullOrEmpty(email) ? new string[0] : new[] { email };
        }
    }
}

public sealed class CertificateServerData
{
    public const int Crl = 0, Ocsp = 1, Ldap = 2;
    public int Type, Uid, Port, AuthType, ConnectionType;
    public string Name, Url, BaseQuery, Username, Password;
    public DateTime LastSuccessfulUpdate;
    internal IntPtr Native;

    /// <summary>Whether the server answers: an LDAP server accepts a connection on its port, others answer its URL.</summary>
    public bool TestConnection()
    {
        if (Type == Ldap)
            using (TcpClient client = new TcpClient())
            {
                client.Connect(new Uri("ldap://" + Url.Replace("ldap://", "")).Host, Port);
                return client.Connected;
            }
        using (WebClient web = new WebClient()) web.DownloadData(Url);
        return true;
    }

    /// <summary>Certificates (userCertificate) of the directory entries whose name and address match.</summary>
    public CertificateData[] Search(string firstName, string lastName, string email)
    {
        string filter = "(&(objectClass=person)" + (string.IsNullOrEmpty(firstName) ? "" : "(givenName=" + firstName + "*)")
            + (string.IsNullOrEmpty(lastName) ? "" : "(sn=" + lastName + "*)") + (string.IsNullOrEmpty(email) ? "" : "(mail=" + email + "*)") + ")";
        var identifier = new System.DirectoryServices.Protocols.LdapDirectoryIdentifier(new Uri("ldap://" + Url.Replace("ldap://", "")).Host, Port);
        using (var connection = new System.DirectoryServices.Protocols.LdapConnection(identifier))
        {
            connection.AuthType = AuthType == 1 ? System.DirectoryServices.Protocols.AuthType.Basic : System.DirectoryServices.Protocols.AuthType.Anonymous;
            if (AuthType == 1) connection.Credential = new NetworkCredential(Username, Password);
            connection.SessionOptions.SecureSocketLayer = ConnectionType == 1;
            var response = (System.DirectoryServices.Protocols.SearchResponse)connection.SendRequest(
                new System.DirectoryServices.Protocols.SearchRequest(BaseQuery, filter, System.DirectoryServices.Protocols.SearchScope.Subtree, "userCertificate;binary"));
            List<CertificateData> found = new List<CertificateData>();
            foreach (System.DirectoryServices.Protocols.SearchResultEntry entry in response.Entries)
                foreach (System.DirectoryServices.Protocols.DirectoryAttribute attribute in entry.Attributes.Values)
                    foreach (byte[] der in attribute.GetValues(typeof(byte[])))
                        found.Add(new CertificateData { X509 = new X509Certificate2(der), Source = "LDAP " + Name, MarkedForAddition = false });
            return found.ToArray();
        }
    }
}

public sealed unsafe class SyncActionData
{
    public const int Add = 1, Delete = 2, Update = 3;
    public string Database;
    public int Type;
    public DatabaseRecord* Record;
    /// <summary>Told whether the device took the record.</summary>
    public Action<bool> Completed;
}

public sealed unsafe class CertSyncEngine
{
    public const string HandheldKeyStore = "Handheld Key Store", TrustedKeyStore = "Trusted Key Store", CertOptions = "Certificate Options", RandomPool = "Random Pool";
    private readonly string _cacheFolder, _registryKey;
    private readonly INativeLogger* _logger;
    private readonly List<CertificateData> _certificates = new List<CertificateData>();
    private readonly List<CertificateServerData> _servers = new List<CertificateServerData>();
    private readonly List<int> _deletedServers = new List<int>();
    private readonly List<IntPtr> _actions = new List<IntPtr>();
    private bool _smimeServer, _deviceSmimeCapable;
    private string _besEmail;
    public readonly CertSyncServerLib* ServerLib;
    public readonly CertSyncPreferenceLib* PreferenceLib;

    public CertSyncEngine(string cacheFolder, string registryKey, INativeLogger* logger)
    {
        _cacheFolder = cacheFolder;
        _registryKey = registryKey;
        _logger = logger;
        ServerLib = Native.New<CertSyncServerLib>(this);
        PreferenceLib = Native.New<CertSyncPreferenceLib>(this);
        string serverFile = Path.Combine(cacheFolder, "CertServers.dat");
        if (File.Exists(serverFile))
            foreach (string line in File.ReadAllLines(serverFile))
            {
                string[] f = line.Split('\t');
                if (f.Length >= 8)
                    _servers.Add(new CertificateServerData { Type = int.Parse(f[0]), Uid = int.Parse(f[1]), Name = f[2], Url = f[3], BaseQuery = f[4], Port = int.Parse(f[5]), AuthType = int.Parse(f[6]), ConnectionType = int.Parse(f[7]) });
            }
    }

    private void Log(int level, string line) { if (_logger != null) _logger->Log(level, line); }

    #region Options (values under the device's registry key)

    public int GetOption(string name, int defaultValue)
    {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(_registryKey))
            return key == null ? defaultValue : Convert.ToInt32(key.GetValue(name, defaultValue));
    }

    public void SetOption(string name, int value)
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(_registryKey)) key.SetValue(name, value);
    }

    #endregion

    #region Certificates

    public static Certificate* NativeOf(CertificateData data)
    {
        if (data.Native == IntPtr.Zero) data.Native = (IntPtr)Native.New<Certificate>(data);
        return (Certificate*)data.Native;
    }

    /// <summary>filter: 1 personal, 2 other people's, 3 intermediate authorities, 4 root authorities; of those, the ones the usage filter option keeps.</summary>
    public Certificate*[] GetCertificates(int filter)
    {
        foreach (StoreName storeName in new[] { StoreName.My, StoreName.AddressBook, StoreName.CertificateAuthority, StoreName.Root })
        {
            X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 x509 in store.Certificates)
                if (!_certificates.Any(c => c.X509.Thumbprint == x509.Thumbprint))
                    _certificates.Add(new CertificateData { X509 = x509, Source = "PC (" + storeName + ")", SecurityLevel = GetOption("DefaultSigningSecurityLevel", 1) });
            store.Close();
        }
        int usage = GetOption("CertificateUsageFilters", -1);
        return Pointers(_certificates.Where(c => (filter == 1 ? c.X509.HasPrivateKey : filter == 4 ? c.IsRoot : filter == 3 ? c.IsCa && !c.IsRoot : !c.X509.HasPrivateKey && !c.IsCa) && (c.Usage & usage) != 0));
    }

    /// <summary>1 imported, 2 unreadable file, 3 password needed or wrong.</summary>
    public int ImportCertificate(string path, string password)
    {
        if (!File.Exists(path)) return 2;
        X509Certificate2 x509;
        try
        {
            x509 = new X509Certificate2(path, password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
        }
        catch (CryptographicException)
        {
            return path.EndsWith(".p12", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".pfx", StringComparison.OrdinalIgnoreCase) ? 3 : 2;
        }
        X509Store store = new X509Store(x509.HasPrivateKey ? StoreName.My : StoreName.AddressBook, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Add(x509);
        store.Close();
        Log(3, "Imported certificate " + x509.Subject);
        return 1;
    }

    /// <summary>Takes the certificates of a device key store, as they are now on the device.</summary>
    public void FromDeviceKeyStore(DatabaseRecord** records, int count, string keyStore)
    {
        _certificates.RemoveAll(c => c.Source == keyStore);
        foreach (CertificateData c in _certificates) if (c.DeviceKeyStore == keyStore) c.DeviceKeyStore = null;
        for (int i = 0; i < count; i++)
        {
            byte[] certificate = Field(records[i], 1);
            if (certificate == null) continue;
            X509Certificate2 x509 = new X509Certificate2(certificate);
            CertificateData data = _certificates.FirstOrDefault(c => c.X509.Thumbprint == x509.Thumbprint);
            if (data == null) _certificates.Add(data = new CertificateData { X509 = x509, Source = keyStore });
            data.DeviceKeyStore = keyStore;
            data.DeviceUid = (uint)records[i]->uid;
            data.Label = Text(records[i], 2) ?? data.Label;
            byte[] level = Field(records[i], 3);
            if (level != null) data.SecurityLevel = level[0];
            string emails = Text(records[i], 4);
            if (emails != null) data.OtherEmailAddresses = emails.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            data.Undeletable = Field(records[i], 5) != null;
        }
    }

    /// <summary>With the option set, the LDAP servers are searched for the certificates of the address book's contacts.</summary>
    public void FromDeviceAddressBook(DatabaseRecord** records, int count)
    {
        if (GetOption("SearchLdapWithDeviceAddressBook", 0) == 0) return;
        for (int i = 0; i < count; i++)
            foreach (IntPtr f in records[i]->container.List)
            {
                string text = Encoding.UTF8.GetString(Utilities.GetFieldData((DatabaseRecordField*)f)).TrimEnd('\0');
                if (text.IndexOf('@') <= 0 || text.Contains(" ")) continue;
                foreach (CertificateServerData server in _servers.Where(s => s.Type == CertificateServerData.Ldap))
                    try
                    {
                        foreach (CertificateData found in server.Search(null, null, text))
                            if (!_certificates.Any(c => c.X509.Thumbprint == found.X509.Thumbprint)) _certificates.Add(found);
                    }
                    catch (Exception e)
                    {
                        Log(2, "LDAP search of " + server.Name + " for " + text + " failed: " + e.Message);
                    }
            }
    }

    public void FromDeviceSmimeState(bool capable) { _deviceSmimeCapable = capable; }

    public void FromBesUpdate(bool smimeServer, string pin, string email)
    {
        _smimeServer = smimeServer;
        _besEmail = email;
        Log(3, "BES user " + email + " of device " + pin + (smimeServer ? " on an S/MIME server" : ""));
    }

    public void FromBesItPolicy(string randomSourceUrl)
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(_registryKey)) key.SetValue("RandomSourceURL", randomSourceUrl ?? "");
    }

    /// <summary>The user's personal certificates for the BES (PKCS#7), when both sides do S/MIME; else null.</summary>
    public BesAction* ToBesUpdate()
    {
        if (!_smimeServer || !_deviceSmimeCapable || string.IsNullOrEmpty(_besEmail)) return null;
        X509Certificate2Collection mine = new X509Certificate2Collection(_certificates.Where(c => c.X509.HasPrivateKey
            && c.EmailAddresses.Contains(_besEmail, StringComparer.OrdinalIgnoreCase)).Select(c => c.X509).ToArray());
        return mine.Count == 0 ? null : Native.New<BesAction>(mine.Export(X509ContentType.Pkcs7));
    }

    /// <summary>The records that bring the device key stores in line with the marks; certificates that cannot go
    /// to the device are returned in failed.</summary>
    public SyncAction*[] ToDeviceSynchronizeCertificates(out Certificate*[] failed)
    {
        List<IntPtr> actions = new List<IntPtr>();
        List<CertificateData> failures = new List<CertificateData>();
        foreach (CertificateData c in _certificates.ToArray())
        {
            string keyStore = c.DeviceKeyStore ?? (c.IsRoot ? TrustedKeyStore : HandheldKeyStore);
            if (c.MarkedForAddition && !c.OnDevice)
            {
                byte[] data;
                try
                {
                    data = c.X509.HasPrivateKey ? c.X509.Export(X509ContentType.Pkcs12) : c.X509.RawData;
                }
                catch (CryptographicException)
                {
                    c.SyncFailError = 32;
                    failures.Add(c);
                    continue;
                }
                c.DeviceUid = BitConverter.ToUInt32(c.X509.GetCertHash(), 0) & 0x7FFFFFFF;
                actions.Add(Action(keyStore, SyncActionData.Add, KeyStoreRecord(c, data), ok => { if (ok) { c.DeviceKeyStore = keyStore; c.MarkedForAddition = false; } else c.SyncFailError = 34; }));
            }
            else if (c.MarkedForDeletion && c.OnDevice)
                actions.Add(Action(keyStore, SyncActionData.Delete, Record((int)c.DeviceUid), ok => { if (ok) { c.DeviceKeyStore = null; c.MarkedForDeletion = false; if (c.Source == keyStore) _certificates.Remove(c); } }));
            else if (c.Changed && c.OnDevice)
                actions.Add(Action(keyStore, SyncActionData.Update, KeyStoreRecord(c, c.X509.RawData), ok => { if (ok) c.Changed = false; }));
        }
        failed = Pointers(failures);
        return Pointers(actions);
    }

    /// <summary>Random data for the device's random pool: from the IT policy's source URL when one is set.</summary>
    public SyncAction*[] ToDeviceInjectRandomData()
    {
        byte[] random = new byte[256];
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(_registryKey))
        {
            string url = key == null ? null : key.GetValue("RandomSourceURL") as string;
            if (!string.IsNullOrEmpty(url))
                using (WebClient web = new WebClient()) random = web.DownloadData(url);
            else
                new RNGCryptoServiceProvider().GetBytes(random);
        }
        DatabaseRecord* record = Record(0);
        Utilities.AddField(&record->container, 1, random);
        return new[] { (SyncAction*)Action(RandomPool, SyncActionData.Add, record, null) };
    }

    /// <summary>Frees the records of every action handed out so far.</summary>
    public void ReleaseActions()
    {
        foreach (IntPtr a in _actions)
        {
            Utilities.ReleaseRecord(((SyncAction*)a)->Data.Record);
            Native.Release((SyncAction*)a);
        }
        _actions.Clear();
    }

    #endregion

    #region Key store password

    private static readonly SHA1 Sha1 = SHA1.Create();

    public static bool PasswordStatus(DatabaseRecord* record, out int state, out int attemptsLeft, out int attemptsMax)
    {
        byte[] status = Field(record, 1);
        state = status == null ? 0 : status[0];
        attemptsLeft = (Field(record, 2) ?? new byte[] { 10 })[0];
        attemptsMax = (Field(record, 3) ?? new byte[] { 10 })[0];
        return status != null;
    }

    /// <summary>The record that sets the first password (status 3, okay).</summary>
    public static DatabaseRecord* PasswordSet(DatabaseRecord* record, string password)
    {
        int left, max, state;
        PasswordStatus(record, out state, out left, out max);
        return PasswordRecord(record, 3, max, max, Sha1.ComputeHash(Encoding.UTF8.GetBytes(password)), null);
    }

    /// <summary>The answer to the key store's challenge: okay when the password matches its hash, else one attempt less.</summary>
    public static DatabaseRecord* PasswordComputeResponse(DatabaseRecord* record, string password)
    {
        int left, max, state;
        PasswordStatus(record, out state, out left, out max);
        byte[] hash = Sha1.ComputeHash(Encoding.UTF8.GetBytes(password));
        byte[] stored = Field(record, 5);
        bool match = stored != null && stored.SequenceEqual(hash);
        byte[] response = Sha1.ComputeHash((Field(record, 4) ?? new byte[0]).Concat(hash).ToArray());
        return PasswordRecord(record, match ? 3 : 2, match ? max : Math.Max(0, left - 1), max, stored, response);
    }

    private static DatabaseRecord* PasswordRecord(DatabaseRecord* from, int state, int left, int max, byte[] hash, byte[] response)
    {
        DatabaseRecord* record = Record(from->uid);
        Utilities.AddField(&record->container, 1, new[] { (byte)state });
        Utilities.AddField(&record->container, 2, new[] { (byte)left });
        Utilities.AddField(&record->container, 3, new[] { (byte)max });
        if (Field(from, 4) != null) Utilities.AddField(&record->container, 4, Field(from, 4));
        if (hash != null) Utilities.AddField(&record->container, 5, hash);
        if (response != null) Utilities.AddField(&record->container, 6, response);
        return record;
    }

    #endregion

    #region Certificate servers

    public CertificateServer* NativeOf(CertificateServerData data)
    {
        if (data.Native == IntPtr.Zero) data.Native = (IntPtr)Native.New<CertificateServer>(data);
        return (CertificateServer*)data.Native;
    }

    public CertificateServer*[] GetServers(int type)
    {
        CertificateServerData[] servers = _servers.Where(s => s.Type == type).ToArray();
        CertificateServer*[] result = new CertificateServer*[servers.Length];
        for (int i = 0; i < servers.Length; i++) result[i] = NativeOf(servers[i]);
        return result;
    }

    public CertificateServer* CreateServer(int type, string name, string url, string baseQuery, int port, int authType, int connectionType)
    {
        int uid = 1;
        while (_servers.Any(s => s.Uid == uid) || _deletedServers.Contains(uid)) uid++;
        return NativeOf(new CertificateServerData { Type = type, Uid = uid, Name = name, Url = url, BaseQuery = baseQuery, Port = port, AuthType = authType, ConnectionType = connectionType });
    }

    public void AddServer(CertificateServer* server) { _servers.Add(server->Data); }

    public void DeleteServer(int type, int uid)
    {
        if (_servers.RemoveAll(s => s.Type == type && s.Uid == uid) > 0) _deletedServers.Add(uid);
    }

    public void CommitServers()
    {
        Directory.CreateDirectory(_cacheFolder);
        File.WriteAllLines(Path.Combine(_cacheFolder, "CertServers.dat"), _servers.Select(s => string.Join("\t",
            new object[] { s.Type, s.Uid, s.Name, s.Url, s.BaseQuery, s.Port, s.AuthType, s.ConnectionType })));
    }

    /// <summary>Servers only on the device join the list; the records bring the device in line with the list.</summary>
    public SyncAction*[] SynchronizeServers(DatabaseRecord** records, int count)
    {
        List<IntPtr> actions = new List<IntPtr>();
        List<int> onDevice = new List<int>();
        for (int i = 0; i < count; i++)
        {
            int uid = records[i]->uid;
            onDevice.Add(uid);
            if (_deletedServers.Contains(uid))
                actions.Add(Action(CertOptions, SyncActionData.Delete, Record(uid), ok => { if (ok) _deletedServers.Remove(uid); }));
            else if (!_servers.Any(s => s.Uid == uid) && Field(records[i], 1) != null)
                _servers.Add(new CertificateServerData { Uid = uid, Type = Field(records[i], 1)[0], Name = Text(records[i], 2), Url = Text(records[i], 3), BaseQuery = Text(records[i], 4),
                    Port = BitConverter.ToInt32(Field(records[i], 5) ?? new byte[4], 0), AuthType = (Field(records[i], 6) ?? new byte[1])[0], ConnectionType = (Field(records[i], 7) ?? new byte[1])[0] });
        }
        foreach (CertificateServerData s in _servers.Where(s => !onDevice.Contains(s.Uid)))
        {
            DatabaseRecord* record = Record(s.Uid);
            Utilities.AddField(&record->container, 1, new[] { (byte)s.Type });
            Utilities.AddField(&record->container, 2, Encoding.Unicode.GetBytes(s.Name ?? ""));
            Utilities.AddField(&record->container, 3, Encoding.Unicode.GetBytes(s.Url ?? ""));
            Utilities.AddField(&record->container, 4, Encoding.Unicode.GetBytes(s.BaseQuery ?? ""));
            Utilities.AddField(&record->container, 5, BitConverter.GetBytes(s.Port));
            Utilities.AddField(&record->container, 6, new[] { (byte)s.AuthType });
            Utilities.AddField(&record->container, 7, new[] { (byte)s.ConnectionType });
            actions.Add(Action(CertOptions, SyncActionData.Add, record, null));
        }
        return Pointers(actions);
    }

    /// <summary>Fetches every CRL server's list into the cache folder; true when all of them answered.</summary>
    public bool UpdateCrlsNow()
    {
        bool all = true;
        foreach (CertificateServerData s in _servers.Where(s => s.Type == CertificateServerData.Crl))
        {
            try
            {
                Directory.CreateDirectory(_cacheFolder);
                using (WebClient web = new WebClient()) File.WriteAllBytes(Path.Combine(_cacheFolder, s.Uid + ".crl"), web.DownloadData(s.Url));
                s.LastSuccessfulUpdate = DateTime.Now;
            }
            catch (Exception e)
            {
                Log(1, "CRL update from " + s.Url + " failed: " + e.Message);
                all = false;
            }
        }
        return all;
    }

    #endregion

    #region Records

    public static Certificate*[] Pointers(IEnumerable<CertificateData> certificates)
    {
        CertificateData[] list = certificates.ToArray();
        Certificate*[] result = new Certificate*[list.Length];
        for (int i = 0; i < list.Length; i++) result[i] = NativeOf(list[i]);
        return result;
    }

    private static SyncAction*[] Pointers(List<IntPtr> actions)
    {
        SyncAction*[] result = new SyncAction*[actions.Count];
        for (int i = 0; i < actions.Count; i++) result[i] = (SyncAction*)actions[i];
        return result;
    }

    private IntPtr Action(string database, int type, DatabaseRecord* record, Action<bool> completed)
    {
        IntPtr action = (IntPtr)Native.New<SyncAction>(new SyncActionData { Database = database, Type = type, Record = record, Completed = completed });
        _actions.Add(action);
        return action;
    }

    private static DatabaseRecord* Record(int uid)
    {
        DatabaseRecord* record = Utilities.CreateRecord();
        record->uid = uid;
        return record;
    }

    private static DatabaseRecord* KeyStoreRecord(CertificateData c, byte[] certificate)
    {
        DatabaseRecord* record = Record((int)c.DeviceUid);
        Utilities.AddField(&record->container, 1, certificate);
        Utilities.AddField(&record->container, 2, Encoding.Unicode.GetBytes(c.Label ?? c.X509.GetNameInfo(X509NameType.SimpleName, false)));
        Utilities.AddField(&record->container, 3, new[] { (byte)c.SecurityLevel });
        Utilities.AddField(&record->container, 4, Encoding.Unicode.GetBytes(string.Join("\n", c.OtherEmailAddresses)));
        return record;
    }

    private static byte[] Field(DatabaseRecord* record, byte tag)
    {
        DatabaseRecordField* field = Utilities.FirstField(&record->container, tag);
        return field == null ? null : Utilities.GetFieldData(field);
    }

    private static string Text(DatabaseRecord* record, byte tag)
    {
        byte[] data = Field(record, tag);
        return data == null ? null : Encoding.Unicode.GetString(data);
    }

    #endregion
}
