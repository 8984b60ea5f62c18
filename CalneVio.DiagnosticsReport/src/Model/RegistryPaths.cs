/*
 * Holds constant strings: a registry key path relative to a hive and two names used beneath it.
 */
namespace CalneVio.DiagnosticsReport.Model
{
    public static class RegistryPaths
    {
        public const string InstallerPath = @"Software\ZalroLia\Common\Installations";

        public const string InstallerDesktop = @"Desktop 10";
        public const string InstallerDesktopBundle = @"BundleNumber";
    }
}
