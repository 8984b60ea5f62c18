// Stand-in for the native BES Mobile System Manager library (BESMSM) that part CalneVio.Services.BesMailServer wraps: a mail system manager
// per mail client (MAPI for Exchange, Lotus Notes for Domino), sessions over a mail profile, the e-mail
// configuration and the activation directives. The profile the configuration step chooses is kept under the
// session's registry settings path (HKCU), where the library keeps its settings. No enterprise server answers
// this stand-in: a login with a profile reports MS_E_LOGIN_FAILED, as the library does when the server is not
// reachable, and the calls that need a logged-in session report MS_E_NOT_LOGGED_IN.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using NativeDevice;

public unsafe struct MailServerManager
{
    public IntPtr vtbl;

    public enum MailSystem { MAPI, NOTES }

    public static MailServerManager* Create(MailSystem system) { return Native.New<MailServerManager>(system); }

    public static void Release(MailServerManager* manager) { Native.Release(manager); }

    /// <summary>A mail system is available when its mail client is installed (its client key exists).</summary>
    public bool IsAvailable()
    {
        bool mapi = (MailSystem)GCHandle.FromIntPtr(vtbl).Target == MailSystem.MAPI;
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(mapi ? @"SOFTWARE\Clients\Mail\Microsoft Outlook" : @"SOFTWARE\Lotus\Notes"))
            return key != null;
    }

    public MailServer.MSRESULT CreateSession(string registrySettingsPath, MailServer.Session** session)
    {
        *session = Native.New<MailServer.Session>(registrySettingsPath);
        return MailServer.MSRESULT.MS_OK;
    }
}

namespace MailServer
{
    /// <summary>Result codes (same values as the wrapper's MailServerError).</summary>
    public enum MSRESULT { MS_OK = 0, MS_E_NOT_LOGGED_IN = 1, MS_E_NO_PROFILE = 19, MS_E_LOGIN_FAILED = 23 }

    public static class EncryptKey
    {
        public enum KeyType { TripleDES, AES }
    }

    public unsafe struct Session
    {
        public IntPtr vtbl;

        private string RegistryPath { get { return (string)GCHandle.FromIntPtr(vtbl).Target; } }

        public static void Release(Session* session) { Native.Release(session); }

        public MSRESULT EnumerateProfiles() { return GetProfileName() == null ? MSRESULT.MS_E_NO_PROFILE : MSRESULT.MS_OK; }

        /// <summary>No dialog: a pre-configured profile name is taken as chosen, else the saved profile stays;
        /// without either the step ends as cancelled (false).</summary>
        public bool RunConfigurationUI(IntPtr hWnd, bool preConfig, string preConfigParam)
        {
            if (!string.IsNullOrEmpty(preConfigParam))
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath))
                    key.SetValue("Profile", preConfigParam);
            return GetProfileName() != null;
        }

        public MSRESULT Login(IntPtr hWnd) { return GetProfileName() == null ? MSRESULT.MS_E_NO_PROFILE : MSRESULT.MS_E_LOGIN_FAILED; }

        public MSRESULT Logout() { return MSRESULT.MS_OK; }

        public string GetProfileName()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath))
                return key == null ? null : key.GetValue("Profile") as string;
        }

        public MSRESULT GetConfiguration(Configuration** configuration) { return MSRESULT.MS_E_NOT_LOGGED_IN; }
        public MSRESULT SaveConfiguration(Configuration* configuration) { return MSRESULT.MS_E_NOT_LOGGED_IN; }
        public MSRESULT GetActiveDevice(uint* pin, int* radio) { return MSRESULT.MS_E_NOT_LOGGED_IN; }
        public MSRESULT IsBesUser(bool* besUser) { return MSRESULT.MS_E_NOT_LOGGED_IN; }
        public MSRESULT BeginActivation(uint pin, int radio, byte[] capabilityData, bool includeCical, bool usePendingKey, Directives** directives) { return MSRESULT.MS_E_NOT_LOGGED_IN; }
        public MSRESULT CompleteActivation(uint pin, bool usePendingKey, EncryptKey.KeyType keyType, bool succeeded) { return MSRESULT.MS_E_NOT_LOGGED_IN; }
        public MSRESULT GetDesktopPolicyData(Directives** directives) { return MSRESULT.MS_E_NOT_LOGGED_IN; }
        public MSRESULT SetDeviceInCradleFlag(bool inCradle) { return MSRESULT.MS_E_NOT_LOGGED_IN; }
    }

    /// <summary>The BES user's e-mail configuration as the server reports it.</summary>
    public unsafe struct Configuration
    {
        public IntPtr vtbl;

        public sealed class Values
        {
            public string AutoSignature, ServiceName, ServiceUID, EmailAddress;
            public bool SentItemsSave, SMIMEEnabledServer, DeviceSMIMECapable;
            public uint UserId;
            public byte[] UserCertificateData;
            public EncryptKey.KeyType? KeyRequired;
        }

        public Values Data { get { return (Values)GCHandle.FromIntPtr(vtbl).Target; } }

        public static void Release(Configuration* configuration) { Native.Release(configuration); }

        /// <summary>True when the server asks for a new encryption key of the returned type.</summary>
        public bool IsKeyRegenerationRequired(out EncryptKey.KeyType keyType)
        {
            keyType = Data.KeyRequired.GetValueOrDefault();
            return Data.KeyRequired.HasValue;
        }

        public MSRESULT ManageEncryptionKeys(EncryptKey.KeyType keyType, byte[] randomData) { return MSRESULT.MS_E_NOT_LOGGED_IN; }
    }

    /// <summary>Data the server hands out for the device: service books and IT policy.</summary>
    public unsafe struct Directives
    {
        public IntPtr vtbl;

        public sealed class Values
        {
            public byte[] ServiceBookData, PolicyData;
        }

        public Values Data { get { return (Values)GCHandle.FromIntPtr(vtbl).Target; } }

        public static void Release(Directives* directives) { Native.Release(directives); }
    }
}
