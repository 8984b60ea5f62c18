// Release of the engine's COM objects, which the Sync API does everywhere by Marshal.ReleaseComObject.
using System.Runtime.InteropServices;

namespace iAnywhere.SyncApi
{
    internal static class EngineObject
    {
        /// <summary>
        /// Releases the runtime callable wrapper of an engine object. A managed engine object (as the
        /// PC sync engine stand-in hands out) has no COM reference to release.
        /// </summary>
        internal static int Release(object engineObject)
        {
            return Marshal.IsComObject(engineObject) ? Marshal.ReleaseComObject(engineObject) : 0;
        }
    }
}
