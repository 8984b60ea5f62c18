/*
 * Holds the P/Invoke signatures and native record layouts for making a self-signed certificate,
 * adding it to a certificate store, and registering URL reservations and SSL bindings with the
 * HTTP Server API. The structs are laid out sequentially, so their field order is the native
 * layout and must not change. Handles come back as raw IntPtr values, so each acquire, open or
 * create needs its matching release, close or free.
 */
using System;
using System.Runtime.InteropServices;

namespace CalneVio.HttpServerSetup
{
    /// <summary>
    /// CryptoAPI (advapi32, crypt32), kernel32 and HTTP Server API (httpapi) entry points the setup classes call.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Flag for HttpInitialize and HttpTerminate; the terminate call must pass the same flags
        /// as the initialize call it ends.
        /// </summary>
        public const uint HTTP_INITIALIZE_CONFIG = 2;
        /// <summary>
        /// A Windows error code, typed uint so it compares directly with httpapi results.
        /// </summary>
        public const uint ERROR_FILE_NOT_FOUND = 2;

        /// <summary>
        /// Returns false on failure; because SetLastError is set, Marshal.GetLastWin32Error then
        /// gives the reason. A provider acquired here is released with CryptReleaseContext.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CryptAcquireContextW(out IntPtr provider, string container, string providerName, int providerType, uint flags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptGenKey(IntPtr provider, int algorithmId, int flags, out IntPtr key);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptDestroyKey(IntPtr key);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptReleaseContext(IntPtr provider, int flags);

        /// <summary>
        /// Usually called twice: first with a null buffer to learn encodedLength, then with a
        /// buffer of that size. The X.500 name is a pointer the caller marshals.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CertStrToNameW(int certEncodingType, IntPtr x500, int strType, IntPtr reserved, byte[] encoded, ref int encodedLength, out IntPtr errorString);

        /// <summary>
        /// Returns a certificate context pointer, or IntPtr.Zero on failure; a non-zero result must
        /// be freed with CertFreeCertificateContext.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern IntPtr CertCreateSelfSignCertificate(IntPtr provider, ref CryptoApiBlob subjectIssuerBlob, int flags, ref CryptKeyProviderInformation keyProviderInfo, IntPtr signatureAlgorithm, ref SystemTime startTime, ref SystemTime endTime, IntPtr extensions);

        /// <summary>
        /// Ansi, because the native store provider parameter is a narrow string, unlike the other
        /// text parameters here.
        /// </summary>
        [DllImport("crypt32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern IntPtr CertOpenStore(string storeProvider, int encodingType, IntPtr cryptProv, int flags, IntPtr para);

        /// <summary>
        /// A non-zero storeContext is a separate context that also needs
        /// CertFreeCertificateContext.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CertAddCertificateContextToStore(IntPtr store, IntPtr certContext, int addDisposition, out IntPtr storeContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CertFreeCertificateContext(IntPtr certContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CertCloseStore(IntPtr store, int flags);

        /// <summary>
        /// A FILETIME is two 32-bit halves, low first, so a 64-bit value passed by reference has
        /// the same layout.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FileTimeToSystemTime(ref long fileTime, out SystemTime systemTime);

        /// <summary>
        /// The httpapi functions return their Windows error code directly, 0 on success, so
        /// Marshal.GetLastWin32Error is not used for them.
        /// </summary>
        [DllImport("httpapi.dll")]
        public static extern uint HttpInitialize(HttpApiVersion version, uint flags, IntPtr reserved);

        [DllImport("httpapi.dll")]
        public static extern uint HttpTerminate(uint flags, IntPtr reserved);

        /// <summary>
        /// configInformation points to an unmanaged copy of a set record such as HttpAclSet or
        /// HttpSslSet, and configInformationLength is that record's marshalled size.
        /// </summary>
        [DllImport("httpapi.dll")]
        public static extern uint HttpSetServiceConfiguration(IntPtr serviceHandle, HttpConfigId configId, IntPtr configInformation, int configInformationLength, IntPtr overlapped);

        [DllImport("httpapi.dll")]
        public static extern uint HttpDeleteServiceConfiguration(IntPtr serviceHandle, HttpConfigId configId, IntPtr configInformation, int configInformationLength, IntPtr overlapped);

        /// <summary>
        /// Length, then pointer. The blob does not own Data, so the caller keeps that memory alive
        /// until the call returns.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CryptoApiBlob
        {
            public int DataLength;
            public IntPtr Data;

            public CryptoApiBlob(int dataLength, IntPtr data)
            {
                DataLength = dataLength;
                Data = data;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CryptKeyProviderInformation
        {
            public string ContainerName;
            public string ProviderName;
            public int ProviderType;
            public int Flags;
            public int ProviderParameterCount;
            public IntPtr ProviderParameters;
            public int KeySpec;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SystemTime
        {
            /// <summary>
            /// Eight 16-bit fields in native order, 16 bytes in total.
            /// </summary>
            public short Year, Month, DayOfWeek, Day, Hour, Minute, Second, Milliseconds;
        }

        /// <summary>
        /// Mirrors the native certificate context, so a context pointer can be read with
        /// Marshal.PtrToStructure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CertContext
        {
            public int dwCertEncodingType;
            public IntPtr pbCertEncoded;
            public uint cbCertEncoded;
            public IntPtr pCertInfo;
            public IntPtr hCertStore;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HttpApiVersion
        {
            public ushort Major;
            public ushort Minor;

            public HttpApiVersion(ushort major, ushort minor)
            {
                Major = major;
                Minor = minor;
            }
        }

        /// <summary>
        /// The members are unnumbered, so they are 0, 1 and 2 and must match the native
        /// configuration ids; reordering them would send the wrong id.
        /// </summary>
        public enum HttpConfigId
        {
            HttpServiceConfigIPListenList,
            HttpServiceConfigSSLCertInfo,
            HttpServiceConfigUrlAclInfo
        }

        /// <summary>A configuration record marshalled as a whole to HttpSet/DeleteServiceConfiguration.</summary>
        public interface IHttpConfigurationSet
        {
            HttpConfigId GetConfigurationId();
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct HttpAclKey
        {
            public string UrlPrefix;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct HttpAclParam
        {
            public string SecurityDescriptor;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HttpAclSet : IHttpConfigurationSet
        {
            public HttpAclKey Key;
            public HttpAclParam Param;

            public HttpConfigId GetConfigurationId() { return HttpConfigId.HttpServiceConfigUrlAclInfo; }
            /// <summary>
            /// Shows the reservation as its prefix in parentheses; a UrlPrefix of "prefix" gives
            /// "(prefix)".
            /// </summary>
            public override string ToString() { return "(" + Key.UrlPrefix + ")"; }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HttpSslKey
        {
            /// <summary>
            /// Points to a socket address in unmanaged memory that must stay valid while the
            /// configuration call runs.
            /// </summary>
            public IntPtr IpPort;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct HttpSslParam
        {
            public int HashLength;
            public IntPtr Hash;
            public Guid AppId;
            public string CertStoreName;
            public uint DefaultCertCheckMode;
            public uint DefaultRevocationFreshnessTime;
            public uint DefaultRevocationUrlRetrievalTimeout;
            public string DefaultSslCtlIdentifier;
            public string DefaultSslCtlStoreName;
            public uint DefaultFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HttpSslSet : IHttpConfigurationSet
        {
            public HttpSslKey Key;
            public HttpSslParam Param;

            public HttpConfigId GetConfigurationId() { return HttpConfigId.HttpServiceConfigSSLCertInfo; }
        }
    }
}
