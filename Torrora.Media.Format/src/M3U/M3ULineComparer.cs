/*
 * Compares M3U lines ordinally while ignoring letter case, and hashes them the same way, so lines
 * differing only in case count as equal in sets and dictionaries.
 */
using System.Collections.Generic;
using System;

namespace Torrora.Media.Format.M3U
{
    public class M3ULineComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            return (String.Compare(x, y, StringComparison.OrdinalIgnoreCase) == 0);
        }

        public int GetHashCode(string obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
        }
    }
}
