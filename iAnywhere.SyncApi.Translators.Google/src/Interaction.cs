/*
 * Exposes the fixed key strings "DataSources" and "Password" as static read-only properties; the
 * class holds no state.
 */
using System.Runtime.InteropServices;

namespace iAnywhere.SyncApi.Translators.Google
{
    [ComVisible(false)]
    public class Interaction
    {
        public static string DataSources
        {
            get { return "DataSources"; }
        }

        public static string Password
        {
            get { return "Password"; }
        }

        public Interaction()
        {
        }
    }
    
}
