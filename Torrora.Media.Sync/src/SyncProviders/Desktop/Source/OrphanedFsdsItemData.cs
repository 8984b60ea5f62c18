/*
 * Holds what is known about an item that exists on the destination but has lost its place in the
 * source: its list id, item id, destination path, file size, compressed size and source signature.
 * Every field is readonly, so all values are fixed by the constructor and only read back through
 * the properties. The selectors store these in their orphan maps.
 */
using System;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;

namespace Torrora.Media.Sync.SyncProviders.Desktop.Source
{
    public class OrphanedFsdsItemData
    {
        private readonly IntegerMediaId _listId;
        private readonly IMediaRef _id;
        private readonly IFullPath _pathOnDestination;
        private readonly long _fileSizeInBytes;
        private readonly long _fileCompressedSize;
        private readonly string _fileSourceSignature;

        /// <summary>
        /// The selectors build these with the parent list's id, or with an id built from 0 or taken
        /// from the first updated list; a vetoed deselection passes compressed size 0 and an empty
        /// signature.
        /// </summary>
        public OrphanedFsdsItemData(IntegerMediaId listId, IMediaRef itemId, IFullPath filePathOnDestination,
                                    Int64 fileSizeInBytes, Int64 fileCompressedSize, String fileSourceSignature)
        {
            _listId = listId;
            _id = itemId;
            _listId = listId;
            _fileSourceSignature = fileSourceSignature;
            _fileCompressedSize = fileCompressedSize;
            _fileSizeInBytes = fileSizeInBytes;
            _pathOnDestination = filePathOnDestination;
        }

        /// <summary>
        /// FsdsSyncSelector.RemoveOrphans compares this value with an added list's id to decide
        /// which orphans to drop.
        /// </summary>
        public IntegerMediaId ListId
        {
            get { return _listId; }
        }

        public IMediaRef Id
        {
            get { return _id; }
        }

        public IFullPath PathOnDestination
        {
            get { return _pathOnDestination; }
        }

        public long FileSizeInBytes
        {
            get { return _fileSizeInBytes; }
        }

        public long FileCompressedSize
        {
            get { return _fileCompressedSize; }
        }

        public string FileSourceSignature
        {
            get { return _fileSourceSignature; }
        }
    }
}
