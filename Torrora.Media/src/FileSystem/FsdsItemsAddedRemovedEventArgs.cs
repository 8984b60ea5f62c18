/*
 * Event data for file items added to or removed from the library, with the kind of change. The
 * items sequence is kept as the reference passed in, not copied.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem.TorroraMedia;
using Torrora.Media.Library;

namespace Torrora.Media.FileSystem
{
    public class FsdsItemsAddedRemovedEventArgs : EventArgs
    {
        public IEnumerable<IFsdsFileItem> Items { get; private set; }

        public LibraryChangeStatus LibraryChangeStatus { get; private set; }

        public FsdsItemsAddedRemovedEventArgs(IEnumerable<IFsdsFileItem> items, LibraryChangeStatus libraryChangeStatus)
        {
            Items = items;
            this.LibraryChangeStatus = libraryChangeStatus;
        }
    }
}
