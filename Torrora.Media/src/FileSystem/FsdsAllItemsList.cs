/*
 * Presents every file item the owning library holds as one flat list with no child lists. Items
 * come from the owner's FileItems each time they are read, with duplicates by full path dropped,
 * so the list keeps no items of its own. LibraryPathEqualityComparer supplies that path-based
 * equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Utilities.Reflection;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.TorroraMedia;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Media.Library;

namespace Torrora.Media.FileSystem
{
    public class FsdsAllItemsList : FsdsList
    {
        /// <summary>
        /// One shared comparer, reused on every Items read.
        /// </summary>
        private LibraryPathEqualityComparer _equalityComparer = new LibraryPathEqualityComparer();

        public FsdsAllItemsList(IFsdsLibrary library, IntegerFsdsListId id, string name)
            : base(library, id, name)
        {
            this.IsAllMediaList = true;
        }

        public FsdsAllItemsList(IFsdsLibrary library, FsdsAllItemsList list)
            : base(library, list.Id, list.Name)
        {
        }

        public override IEnumerable<IVisualMediaItem> Items
        {
            get
            {
                // Evaluated lazily from the owner each time, so items added to or removed from the
                // library show on the next enumeration; of items sharing a full path, the first
                // one met is kept.
                return this.Owner.FileItems.Cast<IDiscreteMediaItem>().Distinct(_equalityComparer).Cast<IVisualMediaItem>();
            }
        }

        public override IEnumerable<IDiscreteMediaItem> GetLeafMediaItems()
        {
            return Items;
        }

        /// <summary>
        /// Filters items by type T, as the base does. Items that are not a T are skipped
        /// when enumerated.
        /// </summary>
        public override IEnumerable<T> GetMediaItems<T>()
        {
            return Items.OfType<T>();
        }

        public override IFsdsList GetClone()
        {
            return new FsdsAllItemsList(this.Owner,this);
        }

        public override IFsdsList GetClone(IFsdsLibrary owner)
        {
            return new FsdsAllItemsList(owner,this);
        }

        protected override IFsdsList CreateChildList(IFolderPath folderPath)
        {
            // A flat all-items list has no folder tree, so asking for a child list fails.
            throw new NotSupportedException("Cannot add Child List to All Items List.");
        }
    }

    /// <summary>
    /// Two items are equal when their full paths are equal, and the hash comes from the same path,
    /// so Distinct treats items at one location as one item.
    /// </summary>
    public class LibraryPathEqualityComparer : IEqualityComparer<IDiscreteMediaItem>
    {
        #region IEqualityComparer<IMediaItem> Members

        public bool Equals(IDiscreteMediaItem x, IDiscreteMediaItem y)
        {
            return x.FullPathOrNull().Equals(y.FullPathOrNull());
        }

        public int GetHashCode(IDiscreteMediaItem obj)
        {
            return obj.FullPathOrNull().GetHashCode();
        }

        #endregion
    }
}
