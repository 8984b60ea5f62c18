using System;

namespace Torrora.Common.Utilities
{
    /// <summary>Array conversions for any element type.</summary>
    public static class ConvertGeneric<T>
    {
        /// <summary>Returns a copy of the array with its elements in reverse order (e.g. to swap byte order).</summary>
        public static T[] ReverseArray(T[] array)
        {
            var reversed = (T[])array.Clone();
            Array.Reverse(reversed);
            return reversed;
        }
    }
}
