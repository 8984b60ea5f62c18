using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace iAnywhere.SyncApi.Translators
{
    /// <summary>
    /// Utility class to access SOH/Studio settings.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class RegistryManager
    {
        private static String currentTranslatorName;
        private static String oemID;
        private static String registryPath;
        private static String translatorRegistryPath;

        static bool Initialize()
        {
            // The translator name is the name of the folder holding this assembly, and the OEM ID
            // is the name of the folder two levels above it.
            String dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            currentTranslatorName = Path.GetFileName(dir);

            DirectoryInfo dirs = new DirectoryInfo(dir + "\\..\\..");
            if (!dirs.Exists)
            {
                return false;
            }
            oemID = Path.GetFileName(dirs.FullName);
            // initialized is set before the registry paths are built; TranslatorsPath below reads
            // the registry through GetValue, which returns null while initialized is false.
            initialized = true;

            registryPath = @"SOFTWARE\Extended Systems\XCPCSync.OEM\" + oemID;
            // TranslatorsPath is read here from the OEM key built on the previous line, so that
            // line must come first.
            translatorRegistryPath = registryPath + "\\" + TranslatorsPath + "\\" + currentTranslatorName;

            return true;
        }
    
        /// <summary>
        /// The name of the Translator.
        /// </summary>
        public static string CurrentTranslatorName
        {
            get { return currentTranslatorName; }
        }

        /// <summary>
        /// Static initializers run in textual order, so fields declared above this line are already
        /// in place when Initialize runs; if Initialize returns false, every registry read below
        /// yields null or its default.
        /// </summary>
        private static bool initialized = Initialize();

        /// <summary>
        /// The path to the XCP Sync install
        /// </summary>
        public static String InstallPath
        {
            get { return GetStringValue(false, "Path"); }
        }

        /// <summary>
        /// The path, relative to SOH install location, that contains Language DLLs and the Translators
        /// </summary>
        public static String TranslatorsPath
        {
            get { return GetStringValue(false, "TranslatorsPath"); }
        }

        /// <summary>
        /// The ISO country code of the current Sync language environment
        /// </summary>
        public static String DefaultLanguageID
        {
            get { return GetStringValue(false, "DefaultLangId"); }
        }

        /// <summary>
        /// The current detail level of verbose traces.
        /// </summary>
        public static int VerboseLevel
        {
            get { return GetIntValue(false, "VerboseLevel"); }
        }

        /// <summary>
        /// The current user's XCP Sync Server's data path, to be stored in HKEY_CURRENT_USER
        /// </summary>
        public static String UserDataPath
        {
            get { return GetStringValue(true, "UserDataPath"); }
        }

        /// <summary>
        /// Gets a string value under the IM Server OEM key.
        /// </summary>
        /// <param name="userSetting">Get the local machine or current user's registry setting.</param>
        /// <param name="name">Name of the value</param>
        public static String GetStringValue(bool userSetting, String name)
        {
            // Reads from the OEM root key, not the translator-specific key.
            return GetStringValue(userSetting, registryPath, name, null);
        }

        /// <summary>
        /// Gets an integer value under the IM Server OEM key.
        /// </summary>
        /// <param name="userSetting">Get the local machine or current user's registry setting.</param>
        /// <param name="name">Name of the value</param>
        public static int GetIntValue(bool userSetting, String name)
        {
            return GetIntValue(userSetting, registryPath, name, 0);
        }

        /// <summary>
        /// Loads the string value with the given path relative to the Translator-specific configuration path. 
        /// If the value could not be found, null is returned.
        /// </summary>
        /// <param name="name">The name of the string value to get.</param>
        /// <returns>The string value with the given name or null if it could not be found.</returns>
        public static string GetTranslatorStringValue(string name)
        {
            return GetStringValue(false, translatorRegistryPath, name, null);
        }

        /// <summary>
        /// Loads the int value with the given path relative to the Translator-specific configuration path. 
        /// If the value could not be found, defaultValue is returned.
        /// </summary>
        /// <param name="name">The name of the int value to get.</param>
        /// <param name="defaultValue">The value to return if the key could not be found.</param>
        /// <returns>The int value with the given name or defaultValue if it could not be found.</returns>
        public static int GetTranslatorIntValue(string name, int defaultValue)
        {
            return GetIntValue(false, translatorRegistryPath, name, defaultValue);
        }

        private static String GetStringValue(bool userSetting, String path, String name, String defaultValue)
        {
            Object value = GetValue(userSetting, path, name);
            if (value != null)
            {
                return value.ToString();
            }
            return defaultValue;
        }

        private static int GetIntValue(bool userSetting, String path, String name, int defaultValue)
        {
            Object value = GetValue(userSetting, path, name);
            // Values absent from the registry, and values Convert.ToInt32 cannot handle, both fall
            // back to defaultValue.
            if (value == null)
            {
                return defaultValue;
            }
            try
            {
                return Convert.ToInt32(value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Returns null if initialization failed or on any error, including a missing subkey, where
        /// OpenSubKey returns null and the GetValue call throws.
        /// </summary>
        private static Object GetValue(bool userSetting, String path, String name)
        {
            if (!initialized)
            {
                return null;
            }

            try
            {
                // userSetting selects HKEY_CURRENT_USER; otherwise HKEY_LOCAL_MACHINE is used.
                RegistryKey hive = userSetting ? Registry.CurrentUser : Registry.LocalMachine;
                // Opened read-only.
                RegistryKey subkey = hive.OpenSubKey(path, false);
                Object value = subkey.GetValue(name);
                subkey.Close();
                return value;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public RegistryManager()
        {
        }
    }
}
