using System.Collections;
using Microsoft.Win32;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// The programs installed on the machine, as Windows lists them for uninstalling (HKLM ...\Uninstall, and the
    /// 32-bit view on a 64-bit system): by display name, each with its install folder. A name that is not
    /// installed gives null (the media sources, Torrora.Media.Source, find iTunes so).
    /// </summary>
    public class InstalledApplications
    {
        private static readonly string[] UninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        public Hashtable GetApplications()
        {
            var applications = new Hashtable();
            foreach (var uninstallKey in UninstallKeys)
            {
                using (var key = Registry.LocalMachine.OpenSubKey(uninstallKey))
                {
                    if (key == null)
                    {
                        continue;
                    }
                    foreach (var subKeyName in key.GetSubKeyNames())
                    {
                        using (var subKey = key.OpenSubKey(subKeyName))
                        {
                            var name = subKey == null ? null : subKey.GetValue("DisplayName") as string;
                            if (name != null && !applications.ContainsKey(name))
                            {
                                applications[name] = new RegistryApplicationDefinition(name, subKey.GetValue("InstallLocation") as string);
                            }
                        }
                    }
                }
            }
            return applications;
        }
    }

    /// <summary>An installed program: its display name and install folder (with its trailing separator).</summary>
    public class RegistryApplicationDefinition
    {
        public RegistryApplicationDefinition(string name, string installLocation)
        {
            Name = name;
            InstallLocation = installLocation;
        }

        public string Name { get; private set; }

        public string InstallLocation { get; private set; }
    }
}
