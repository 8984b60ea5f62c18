// Stand-in for the native device library (desktop_device_connection): the notification interface the user of
// a desktop channel hands in (the desktop add-ins, through part AddinSync): data arrived, the channel went away.
using System;
using System.Runtime.InteropServices;

namespace desktop_device_connection
{
    /// <summary>vtbl refers to an object implementing Calls.</summary>
    public unsafe struct ITransportNotify
    {
        public IntPtr vtbl;

        public interface Calls
        {
            void OnData();
            void OnDisconnected();
        }

        public void OnData() { ((Calls)GCHandle.FromIntPtr(vtbl).Target).OnData(); }
        public void OnDisconnected() { ((Calls)GCHandle.FromIntPtr(vtbl).Target).OnDisconnected(); }
    }
}
