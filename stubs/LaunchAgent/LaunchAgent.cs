// Stand-in for the native launch agent's registration API (CalneVio.Services.Native.LaunchAgent), written from the
// Shell's calls (ApplicationOptionsViewModel, FirstLaunchOptionsViewModel): the agent keeps the programs to start on
// device connection, each with its command-line arguments. Here the list is a per-user registry key the agent reads.
using Microsoft.Win32;

namespace CalneVio.Services.Native.LaunchAgent
{
    public static class LaunchAgent
    {
        /// <summary>Per-user list of registered programs: value name = program path, value = its arguments.</summary>
        public const string RegistrationKey = @"Software\Example Vendor\GallaVia\LaunchAgent\Applications";

        public static bool IsApplicationRegistered(string applicationPath)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistrationKey))
            {
                return key != null && key.GetValue(applicationPath) != null;
            }
        }

        public static void RegisterApplication(string applicationPath, string arguments)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistrationKey))
            {
                key.SetValue(applicationPath, arguments ?? string.Empty);
            }
        }

        public static void UnregisterApplication(string applicationPath)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistrationKey, true))
            {
                if (key != null)
                {
                    key.DeleteValue(applicationPath, false);
                }
            }
        }
    }
}
