/*
 * Copies a managed string into a native UTF-16 buffer, hands its address to the caller through a
 * pointer-to-pointer, and frees the buffer with FreeHGlobal on disposal.
 */
namespace msclr.interop
{
    using System.Runtime.InteropServices;

    internal class UnmanagedString : context_node_base, System.IDisposable
    {
        public unsafe UnmanagedString(ushort** _to_object, string _from_object)
        {
            // StringToHGlobalUni adds a terminating null and returns IntPtr.Zero for a null
            // string, which Release then skips.
            System.IntPtr ip = Marshal.StringToHGlobalUni(_from_object);
            _ip = ip;
            *_to_object = (ushort*)_ip.ToPointer();
        }

        private void Destroy()
        {
            Release();
        }

        private void Release()
        {
            if (_ip != System.IntPtr.Zero)
                Marshal.FreeHGlobal(_ip);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
                Destroy();
            else
                Release();
        }//Dispose()

        //
        // Summary:
        //     Called by a client to clean up managed resources.
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize((object)this);
        }

        private System.IntPtr _ip;
    } // class UnmanagedString
}//namespace msclr.interop
