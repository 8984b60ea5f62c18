/*
 * Detects whether the installed Outlook is a 64-bit build by reading the Windows registry. The
 * version comes from the default value of the Outlook.Application\CurVer class key. From version
 * 14 on, the Bitness value under that version's Office key decides, and the answer is cached for
 * the process in Is64BitClient.
 */
using System;
using Microsoft.Win32;


namespace CalneVio.DataSync.Organizer.Model
{
    class OutlookUtility
    {
        const string OutlookCurVerRegKey = "Outlook.Application\\CurVer";
        const string MSOfficeRegKey = "Software\\Microsoft\\Office";
        const string OutlookRegKey = "Outlook";
        const string BitnessRegVal = "Bitness";
        const string Bitness64Bit = "x64";
        const int Outlook2010Version = 14;

        /// <summary>
        /// Returns true only when a non-empty version suffix was found; OutlookVersion is always
        /// assigned, as "" on failure.
        /// </summary>
        public static bool GetOutlookVersion(out string OutlookVersion)
        {
            OutlookVersion = "";
            RegistryKey curver = Registry.ClassesRoot.OpenSubKey(OutlookCurVerRegKey);
            if (curver != null)
            {
                if (curver.GetValueKind(null) == RegistryValueKind.String)
                {
                    // value will be something in the form "Outlook.Application.14"
                    string ver = curver.GetValue(null).ToString();
                    int index;
                    // Takes the text after the last dot, e.g. "Outlook.Application.16" gives "16";
                    // a string with no dot, a dot only at the start or a trailing dot yields
                    // nothing.
                    if ((index = ver.LastIndexOf('.')) > 0 && (index + 1) < ver.Length)
                        OutlookVersion = ver.Substring(index + 1);
                }
                curver.Close();
            }
            return OutlookVersion.Length > 0;
        }

        public static bool Is64BitOutlook()
        {
            try
            {
                // As of Office 2010 it is possible to install 32 bit and 64 bit outlook side-by-side,
                // thus you may not be able to determine Outlook bitness using the x64 registry string.
                string OutlookVersion;
                // Versions below 14 return false without checking Bitness. A non-numeric suffix
                // makes Int32.Parse throw, which is logged below and reported as false.
                if (GetOutlookVersion(out OutlookVersion) && Int32.Parse(OutlookVersion) >= Outlook2010Version)
                {
                    // e.g. version "14" gives Software\Microsoft\Office\14.0\Outlook under HKLM.
                    string OutlookBitnessRegKey = MSOfficeRegKey + "\\" + OutlookVersion + ".0\\" + OutlookRegKey;
                    RegistryKey outlook = Registry.LocalMachine.OpenSubKey(OutlookBitnessRegKey);
                    if (outlook != null)
                    {
                        string BitnessValue = "";
                        if (outlook.GetValueKind(BitnessRegVal) == RegistryValueKind.String)
                        {
                            BitnessValue = outlook.GetValue(BitnessRegVal).ToString();
                        }
                        outlook.Close();

                        // Case-insensitive, so "X64" also counts; a non-string Bitness leaves the
                        // empty string and gives false.
                        return (String.Compare(BitnessValue, Bitness64Bit, true) == 0);
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.Logger.Warn("Failed to determine if Outlook is 64-bit", ex);
            }
            return false;
        }

        /// <summary>
        /// Null until first read; afterwards it holds the result for the rest of the process, so
        /// later registry changes are not seen.
        /// </summary>
        private static bool? _is64BitClient = null;

        public static bool Is64BitClient
        {
            get 
            {
                if (!_is64BitClient.HasValue)
                {
                    _is64BitClient = Is64BitOutlook();
                }
                return _is64BitClient.Value; 
            }
        }
    }
}
