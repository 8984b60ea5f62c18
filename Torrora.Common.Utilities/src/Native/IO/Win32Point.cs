/*
 * Two sequential 32-bit coordinates, eight bytes in all, for native point exchange.
 */
using System.Runtime.InteropServices;

namespace Torrora.Common.Utilities.Native.IO
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Win32Point
    {
        public int X;
        public int Y;
    }
}
