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

        /// <summary>True when both arrays are null, or have the same length and equal elements in order.</summary>
        public static bool AreEqual(T[] first, T[] second)
        {
            if (first == null || second == null)
            {
                return first == second;
            }
            if (first.Length != second.Length)
            {
                return false;
            }
            var comparer = System.Collections.Generic.EqualityComparer<T>.Default;
            for (int i = 0; i < first.Length; i++)
            {
                if (!comparer.Equals(first[i], second[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Conversions of dictionaries whose values are of type T.</summary>
        public static class WithKey<TKey>
        {
            /// <summary>The dictionary turned around: each value maps to its key. A value held twice throws.</summary>
            public static System.Collections.Generic.Dictionary<T, TKey> ToInverseDictionary(System.Collections.Generic.IDictionary<TKey, T> map)
            {
                var inverse = new System.Collections.Generic.Dictionary<T, TKey>();
                foreach (var pair in map)
                {
                    inverse.Add(pair.Value, pair.Key);
                }
                return inverse;
            }
        }

        /// <summary>The items as a sequence of TOut (each item cast).</summary>
        public static System.Collections.Generic.IEnumerable<TOut> ToEnumerable<TOut>(System.Collections.Generic.IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                yield return (TOut)(object)item;
            }
        }

        /// <summary>Yields the items one by one, so callers get a sequence they cannot cast back to the list behind it.</summary>
        public static System.Collections.Generic.IEnumerable<T> FromEnumerable(System.Collections.Generic.IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                yield return item;
            }
        }
    }
}
