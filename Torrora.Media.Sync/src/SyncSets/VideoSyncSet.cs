/*
 * Tracks the video files chosen for a sync in two components, the file set and the
 * folder-structure set, and reports their combined size. Only IFsdsFileItem is accepted; other
 * item types throw InvalidOperationException. AddItem and RemoveItem swallow
 * SyncSetInvalidPathException: AddItem returns a null summary and RemoveItem returns 0. AddVideo
 * is private, so adds always get that handling, but RemoveVideo is public and lets the exception
 * propagate. All reads and changes share one lock.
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
    public class VideoSyncSet : DisposableBase, ISyncSet
    {
        private readonly ISyncSetItems<IFsdsFileItem> _videoSyncSet;
        private readonly FolderSyncSet _folderSyncSet;
        /// <summary>
        /// This lock makes each two-component update, and each size read, act as one step.
        /// </summary>
        private readonly object _setChangeLock = new object();

        public VideoSyncSet(ISyncSetItems<IFsdsFileItem> videoSyncSet, FolderSyncSet folderSyncSet)
        {
            Validate.ParamNotNull(videoSyncSet, "videoSyncSet");
            Validate.ParamNotNull(folderSyncSet, "folderSyncSet");

            _videoSyncSet = videoSyncSet;
            _folderSyncSet = folderSyncSet;
        }

        public long TotalSyncSize
        {
            get
            {
                lock (_setChangeLock)
                {
                    return _videoSyncSet.Size + _folderSyncSet.Size;
                }
            }
        }

        /// <summary>
        /// A null result means the video's path was rejected and no size was recorded.
        /// </summary>
        public ISyncSetSizeSummary AddItem(IMediaItem item)
        {
            ISyncSetSizeSummary result;
            if (item is IFsdsFileItem)
            {
                try
                {
                    var video = item as IFsdsFileItem;
                    result = AddVideo(video);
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
        /// The file component is updated before the folder component, both under the lock.
        /// </summary>
        private ISyncSetSizeSummary AddVideo(IFsdsFileItem video)
        {
            ISyncSetSizeSummary result = new SyncSetSizeSummary();
            lock (_setChangeLock)
            {
                result.FileSize = _videoSyncSet.Add(video);
                result.FolderSize = _folderSyncSet.Add(video);
            }
            return result;
        }

        /// <summary>
        /// A return of 0 for a rejected path looks the same as a removal that freed nothing.
        /// </summary>
        public long RemoveItem(IMediaItem item)
        {
            long result;
            if (item is IFsdsFileItem)
            {
                try
                {
                    var video = item as IFsdsFileItem;
                    result = RemoveVideo(video);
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
        /// Being public, this skips RemoveItem's invalid-path handling, so callers may receive
        /// SyncSetInvalidPathException.
        /// </summary>
        public long RemoveVideo(IFsdsFileItem video)
        {
            long result;
            lock (_setChangeLock)
            {
                result = _videoSyncSet.Remove(video);
                result += _folderSyncSet.Remove(video);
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
        /// Videos carry no additional metadata items, so this returns an empty list for any T.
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
        /// Both components are cloned under the lock, and the copy gets its own lock.
        /// </summary>
        public ISyncSet GetCopy()
        {
            ISyncSet result;

            lock (_setChangeLock)
            {
                result = new VideoSyncSet(_videoSyncSet.Clone(), _folderSyncSet.Clone());
            }

            return result;
        }

        public ISyncSet GetEmptySet()
        {
            ISyncSet result;

            lock (_setChangeLock)
            {
                result = new VideoSyncSet(_videoSyncSet.EmptySet(), _folderSyncSet.EmptySet());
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
                _videoSyncSet.Clear();
                _folderSyncSet.Clear();
            }
        }
    }
}
