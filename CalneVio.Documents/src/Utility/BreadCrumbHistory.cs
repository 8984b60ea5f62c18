/*
 * Keeps a back-and-forward history of folder paths. Entries are stored under contiguous keys
 * starting at 1, _currentIndex points at the current entry, and an index of 0 means the history is
 * empty. Adding a path after going back throws away the forward entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Filesystem;

namespace CalneVio.Documents.Utility
{
    internal class BreadCrumbHistory
    {
        private int _currentIndex;
        private IDictionary<int, IFolderPath> _breadCrumbHistory;

        public BreadCrumbHistory()
        {
            _currentIndex = 0;
            _breadCrumbHistory = new Dictionary<int, IFolderPath>();
        }

        public IFolderPath GetPreviousBreadCrumbPath()
        {
            // Stops at the first entry, so repeated calls there keep returning entry 1. On an
            // empty history key 0 is missing, and the lookup throws KeyNotFoundException.
            if (_currentIndex > 1) _currentIndex--;
            return _breadCrumbHistory[_currentIndex];
        }

        public IFolderPath GetNextBreadCrumbPath()
        {
            // Stops at the last entry. When the history is empty, Count and the index are both 0,
            // so the lookup of key 0 throws.
            if (_currentIndex != _breadCrumbHistory.Count) _currentIndex++;

            return _breadCrumbHistory[_currentIndex];
        }

        public void AddToBreadCrumbHistory(IFolderPath folderPath)
        {
            if (_breadCrumbHistory.Count > 0)
            {
                // The current entry is keyed by _currentIndex, so a repeat of the current path is not
                // recorded twice.
                if (folderPath == null && _breadCrumbHistory[_currentIndex] == null)
                {
                    //both of them are null, no need to processed
                    return;
                }
                else if (folderPath != null && folderPath.Equals(_breadCrumbHistory[_currentIndex]))
                {
                    //no need to process the same folderPath
                    return;
                }
            }
            // Example: with entries 1 to 4 and the index at 2 after two steps back, adding a new
            // path moves the index to 3, removes keys 4 and 3, and stores the path at 3, which
            // leaves three entries.
            _currentIndex++;
            RemoveOldFolderPathsFromHistory();
            _breadCrumbHistory.Add(_currentIndex, folderPath);
        }

        public void ClearBreadCrumbHistroy()
        {
            _currentIndex = 0;
            _breadCrumbHistory.Clear();
        }

        private void RemoveOldFolderPathsFromHistory()
        {
            if (_breadCrumbHistory.Count > 0)
            {
                // Walks down from the highest key so every key from the new index upward is
                // removed, which keeps the keys contiguous.
                for (int index = _breadCrumbHistory.Count; index >= _currentIndex; index--)
                {
                    _breadCrumbHistory.Remove(index);
                }

            }
        }

        internal bool CanGoBack
        {
            get
            {
                // Entry 1 is the oldest, so going back needs an index of at least 2.
                return _currentIndex > 1;
            }
        }

        internal bool CanGoForward
        {
            get
            {
                return _currentIndex < _breadCrumbHistory.Count;
            }
        }
    }

}
