using System;
using System.Runtime.InteropServices;
using System.Text;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem.Shell
{
    /// <summary>
    /// Win32 calls the shell thumbnail extraction needs: the path of an item id list and the release
    /// of the GDI bitmap the extractor hands back.
    /// </summary>
    public static class NativeMethodsForShell
    {
        /// <summary>Nonzero when the id list has a file-system path, which is written to path.</summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHGetPathFromIDList(ComMemorySafeHandle pidl, StringBuilder path);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
    }

    public static class NativeConstants
    {
        /// <summary>The longest Win32 path, in characters, with its terminating null.</summary>
        public const int MAX_PATH = 260;
    }
}
