/*
 * Integer id for a top-level list, given directly or derived from a list name.
 */
using System;
using Torrora.Media.Common;

namespace Torrora.Media.Music
{
    public sealed class IntegerTopLevelListId : IntegerMediaId, IMediaProviderRef
    {
        /// <summary>
        /// The name is uppercased first, so names differing only in case give the same id.
        /// </summary>
        public IntegerTopLevelListId(string listName) : this(listName.ToUpperInvariant().GetHashCode()) { }
        public IntegerTopLevelListId(long id) : base(id) { }

        public static explicit operator IntegerTopLevelListId(long id)
        {
            return new IntegerTopLevelListId(id);
        }
    }
}
