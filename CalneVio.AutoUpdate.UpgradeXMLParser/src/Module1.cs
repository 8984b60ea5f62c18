using System;
using System.Runtime.InteropServices;

/// <summary>
/// The assembly's global native thunks that the built classes call. The native half is lost;
/// these are their managed counterparts. Native memory here comes from Marshal's HGlobal calls
/// (NativeBuffer), so the deletes free it there.
/// </summary>
internal static class Module1
{
    /// <summary>C++ delete of a native object.</summary>
    internal static unsafe void delete(void* p)
    {
        Marshal.FreeHGlobal((IntPtr)p);
    }

    /// <summary>C++ delete[] of a native buffer.</summary>
    internal static unsafe void DeleteArray(void* p)
    {
        Marshal.FreeHGlobal((IntPtr)p);
    }

    /// <summary>marshal_as&lt;String^&gt;(const wchar_t*): a managed copy of the native string.</summary>
    internal static unsafe string MarshalAsString(ushort** _from)
    {
        return *_from == null ? null : new string((char*)*_from);
    }
}
