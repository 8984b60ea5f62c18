/*
 * Tracks the picture files chosen for a sync in two components, the file set and the
 * folder-structure set, and reports their combined size. Only IFsdsFileItem is accepted; other
 * item types throw InvalidOperationException. Through AddItem and RemoveItem, a
 * SyncSetInvalidPathException is swallowed: AddItem returns null and RemoveItem returns 0.
 * AddPicture and RemovePicture are public and let that exception propagate. All reads and changes
 * go through one lock, and GetCopy, GetEmptySet and Reset work on both components together.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Sync.SyncSets.Components;
using Torrora.Media.Sync.SyncSets.Exceptions;
using Torrora.Media.Sync.SyncSets.Folder;

namespace Torrora.Media.Sync.SyncSets
{
    public class PictureSyncSet : DisposableBase, ISyncSet
    {
        private readonly ISyncSetItems<IFsdsFileItem> _pictureSyncSet;
        private readonly FolderSyncSet _folderSyncSet;
        /// <summary>
        /// This lock makes every change to the file and folder components, and every size read, act
        /// as one step.
        /// </summary>
        private readonly object _setChangeLock = new object();

        public PictureSyncSet(ISyncSetItems<IFsdsFileItem> pictureSyncSet, FolderSyncSet folderSyncSet)
        {
            Validate.ParamNotNull(pictureSyncSet, "pictureSyncSet");
            Validate.ParamNotNull(folderSyncSet, "folderSyncSet");

            _pictureSyncSet = pictureSyncSet;
            _folderSyncSet = folderSyncSet;
        }

        public long TotalSyncSize
        {
            get
            {
                lock (_setChangeLock)
                {
                    return _pictureSyncSet.Size + _folderSyncSet.Size;
                }
            }
        }

        /// <summary>
        /// Callers must accept a null summary, which means the picture's path was rejected and
        /// nothing was counted.
        /// </summary>
        public ISyncSetSizeSummary AddItem(IMediaItem item)
        {
            ISyncSetSizeSummary result;
            if (item is IFsdsFileItem)
            {
                try
                {
                    var picture = item as IFsdsFileItem;
                    result = AddPicture(picture);
                }
                catch (SyncSetInvalidPathException)
                {
                    // we can not add files with paths that are not under device media folder
                    result = null;
                }
            }
            else
            {
                throw new InvalidOperationException("Invalid type");
            }

            return result;
        }

        /// <summary>
        /// Both components are updated under the lock, and the file component is updated first.
        /// Calling this directly skips the invalid-path handling that AddItem provides.
        /// </summary>
        public ISyncSetSizeSummary AddPicture(IFsdsFileItem picture)
        {
            ISyncSetSizeSummary result = new SyncSetSizeSummary();
            lock (_setChangeLock)
            {
                result.FileSize = _pictureSyncSet.Add(picture);
                result.FolderSize = _folderSyncSet.Add(picture);
            }
            return result;
        }

        /// <summary>
        /// A return of 0 for a rejected path looks the same as a removal that freed no space.
        /// </summary>
        public long RemoveItem(IMediaItem item)
        {
            long result;
            if (item is IFsdsFileItem)
            {
                try
                {
                    var picture = item as IFsdsFileItem;
                    result = RemovePicture(picture);
                }
                catch (SyncSetInvalidPathException)
                {
                    // we can not remove files with paths that are not under device media folder
                    result = 0;
                }
            }
            else
            {
                throw new InvalidOperationException("Invalid type");
            }
            return result;
        }

        /// <summary>
        /// The file and folder results are summed, so the caller gets a single total for the
        /// removal.
        /// </summary>
        public long RemovePicture(IFsdsFileItem picture)
        {
            long result;
            lock (_setChangeLock)
            {
                result = _pictureSyncSet.Remove(picture);
                result += _folderSyncSet.Remove(picture);
            }
            return result;
        }

        public IEnumerable<IFolderPath> GetBbThumbsFolders()
        {
            IEnumerable<IFolderPath> result;

            lock (_setChangeLock)
            {
                result = _folderSyncSet.GetBbThumbsFolders();
            }

            return result;
        }

        /// <summary>
        /// Pictures carry no additional metadata items, so this returns an empty list for any T.
        /// </summary>
        public IEnumerable<T> GetAdditionalMetaDataItems<T>() where T : IMediaItem
        {
            IEnumerable<T> result;

            lock (_setChangeLock)
            {
                result = ReadOnlyList<T>.Empty;
            }

            return result;
        }

        /// <summary>
        /// Both components are cloned under the lock, so the copy is consistent and has its own
        /// lock.
        /// </summary>
        public ISyncSet GetCopy()
        {
            ISyncSet result;

            lock (_setChangeLock)
            {
                result = new PictureSyncSet(_pictureSyncSet.Clone(), _folderSyncSet.Clone());
            }

            return result;
        }

        public ISyncSet GetEmptySet()
        {
            ISyncSet result;

            lock (_setChangeLock)
            {
                result = new PictureSyncSet(_pictureSyncSet.EmptySet(), _folderSyncSet.EmptySet());
            }

            return result;
        }

        /// <summary>
        /// Clears both components in place while holding the lock.
        /// </summary>
        public void Reset()
        {
            lock (_setChangeLock)
            {
                _pictureSyncSet.Clear();
                _folderSyncSet.Clear();
            }
        }
    }
}
