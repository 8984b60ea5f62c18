using Microsoft.Win32;

namespace Torrora.Common.Utilities
{
    public partial class RegistryManager
    {
        /// <summary>
        /// Base of the desktop policy switches: values an administrator sets under the desktop
        /// policy key, read from HKLM first and then HKCU. Read on every access, so a policy change
        /// shows without a restart.
        /// </summary>
        public class DesktopPolicyBase
        {
            public const string RegkeyDesktopPolicy = @"Software\Policies\Research In Motion\GallaVia Desktop";

            /// <summary>
            /// Whether internal diagnostics (crash reporter launch, screenshots, log submission) are
            /// enabled; off unless the policy value turns it on.
            /// </summary>
            public static bool InternalLogsEnabled
            {
                get { return GetPolicyRegistryValueBool("InternalLogsEnabled", false); }
            }

            /// <summary>
            /// A DWORD counts as true when non-zero; a string may be "true"/"false" or a number. A
            /// missing or unreadable value gives defaultValue.
            /// </summary>
            protected static bool GetPolicyRegistryValueBool(string valueName, bool defaultValue)
            {
                object value = GetRegKey(RegkeyDesktopPolicy, valueName, Registry.LocalMachine)
                               ?? GetRegKey(RegkeyDesktopPolicy, valueName, Registry.CurrentUser);
                if (value is int)
                {
                    return (int)value != 0;
                }

                bool parsedBool;
                int number;
                if (value != null && bool.TryParse(value.ToString(), out parsedBool))
                {
                    return parsedBool;
                }
                if (value != null && int.TryParse(value.ToString(), out number))
                {
                    return number != 0;
                }
                return defaultValue;
            }
        }
    }
}
