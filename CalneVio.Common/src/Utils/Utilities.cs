/*
 * Answers questions about the installation for logs and diagnostics reports. GetFileInfo maps a
 * component to a fixed path under the system, drivers, Windows or common program files folder
 * through GetComponentPath, then reads that file's version. The other members stand alone: a
 * bitness check, an e-mail address check, and a lookup of an open window's handle by type. Nothing
 * is cached, so each call reads the environment or the file system again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Mail;

namespace CalneVio.Common.Utils
{
    /// <summary>
    /// Facts about the installation: the versions of the installed components and the process
    /// bitness, for the logs and the diagnostics reports.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// The components whose versions are reported. Several names stand for one component; the
        /// parts of the program name them differently.
        /// </summary>
        public enum InstalledComponents
        {
            /// <summary>
            /// Each alias has the value of the first member of its group. Passing COMPONENT_LOADER
            /// therefore reaches the AppLoader case below, and the enum's ToString may give any
            /// name of the group.
            /// </summary>
            AppLoader,
            ApplicationLoader = AppLoader,
            COMPONENT_LOADER = AppLoader,
            GallaViaDesktop = AppLoader,

            DeviceManager,
            DeviceManagerSys = DeviceManager,
            COMPONENT_RIMDEVICEMANAGER = DeviceManager,
            GallaViaDeviceManager = DeviceManager,

            BBDevMgr,
            BbDevManagerDll = BBDevMgr,
            COMPONENT_BBDEVMGR = BBDevMgr,
            GallaViaDevHIDPipe = BBDevMgr,

            UsbDriver,
            UsbDrivers = UsbDriver,
            COMPONENT_USBDRIVER = UsbDriver,
            RIMUSBDriver = UsbDriver,
            GallaViaWinChipUsbDriver = UsbDriver,

            SerialUsbDriver,
            SerialUsbDrivers = SerialUsbDriver,
            COMPONENT_USBSERIALDRIVER = SerialUsbDriver,
            RIMUSBSerialDriver = SerialUsbDriver,
            GallaViaSerialUsbDriver = SerialUsbDriver,

            PlaybookRndisDriverInterface,
            PBRNDISDriverInterface = PlaybookRndisDriverInterface,
            COMPONENT_TABLETDRIVER = PlaybookRndisDriverInterface,

            GallaViaResourceBundle,
            MicrosoftCRuntime,
            MicrosoftOLE,
            MicrosoftMsiupdate,
            MicrosoftNET40,
            MicrosoftNET = MicrosoftNET40,
            MicrosoftMDAC
        }

        /// <summary>True for a 32-bit process on 64-bit Windows.</summary>
        public static bool IsWow64Process
        {
            // A 64-bit process gives false, and so does any process on 32-bit Windows.
            get { return Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess; }
        }

        /// <summary>The file version of the component; null when it is not installed.</summary>
        public static string GetFileInfo(InstalledComponents component)
        {
            // A component with no case in the switch gets an empty path, so it is reported like a
            // missing file.
            string path = GetComponentPath(component);
            // File.Exists is false for an empty path and for a folder, and it does not throw. Both
            // cases give null here.
            if (!File.Exists(path))
            {
                return null;
            }
            return FileVersionInfo.GetVersionInfo(path).FileVersion;
        }

        /// <summary>True when the text is one e-mail address (name@domain), nothing more.</summary>
        public static bool IsValidEmailAddress(string emailAddress)
        {
            try
            {
                return new MailAddress(emailAddress).Address == emailAddress;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static string GetComponentPath(InstalledComponents component)
        {
            // The system folder of the running process is used. On 64-bit Windows, a 32-bit
            // process sees its own redirected view of this folder.
            string system = Environment.GetFolderPath(Environment.SpecialFolder.System);
            string drivers = Path.Combine(system, "drivers");
            string common = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "ZalroLia");
            switch (component)
            {
                // For example, RIMUSBDriver equals UsbDriver, so it resolves to DeviceUsb.sys in
                // the drivers folder.
                case InstalledComponents.AppLoader:
                    return Path.Combine(common, @"AppLoader\Loader.exe");
                case InstalledComponents.DeviceManager:
                    return Path.Combine(drivers, "DeviceManager.sys");
                case InstalledComponents.BBDevMgr:
                    return Path.Combine(system, "BbDevMgr.dll");
                case InstalledComponents.UsbDriver:
                    return Path.Combine(drivers, "DeviceUsb.sys");
                case InstalledComponents.SerialUsbDriver:
                    return Path.Combine(drivers, "DeviceSerialUsb.sys");
                case InstalledComponents.PlaybookRndisDriverInterface:
                    return Path.Combine(drivers, "DeviceRndis.sys");
                case InstalledComponents.GallaViaResourceBundle:
                    return Path.Combine(common, @"Desktop\ResourceBundle.dll");
                case InstalledComponents.MicrosoftCRuntime:
                    return Path.Combine(system, "msvcr100.dll");
                case InstalledComponents.MicrosoftOLE:
                    return Path.Combine(system, "ole32.dll");
                case InstalledComponents.MicrosoftMsiupdate:
                    return Path.Combine(system, "msi.dll");
                case InstalledComponents.MicrosoftNET40:
                    // This path is fixed to the 32-bit framework folder and one framework build
                    // number, whatever the process bitness.
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"Microsoft.NET\Framework\v4.0.30319\clr.dll");
                case InstalledComponents.MicrosoftMDAC:
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"System\ado\msado15.dll");
                // Any value outside the listed cases comes here, such as a cast integer.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The window handle of the first open window of the given type; IntPtr.Zero when none is open (CalneVio.CertSync).
        /// </summary>
        public static IntPtr GetHwndByWindowType(Type windowType)
        {
            // Windows are checked in the order the application lists them, and the first match
            // wins.
            foreach (System.Windows.Window window in System.Windows.Application.Current.Windows)
            {
                // IsInstanceOfType also matches subclasses of the given type.
                if (windowType.IsInstanceOfType(window))
                    return new System.Windows.Interop.WindowInteropHelper(window).Handle;
            }
            return IntPtr.Zero;
        }
    }
}
