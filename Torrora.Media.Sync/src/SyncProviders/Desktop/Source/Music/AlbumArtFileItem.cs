/*
 * Holds one album art file's location and size, with a reference count of how many users share it;
 * the count starts at one.
 */
using Torrora.Common.Filesystem;
using Torrora.Media.Transport;

namespace Torrora.Media.Sync.SyncProviders.Desktop.Source.Music
{
    internal sealed class AlbumArtFileItem
    {
        private readonly StreamLocation _sourcePath;
        private int _refCount;
        private readonly long _size;

        internal AlbumArtFileItem(IFilePath artPath, long size)
        {
            _refCount = 1;
            // A null art path gives a null SourcePath rather than a location built around null.
            _sourcePath = artPath == null ? null : new StreamLocation(artPath, null);
            _size = size;
        }

        internal StreamLocation SourcePath
        {
            get { return _sourcePath; }
        }

        internal long ArtSize
        {
            get { return _size; }
        }

        internal int RefCount
        {
            get { return _refCount; }
        }

        public int IncrementRefCountByOne()
        {
            return _refCount += 1;
        }

        /// <summary>
        /// The count never goes below zero: from 1 this returns 0, and a further call leaves it at
        /// 0 and returns 0.
        /// </summary>
        public int DecrementRefCountByOne()
        {
            if (_refCount >= 1)
            {
                _refCount--;
            }
            return _refCount;
        }

        public void ClearRefCount()
        {
            _refCount = 0;
        }
    }
}
