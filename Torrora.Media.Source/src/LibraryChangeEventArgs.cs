using System;
using System.Collections.Generic;

namespace Torrora.Media.Source
{
    public class LibraryLoadProgressEventArgs : EventArgs
    {
        private readonly int _currentProgressCount;
        private readonly LibraryLoadProgress _libraryLoadProgress;

        public LibraryLoadProgressEventArgs(int currentProgressCount, LibraryLoadProgress libraryLoadProgress
            )
        {
            _currentProgressCount = currentProgressCount;
            _libraryLoadProgress = libraryLoadProgress;
        }

        public int CurrentProgressCount
        {
            get { return _currentProgressCount; }
        }

        public LibraryLoadProgress LibraryLoadProgress
        {
            get { return _libraryLoadProgress; }
        }
    }

    /// <summary>
    /// The list changes of this part's libraries, on top of the media part's structure change (which carries the
    /// providers and the item changes), so one event carries both.
    /// </summary>
    public class LibraryStructureChangeEventArgs : Torrora.Media.Library.LibraryStructureChangeEventArgs
    {
        public IList<ListStructureChange> DetectedChanges = new List<ListStructureChange>();
        public ListStructureChange AllMediaItemsListChanges;

        /// <summary>
        /// Reports a change when there are listed changes or an all-items list change is set, or the media
        /// part's structure change has changes.
        /// </summary>
        public override bool ChangesFound()
        {
            return (DetectedChanges.Count > 0 || AllMediaItemsListChanges != null || base.ChangesFound());
        }
    }
}
