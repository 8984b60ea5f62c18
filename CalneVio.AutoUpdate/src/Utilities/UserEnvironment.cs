using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32;

namespace CalneVio.AutoUpdate.Utilities
{
    /// <summary>
    /// What the current user and process may do for an install: Windows before Vista (no UAC), membership of the
    /// Administrators group, UAC switched on, and whether this process runs elevated. Read once when made.
    /// Written from AutoUpdateModel's UserCanInstall and IsProcessElevated (the native half that held it is lost).
    /// </summary>
    public class UserEnvironment
    {
        private const int TokenElevationType = 18;
        private const int TokenElevationTypeLimited = 3;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr tokenHandle, int tokenInformationClass, out int tokenInformation, int tokenInformationLength, out int returnLength);

        public UserEnvironment()
        {
            PreVista = Environment.OSVersion.Version.Major < 6;
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                ProcessElevated = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                if (!PreVista)
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System"))
                    {
                        UacEnabled = key != null && Convert.ToInt32(key.GetValue("EnableLUA", 0)) != 0;
                    }
                }

                // Under UAC an administrator runs with a limited token that holds the Administrators group for deny
                // only; the token's elevation type tells that such a user can elevate.
                int elevationType, length;
                UserAdmin = ProcessElevated || (!PreVista &&
                    GetTokenInformation(identity.Token, TokenElevationType, out elevationType, sizeof(int), out length) &&
                    elevationType == TokenElevationTypeLimited);
            }
        }

        public bool PreVista { get; private set; }

        public bool UserAdmin { get; private set; }

        public bool UacEnabled { get; private set; }

        public bool ProcessElevated { get; private set; }
    }
}
