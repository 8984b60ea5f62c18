/*
 * Declares three opaque native structs for a node, a link and a list. Each has one static assign
 * method that passes its two pointers unchanged to its own Module1 routine.
 */
namespace std
{
    using Microsoft.VisualC;
    using System.Runtime.CompilerServices;

    [NativeCppClass, DebugInfoInPDB, MiscellaneousBits(0x40)]
    internal struct NativeNode
    {
        [SpecialName]
        public static unsafe void AssignNode(NativeNode* h, NativeNode* s)
        {
            // No null check happens here; both pointers reach Module1.alo as given.
            Module1.alo(h, s);
        }
    }

    [NativeCppClass, DebugInfoInPDB, MiscellaneousBits(0x40)]
    internal struct NativeLink
    {
        [SpecialName]
        public static unsafe void AssignLink(NativeLink* h, NativeLink* s)
        {
            Module1.alv(h, s);
        }
    }

    [NativeCppClass, DebugInfoInPDB, MiscellaneousBits(0x40)]
    internal struct NativeList
    {
        [SpecialName]
        public static unsafe void AssignList(NativeList* h, NativeList* s)
        {
            Module1.ama(h, s);
        }
    }
}
