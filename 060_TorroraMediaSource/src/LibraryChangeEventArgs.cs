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

    public class LibraryStructureChangeEventArgs : EventArgs
    {
        public IList<ListStructureChange> DetectedChanges = new List<ListStructureChange>();
        public ListStructureChange AllMediaItemsListChanges;
        public IMediaItemProvider OldProvider;
        public IMediaItemProvider UpdatedProvider;

        /// <summary>
        /// Reports a change when there are listed changes or an all-items list change is set.
        /// </summary>
        public bool ChangesFound()
        {
            return (DetectedChanges.Count > 0 || AllMediaItemsListChanges != null);
        }
    }
}
