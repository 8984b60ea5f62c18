/*
 * Builds the full path of the auto-launch Lua config file beside the entry assembly, lower-cased
 * as a whole, and recomputes it on every property read.
 */
using System.IO;
using System.Reflection;

namespace CalneVio.Common.Constants
{
    public static class AutoLaunchConstants
    {
        public const string AutoLaunchConfigFileFilePart = @"CalneVio.AutoLaunch.Lua";

        public static string AutoLaunchConfigFile
        {
            get
            {
                string baseDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                string fullPath = Path.Combine(baseDir, AutoLaunchConfigFileFilePart);
                return fullPath.ToLower();
            }
        }
    }
}
