/*
 * Copies a managed string into unmanaged memory as ANSI or UTF-16, writes the resulting pointer
 * through the caller's out pointer, and keeps it so Dispose can release it. Both classes follow
 * the same shape: Dispose(true) goes through Destroy and Dispose(false) frees directly, so either
 * path ends in the same release call.
 */
namespace msclr.interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    internal class context_node_base
    {
        /// <summary>
        /// The flag is static, so a subclass that needs a different value declares its own field
        /// with new instead of overriding this one.
        /// </summary>
        public static bool _Needs_Context = true;
    }

    internal class NativeBuffer : context_node_base, IDisposable
    {
        private unsafe sbyte* _ptr;

        /// <summary>
        /// The native ANSI copy of the string belongs to this object until it is disposed.
        /// </summary>
        public unsafe NativeBuffer(sbyte** _to_object, string _from_object)
        {
            // A null string yields a null pointer, which FreeBuffer then skips.
            this._ptr = (sbyte*)Marshal.StringToHGlobalAnsi(_from_object).ToPointer();
            *_to_object = this._ptr;
        }

        private void Destroy()
        {
            this.FreeBuffer();
        }

        private unsafe void FreeBuffer()
        {
            if (this._ptr != null)
            {
                Module1.DeleteArray((void*)this._ptr);
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.Destroy();
                return;
            }
            this.FreeBuffer();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    internal class UnicodeStringMarshaler : context_node_base, IDisposable
    {
        private IntPtr _ip;

        public unsafe UnicodeStringMarshaler(ushort** _to_object, string _from_object)
        {
            // Writing through _to_object hands the caller a pointer that stays valid only until
            // this object is disposed.
            this._ip = Marshal.StringToHGlobalUni(_from_object);
            *_to_object = (ushort*)this._ip.ToPointer();
        }

        private void Destroy()
        {
            this.FreeString();
        }

        private void FreeString()
        {
            // A null source string leaves _ip at zero, so nothing is freed.
            if (this._ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this._ip);
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.Destroy();
                return;
            }
            this.FreeString();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
