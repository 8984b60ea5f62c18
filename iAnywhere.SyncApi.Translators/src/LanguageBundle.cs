using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace iAnywhere.SyncApi.Translators
{
    /// <summary>
    /// Defines a language bundle for use by XCP Sync.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LanguageBundle
    {
        IntPtr hLib = IntPtr.Zero;
        const int MaxStringLength = 256;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr LoadLibrary(String lpFileName);

        [DllImport("kernel32.dll")]
        static extern bool FreeLibrary(IntPtr hInstance);

        [DllImport("user32", CharSet=CharSet.Auto)]
        private static extern int LoadString (IntPtr hInstance, uint wID, StringBuilder lpBuffer, int nBufferMax);

        /// <summary>
        /// Creates a LanguageBundle using the current language.
        /// </summary>
        public LanguageBundle()
        {
            // Load the current language.
            String languagePath = RegistryManager.InstallPath + "\\" + RegistryManager.TranslatorsPath + "\\" +
                RegistryManager.CurrentTranslatorName + "\\" + RegistryManager.GetTranslatorStringValue("ResourceRoot") +
                RegistryManager.DefaultLanguageID + ".dll";
            
			// The path is built by plain concatenation of registry values; if any lookup returned
			// null it contributes nothing, and the resulting path fails the existence check.
			if (!LoadLanguageDLL(languagePath))
            {
                throw new Exception("Language resource file could not be loaded");
            }
        }

        /// <summary>
        /// Loads the specified language DLL for use.
        /// </summary>
        /// <param name="path">The path to the language DLL to load.</param>
        /// <returns>True if load succeeded, false otherwise.</returns>
        public bool LoadLanguageDLL(String path)
        {
            // Any previously loaded language DLL is released first, so a failed reload leaves hLib
            // at zero rather than pointing at the old library.
            if (!hLib.Equals(IntPtr.Zero))
            {
                FreeLibrary(hLib);
                hLib = IntPtr.Zero;
            }
            // Checking existence first returns false for a missing file without calling
            // LoadLibrary.
            if (!File.Exists(path))
            {
                return false;
            }

            hLib = LoadLibrary(path);
            return ! hLib.Equals(IntPtr.Zero);
        }

        /// <summary>
        /// Returns the String resource with the specified ID from the current language DLL.
        /// </summary>
        /// <param name="id">The ID of the String to load from the resource DLL.</param>
        /// <returns>The request String, or null if the resource with the specified ID could not be found.</returns>
        public String GetString(uint id)
        {
            // LoadString truncates to the buffer size, so strings are capped at 256 characters
            // including the terminator.
            StringBuilder buffer = new StringBuilder(MaxStringLength);

            // A zero return means the ID is absent or no library is loaded, so callers receive
            // null rather than an empty string.
            if (LoadString(hLib, id, buffer, buffer.Capacity) == 0)
                return null;

            return buffer.ToString();
        }
    }
	
}
