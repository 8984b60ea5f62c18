/*
 * Declares an opaque native handle type whose only member passes a destination pointer and a
 * source pointer, unchanged and unchecked, to Module1.aqi.
 */
namespace std
{
    using Microsoft.VisualC;
    using System.Runtime.CompilerServices;

    [NativeCppClass, MiscellaneousBits(0x40), DebugInfoInPDB]
    internal struct NativeHandle
    {
        [SpecialName]
        public static unsafe void AssignHandle(NativeHandle* h, NativeHandle* s)
        {
            Module1.aqi(h, s);
        }
    }
}
