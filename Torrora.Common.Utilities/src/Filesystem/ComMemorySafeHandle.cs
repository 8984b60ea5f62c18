using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// Memory the shell hands out through the COM task allocator (item id lists from IShellFolder and
    /// IEnumIDList); it is freed with CoTaskMemFree when the handle is released.
    /// </summary>
    public sealed class ComMemorySafeHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public ComMemorySafeHandle()
            : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            Marshal.FreeCoTaskMem(handle);
            return true;
        }
    }
}
