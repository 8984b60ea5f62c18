/*
 * Gathers facts about the local Windows machine through one shared instance created when the type
 * initializes. The constructor captures the OS version details, classifies them into the project's
 * OperatingSystem enum, and stores a fixed domain list and the user's domain; nothing changes them
 * afterwards. The networking methods form a chain: TryGetFirstIPv4Address filters
 * GetLocalIpAddresses, which walks the entry from TryGetLocalIpHost, which resolves the name from
 * TryGetLocalHostName. Each link turns a lookup failure into false or an empty result. CPU
 * architecture and Aero state come from Win32 calls made on every request.
 */
using Torrora.Common.Utilities.Attributes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Torrora.Common.Utilities
{
    public class SystemEnvironment
    {
        /// <summary>
        /// Mirrors the Win32 SYSTEM_INFO structure field for field, and sequential layout keeps the
        /// order the native calls write into. Only ProcessorArchitecture is read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SystemInfo
        {
            public ushort ProcessorArchitecture;
            public ushort Reserved;
            public uint PageSize;
            public IntPtr MinimumApplicationAddress;
            public IntPtr MaximumApplicationAddress;
            public UIntPtr ActiveProcessorMask;
            public uint NumberOfProcessors;
            public uint ProcessorType;
            public uint AllocationGranularity;
            public ushort ProcessorLevel;
            public ushort ProcessorRevision;
        }

        #region Private Attributes

        private static readonly SystemEnvironment __instance = new SystemEnvironment();
        /// <summary>
        /// This is the project's own OperatingSystem enum, distinct from System.OperatingSystem on
        /// the next field.
        /// </summary>
        private readonly OperatingSystem _osVersion;
        private readonly System.OperatingSystem _osVersionDetails;
        private readonly ArrayList _corporateDomains;
        private string _userDomainName;

        /// <summary>
        /// These are Win32 processor architecture codes, matched in GetArchitecture.
        /// </summary>
        private const ushort ProcessorArchitectureAmd64 = 9;
        private const ushort ProcessorArchitectureIa64 = 6;
        private const ushort ProcessorArchitectureIntel = 0;

        #endregion

        #region Constructor

        private SystemEnvironment()
        {
            // This must be assigned before GetOsVersion runs, because that method reads this
            // field.
            _osVersionDetails = System.Environment.OSVersion;
            _osVersion = GetOsVersion();
            _corporateDomains = AddCorporateDomains();
            // The domain is read once here, so UserDomainName keeps returning this captured value.
            SetUserDomain();
        }

        #endregion

        #region Public Properties

        public static SystemEnvironment Instance
        {
            get { return __instance; }
        }

        public string UserDomainName
        {
            get { return _userDomainName; }
        }

        public OperatingSystem OsVersion
        {
            get { return _osVersion; }
        }

        public System.OperatingSystem OSVersionDetails
        {
            get { return _osVersionDetails; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// TryGetFirstIPv4Address returns an IP address that is not a loopback address.  If there are multiple
        /// IP addresses supported by this server, then the first address in the host entry is returned.
        /// </summary>
        /// <param name="myIp">The first non-loopback IP address if found. Otherwise loopback of 127.0.0.1</param>
        /// <returns>true if not a loopback address</returns>
        public bool TryGetFirstIPv4Address(out IPAddress myIp)
        {
            myIp = IPAddress.Loopback;
            foreach (IPAddress temp in GetLocalIpAddresses(AddressFamily.InterNetwork))
            {
                if (!IPAddress.IsLoopback(temp))
                {
                    byte[] ipbytes = temp.GetAddressBytes();
                    if (ipbytes[0] != 169 && ipbytes[0] != 127)
                    {
                        myIp = temp;
                        break;
                    }
                }
            }

            return !IPAddress.IsLoopback(myIp);
        }

        /// <summary>
        /// This is a lazy iterator: the name and DNS lookups run only when enumeration starts, and
        /// a failed lookup yields an empty sequence.
        /// </summary>
        public IEnumerable<IPAddress> GetLocalIpAddresses(AddressFamily addressFamily)
        {
            IPHostEntry my;
            if (TryGetLocalIpHost(out my))
            {
                foreach (IPAddress ipAddress in my.AddressList)
                {
                    if (ipAddress.AddressFamily == addressFamily)
                    {
                        yield return ipAddress;
                    }
                }
            }
        }

        public bool TryGetLocalIpHost(out IPHostEntry myEntry)
        {
            string notUsed;
            return TryGetLocalIpHost(out myEntry, out notUsed);
        }

        /// <summary>
        /// On failure myEntry is null. myName still holds the host name if only the DNS lookup
        /// failed, and is null if the name could not be read.
        /// </summary>
        public bool TryGetLocalIpHost(out IPHostEntry myEntry, out string myName)
        {
            myEntry = null;
            if (TryGetLocalHostName(out myName))
            {
                try
                {
                    myEntry = Dns.GetHostEntry(myName);
                    return true;
                }
                catch (SocketException)
                {
                    // Ignore
                }
                catch (ArgumentException)
                {
                    // Ignore
                }
            }

            return false;
        }

        public bool TryGetLocalHostName(out string thisMachineName)
        {
            try
            {
                thisMachineName = Dns.GetHostName();
                return true;
            }
            catch (SocketException)
            {
                // ignore
            }

            thisMachineName = null;
            return false;
        }

        [DllImport("kernel32.dll")]
        private static extern void GetNativeSystemInfo(
            ref SystemInfo lpSystemInfo);

        [DllImport("kernel32.dll")]
        private static extern void GetSystemInfo(
            ref SystemInfo lpSystemInfo);

        /// <summary>
        /// From version 5.1 on, GetNativeSystemInfo reports the machine's architecture even to a
        /// 32-bit process under WOW64; older versions use GetSystemInfo. A 32-bit process on 6.1
        /// thus gets code 9 and returns X64.
        /// </summary>
        public CpuArchitecture GetArchitecture()
        {
            SystemInfo si = new SystemInfo();

            // Get Native
            if (System.Environment.OSVersion.Version.Major > 5 ||
                System.Environment.OSVersion.Version.Major == 5 &&
                System.Environment.OSVersion.Version.Minor >= 1)
            {
                GetNativeSystemInfo(ref si);
            }
            else
            {
                GetSystemInfo(ref si);
            }

            // AMD64 and IA64 both map to X64, and any other code returns Unknown.
            switch (si.ProcessorArchitecture)
            {
                case ProcessorArchitectureAmd64:
                case ProcessorArchitectureIa64:

                    return CpuArchitecture.X64;

                case ProcessorArchitectureIntel:

                    return CpuArchitecture.X86;
            }

            return CpuArchitecture.Unknown;
        }

        [DllImport("dwmapi.dll")]
        private static extern void DwmIsCompositionEnabled(
            ref bool pfEnabled);

        #endregion

        #region Other Public Methods

        /// <summary>
        /// The version check runs before the native call, so dwmapi.dll, which is absent before
        /// Vista, is never loaded on older systems.
        /// </summary>
        public bool IsAeroThemeEnabled()
        {
            // Only windows vista can support the Aero theme, however, vista is not guaranteed
            // to support it.
            if (System.Environment.OSVersion.Version.Major < 6)
                return false;

            // Assume Aero theme not enabled
            bool result = false;

            // call the API
            DwmIsCompositionEnabled(ref result);

            // return the result of the API call
            return result;
        }

        /// <summary>
        /// Traced examples: 5.0 gives Unsupported, 5.1 or 5.2 gives XP, 6.0 gives Vista and 6.1
        /// gives Windows7. 6.2 breaks out and 10.0 matches no case, so both reach Unknown. Any
        /// platform besides the two Windows ones is Unsupported.
        /// </summary>
        public OperatingSystem GetOsVersion()
        {
            switch (_osVersionDetails.Platform)
            {
                case PlatformID.Win32Windows: // Win9x
                    return OperatingSystem.Unsupported;

                case PlatformID.Win32NT:
                {
                    int major = _osVersionDetails.Version.Major;
                    switch (major)
                    {
                        case 3: // NT 3.51
                        case 4: // NT 4
                            return OperatingSystem.Unsupported;

                        case 5: // 2000 or XP
                            if (_osVersionDetails.Version.Minor > 0)
                                return OperatingSystem.XP;
                            return OperatingSystem.Unsupported;

                        case 6:
                            switch (_osVersionDetails.Version.Minor)
                            {
                                case 0: // Vista
                                    return OperatingSystem.Vista;
                                case 1: // Windows 7
                                    return OperatingSystem.Windows7;
                            }
                            break;
                    }

                    return OperatingSystem.Unknown;
                }
            }

            return OperatingSystem.Unsupported;
        }

        #endregion

        #region Private Methods

        [NoThrow]
        private bool IsCorporateDomain(string fdq)
        {
            // Only the last two dot-separated labels are kept for the comparison. For "x.y.z",
            // periodIndex is 3, the backward search over indices 2 to 0 finds 1, and "y.z" is
            // compared. A name with one period or none is compared whole.
            int periodIndex = fdq.LastIndexOf('.');
            int prevPeriodIndex = (periodIndex > 0) ? fdq.LastIndexOf('.', periodIndex - 1, periodIndex) : -1;
            fdq = fdq.Substring(prevPeriodIndex + 1);

            foreach (string netbiosDomainName in _corporateDomains)
            {
                if (string.Compare(fdq, netbiosDomainName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        private void SetUserDomain()
        {
            _userDomainName = System.Environment.UserDomainName;
        }

        private static ArrayList AddCorporateDomains()
        {
            // The entries are matched case-insensitively in IsCorporateDomain. An entry without a
            // period can match only a name that contains none.
            return new ArrayList(new string[] {"CORP.EXAMPLE", "CORPNET"});
        }

        [NoThrow]
        private static string FriendlyDomainToLdapDomain(string friendlyDomainName)
        {
            string domainName = friendlyDomainName;

            try
            {
                // Asks Active Directory for the domain with the given name and returns its Name.
                // Any exception leaves the input returned unchanged.
                DirectoryContext context = new DirectoryContext(DirectoryContextType.Domain, friendlyDomainName);
                Domain objDomain = Domain.GetDomain(context);
                domainName = objDomain.Name;
            }
            catch (ActiveDirectoryObjectNotFoundException)
            {
            }
            catch
            {
            }

            return domainName;
        }

        #endregion
    }
}
