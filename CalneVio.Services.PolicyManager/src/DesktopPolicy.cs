/*
 * Reads a fixed set of desktop feature switches once, in the static constructor, and exposes them
 * as read-only static booleans. Each switch starts from a hard-coded default, then is replaced by
 * the result of GetPolicyRegistryValueBool, which receives the registry value name and that
 * default as its fallback argument. One switch has an extra step: a per-user registry value can
 * turn it back on after policy turned it off. Nothing in this class reads the registry again after
 * that.
 */
using static Torrora.Common.Utilities.RegistryManager;
using Microsoft.Win32;


namespace CalneVio.Services.PolicyManager
{
    /// <summary>
    /// All members are static, so every caller in the process sees the same values.
    /// </summary>
    public class DesktopPolicy : DesktopPolicyBase
    {
        private static bool _gallaviaIdEnabled;
        private static bool _wifiDesktopEnabled;
        private static bool _deviceSwitchEnabled;

        private static bool _desktopAutoLaunchEnabled;
        private static bool _desktopAutoLaunchDeviceConnectEnabled;

        private static bool _fullDeviceWizardEnabled;

        /// <summary>
        /// Unlike the other switches, these two start as false.
        /// </summary>
        private static bool _pimSyncOutlookExpressEnabled;
        private static bool _picSyncWindowsNativeEnabled;

        /// <summary>
        /// The runtime runs this once, before first use of the class. Defaults must be assigned
        /// before the registry reads because each read passes the current field value as its
        /// fallback.
        /// </summary>
        static DesktopPolicy()
        {
            //-- Initialize policy values
            {
                _gallaviaIdEnabled = true;
                _wifiDesktopEnabled = true;
                _deviceSwitchEnabled = true;

                _desktopAutoLaunchEnabled = true;
                _desktopAutoLaunchDeviceConnectEnabled = true;

                _fullDeviceWizardEnabled = true;

                _pimSyncOutlookExpressEnabled = false;
                _picSyncWindowsNativeEnabled = false;
            }

            //-- Retrieve policy values from registry
            {
                // This read must come before the override check below, which runs only when this
                // result is false.
                _gallaviaIdEnabled = GetPolicyRegistryValueBool("GallaViaIdEnabled", _gallaviaIdEnabled);

                // SDK-130, TCC-303: Allow users to login with a different GallaVia ID account when using the sandbox infrastructure
                if (!_gallaviaIdEnabled)
                {
                    // OpenSubKey with a single argument opens the key read-only, and the using
                    // block disposes it. A missing key returns null, and the policy result then
                    // stands.
                    using (var regKey = Registry.CurrentUser.OpenSubKey(@"Software\Research In Motion\GallaViaId"))
                    {
                        if (regKey != null)
                        {
                            // Only the value's presence is tested, since a missing value yields
                            // the null default. For example, policy false plus any stored value,
                            // whatever its content, gives true.
                            var regValue = regKey.GetValue(@"bbid_server_override", null);
                            if (regValue != null)
                            {
                                _gallaviaIdEnabled = true;
                            }
                        }
                    }
                }

                _wifiDesktopEnabled = GetPolicyRegistryValueBool("WifiDesktopEnabled", _wifiDesktopEnabled);
                _deviceSwitchEnabled = GetPolicyRegistryValueBool("DeviceSwitchEnabled", _deviceSwitchEnabled);

                _desktopAutoLaunchEnabled = GetPolicyRegistryValueBool("DesktopAutoLaunchEnabled", _desktopAutoLaunchEnabled);
                _desktopAutoLaunchDeviceConnectEnabled = GetPolicyRegistryValueBool("DesktopAutoLaunchDeviceConnectEnabled", _desktopAutoLaunchDeviceConnectEnabled);

                _fullDeviceWizardEnabled = GetPolicyRegistryValueBool("FullDeviceWizardEnabled", _fullDeviceWizardEnabled);

                _pimSyncOutlookExpressEnabled = GetPolicyRegistryValueBool("PimSyncOutlookExpressEnabled", _pimSyncOutlookExpressEnabled);
                // The registry name PimSyncWindowsNativeEnabled feeds the field
                // _picSyncWindowsNativeEnabled, which backs the PimSyncWindowsNativeEnabled
                // property.
                _picSyncWindowsNativeEnabled = GetPolicyRegistryValueBool("PimSyncWindowsNativeEnabled", _picSyncWindowsNativeEnabled);
            }
        }

        /// <summary>
        /// Every property below follows this pattern: the getter returns the field loaded at
        /// startup, and the private setter writes only when the new value differs.
        /// </summary>
        public static bool GallaViaIdEnabled
        {
            get
            {
                return _gallaviaIdEnabled;
            }
            private set
            {
                if (value != _gallaviaIdEnabled)
                {
                    _gallaviaIdEnabled = value;
                }
            }
        }

        public static bool WifiDesktopEnabled
        {
            get
            {
                return _wifiDesktopEnabled;
            }
            private set
            {
                if (value != _wifiDesktopEnabled)
                {
                    _wifiDesktopEnabled = value;
                }
            }
        }

        public static bool DeviceSwitchEnabled
        {
            get
            {
                return _deviceSwitchEnabled;
            }
            private set
            {
                if (value != _deviceSwitchEnabled)
                {
                    _deviceSwitchEnabled = value;
                }
            }
        }

        public static bool DesktopAutoLaunchEnabled
        {
            get
            {
                return _desktopAutoLaunchEnabled;
            }
            private set
            {
                if (value != _desktopAutoLaunchEnabled)
                {
                    _desktopAutoLaunchEnabled = value;
                }
            }
        }

        public static bool DesktopAutoLaunchDeviceConnectEnabled
        {
            get
            {
                return _desktopAutoLaunchDeviceConnectEnabled;
            }
            private set
            {
                if (value != _desktopAutoLaunchDeviceConnectEnabled)
                {
                    _desktopAutoLaunchDeviceConnectEnabled = value;
                }
            }
        }

        public static bool FullDeviceWizardEnabled
        {
            get
            {
                return _fullDeviceWizardEnabled;
            }
            private set
            {
                if (value != _fullDeviceWizardEnabled)
                {
                    _fullDeviceWizardEnabled = value;
                }
            }
        }

        public static bool PimSyncOutlookExpressEnabled
        {
            get
            {
                return _pimSyncOutlookExpressEnabled;
            }
            private set
            {
                if (value != _pimSyncOutlookExpressEnabled)
                {
                    _pimSyncOutlookExpressEnabled = value;
                }
            }
        }

        /// <summary>
        /// Returns _picSyncWindowsNativeEnabled, the field filled from the
        /// PimSyncWindowsNativeEnabled registry value.
        /// </summary>
        public static bool PimSyncWindowsNativeEnabled
        {
            get
            {
                return _picSyncWindowsNativeEnabled;
            }
            private set
            {
                if (value != _picSyncWindowsNativeEnabled)
                {
                    _picSyncWindowsNativeEnabled = value;
                }
            }
        }

    }
}
