// Stand-in for the native device library (C++) that parts DesktopServicesDevice and CalneVio.DataSync.DeviceDbAccess wrap: its object model, heap and
// STL string records. A native object here is a block of unmanaged memory whose first slot (where a C++
// object keeps its vtable) holds a GCHandle of the managed object that does its work, so callers keep
// the pointer types (IDevice*, device_file_access*, ...) the code was written with.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace NativeDevice
{
    public static unsafe class Native
    {
        /// <summary>Allocates a zeroed native object whose first slot refers to target.</summary>
        public static T* New<T>(object target) where T : unmanaged
        {
            T* p = Alloc<T>();
            *(IntPtr*)p = GCHandle.ToIntPtr(GCHandle.Alloc(target));
            return p;
        }

        public static T* Alloc<T>() where T : unmanaged
        {
            return (T*)Alloc(sizeof(T));
        }

        public static void* Alloc(int size)
        {
            byte* p = (byte*)Marshal.AllocHGlobal(size);
            for (int i = 0; i < size; i++) p[i] = 0;
            return p;
        }

        /// <summary>The managed object behind a native object (null for a null pointer).</summary>
        public static object Target(void* obj)
        {
            if (obj == null || *(IntPtr*)obj == IntPtr.Zero) return null;
            return GCHandle.FromIntPtr(*(IntPtr*)obj).Target;
        }

        /// <summary>Releases a native object made by New.</summary>
        public static void Release(void* obj)
        {
            if (obj == null) return;
            if (*(IntPtr*)obj != IntPtr.Zero) GCHandle.FromIntPtr(*(IntPtr*)obj).Free();
            *(IntPtr*)obj = IntPtr.Zero;
            Marshal.FreeHGlobal((IntPtr)obj);
        }

        public static void Free(void* p)
        {
            if (p != null) Marshal.FreeHGlobal((IntPtr)p);
        }

        public static ushort* WideString(string s)
        {
            return (ushort*)Marshal.StringToHGlobalUni(s ?? "");
        }

        /// <summary>Copies s as NUL-terminated UTF-16 into a fixed buffer of maxChars characters.</summary>
        public static void CopyWide(byte* dest, string s, int maxChars)
        {
            char* d = (char*)dest;
            int n = Math.Min((s ?? "").Length, maxChars - 1);
            for (int i = 0; i < n; i++) d[i] = s[i];
            d[n] = '\0';
        }

        /// <summary>Copies s as NUL-terminated 8-bit text into a fixed buffer of maxBytes bytes.</summary>
        public static void CopyAnsi(byte* dest, string s, int maxBytes)
        {
            byte[] b = Encoding.Default.GetBytes(s ?? "");
            int n = Math.Min(b.Length, maxBytes - 1);
            for (int i = 0; i < n; i++) dest[i] = b[i];
            dest[n] = 0;
        }

        public static byte[] Bytes(byte* p, int length)
        {
            byte[] b = new byte[length];
            if (length > 0) Marshal.Copy((IntPtr)p, b, 0, length);
            return b;
        }
    }
}

namespace std
{
    /// <summary>std::wstring record (28 bytes): character buffer and length.</summary>
    [StructLayout(LayoutKind.Explicit, Size = 28)]
    public unsafe struct StdWString
    {
        [FieldOffset(0)] public ushort* chars;
        [FieldOffset(8)] public int length;

        public static void Assign(StdWString* s, string value)
        {
            Clear(s);
            s->chars = NativeDevice.Native.WideString(value);
            s->length = (value ?? "").Length;
        }

        public static void Clear(StdWString* s)
        {
            NativeDevice.Native.Free(s->chars);
            s->chars = null;
            s->length = 0;
        }

        /// <summary>Never null: an empty record reads as an empty string.</summary>
        public static ushort* Chars(StdWString* s)
        {
            if (s->chars == null) Assign(s, "");
            return s->chars;
        }
    }

    /// <summary>std::string record (28 bytes).</summary>
    [StructLayout(LayoutKind.Explicit, Size = 28)]
    public unsafe struct StdString
    {
        [FieldOffset(0)] public sbyte* chars;
        [FieldOffset(8)] public int length;

        public static void Assign(StdString* s, sbyte* value)
        {
            Clear(s);
            string text = value == null ? "" : new string(value);
            s->chars = (sbyte*)Marshal.StringToHGlobalAnsi(text);
            s->length = text.Length;
        }

        public static void Clear(StdString* s)
        {
            NativeDevice.Native.Free(s->chars);
            s->chars = null;
            s->length = 0;
        }
    }

    /// <summary>std::vector&lt;std::wstring&gt; record.</summary>
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public unsafe struct ElementVector
    {
        [FieldOffset(0)] public StdWString* items;
        [FieldOffset(8)] public int count;

        public static void Assign(ElementVector* v, string[] values)
        {
            v->items = (StdWString*)NativeDevice.Native.Alloc(sizeof(StdWString) * Math.Max(1, values.Length));
            v->count = values.Length;
            for (int i = 0; i < values.Length; i++) StdWString.Assign(v->items + i, values[i]);
        }
    }
}

/// <summary>The STL wide-string record as the handheld-agent structs name it (same layout as std::wstring).</summary>
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct StdWString
{
    [FieldOffset(0)] private IntPtr chars;
}

/// <summary>The STL vector record as the mass-storage code names it.</summary>
[StructLayout(LayoutKind.Explicit, Size = 16)]
public struct ElementVector
{
    [FieldOffset(0)] private IntPtr items;
}

/// <summary>Module-level STL helpers of the native library.</summary>
public static unsafe class NativeModule
{
    public static uint GetElementCount(ElementVector* vector)
    {
        return (uint)((std.ElementVector*)vector)->count;
    }

    public static ushort* GetCharacters(StdWString* s)
    {
        return std.StdWString.Chars((std.StdWString*)s);
    }
}

[StructLayout(LayoutKind.Sequential)]
public struct _FILETIME
{
    public uint dwLowDateTime;
    public uint dwHighDateTime;
}
