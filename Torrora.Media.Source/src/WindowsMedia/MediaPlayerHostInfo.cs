/*
 * Answers a media player control's host queries: service type "Remote", the current process name
 * as application name, and E_NOTIMPL with null outputs for the scriptable object and custom UI
 * file.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Torrora.Media.Source.WindowsMedia
{
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    internal class MediaPlayerHostInfo : IWMPRemoteMediaServices
    {
        public string GetServiceType()
        {
            return "Remote";
        }

        public string GetApplicationName()
        {
            return Process.GetCurrentProcess().ProcessName;
        }

        public HResults GetScriptableObject(out string name, out object dispatch)
        {
            name = null;
            dispatch = null;

            return HResults.E_NOTIMPL;
        }

        public HResults GetCustomUIMode(out string file)
        {
            file = null;

            return HResults.E_NOTIMPL;
        }
    }
}
