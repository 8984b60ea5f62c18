/*
 * Declares two opaque native structs, each calling a Module1 routine. NativeBlock has forwarding
 * assign and release methods, and NativeRef has a forwarding assign method.
 */
namespace std
{
    using Microsoft.VisualC;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The layout below fixes the size at 28 bytes, so managed code can allocate a block and step
    /// between blocks without any declared fields.
    /// </summary>
    [DebugInfoInPDB, MiscellaneousBits(0x40), NativeCppClass, UnsafeValueType]
    [StructLayout(LayoutKind.Sequential, Size=28)]
    internal struct NativeBlock
    {
        [SpecialName]
        public static unsafe void AssignBlock(NativeBlock* h, NativeBlock* s)
        {
            Module1.aqa(h, s);
        }

        [SpecialName]
        public static unsafe void ReleaseBlock(NativeBlock* h)
        {
            Module1.aqb(h);
        }
    }

    [DebugInfoInPDB, NativeCppClass, MiscellaneousBits(0x40)]
    internal struct NativeRef
    {
        [SpecialName]
        public static unsafe void AssignRef(NativeRef* h, NativeRef* s)
        {
            Module1.agh(h, s);
        }
    }
}
