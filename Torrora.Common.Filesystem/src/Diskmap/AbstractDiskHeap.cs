using System;
using System.Collections.Generic;
using System.IO;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem.Diskmap
{
    /// <summary>
    /// Handles 'malloc' and 'free' for storing 'items' (value types) on disk.
    /// </summary>
    public abstract class AbstractDiskHeap : DisposableBase
    {
        #region Constants
        /// <summary>
        /// Tag values are stored as the first byte of a block header, or the last byte of a footer,
        /// and must stay distinct.
        /// </summary>
        private const int EntryFree = 1; // block is free
        private const int PrevEntryFree = 2; // block previous is free
        private const int Allocated = 3; // block is allocated
        private const int MinMallocSize = 8; // payload is at least this size for malloc

        // structure size for malloc'ed block that is not yet freed
        private const int HeaderSize = 9;

        // footer for malloc'ed block (only relevant when block is free)
        private const int FooterSize = 8;
        #endregion

        protected long _totalAllocatedSize;
        protected IFileConnectionManager _connectionManager;

        /// <summary>
        /// AbstractDiskHeap constructor.
        /// </summary>
        /// <param name="connectionManager">
        /// A cache which supplies streams to a file connection.
        /// </param>
        protected AbstractDiskHeap(IFileConnectionManager connectionManager)
        {
            _connectionManager = connectionManager;
        }

        /// <summary>
        /// Contains the offsets of blocks which are waiting to be freed.
        /// </summary>
        private readonly List<long> _emptyBlocks = new List<long>();
        
        /// <summary>
        /// Add a block to the free list.
        /// </summary>
        /// <param name="offset">
        /// Starting position within file.
        /// </param>
        /// <param name="size">
        /// Size in bytes of 'item'/block to add.
        /// </param>
        internal abstract void FreeListAdd(long offset, long size);

        /// <summary>
        /// Remove a free block that is large enough to allocate block of specified size.
        /// </summary>
        /// <param name="offset">
        /// Start position in file to start looking for a free block, from this position find the 
        /// first free block that is big enough to fit the space required by a size parameter
        /// </param>
        /// <param name="size">
        /// Size in bytes required for 'item'/block to be mounted from position 'offset'
        /// </param>
        /// <returns>
        /// An AbstractDiskheapFreeNode representing the free block, if found otherwise null.
        /// </returns>
        internal abstract FreeNode FreeListRemove(long offset, long size);

        /// <inheritdoc />
        public JavaBinaryWriter GetDataOutputStream(long offset)
        {
            // The upper bound is inclusive of _totalAllocatedSize, so a stream positioned at end
            // of file is allowed.
            Validate.ParamWithinRange(offset, 0, _totalAllocatedSize, "offset");

            JavaBinaryWriter floStream = _connectionManager.GetDataOutputStream(offset);

            return floStream;
        }

        /// <inheritdoc />
        public JavaBinaryReader GetDataInputStream(long offset)
        {
            Validate.ParamWithinRange(offset, 0, _totalAllocatedSize, "offset");

            JavaBinaryReader fliStream = _connectionManager.GetDataInputStream(offset);

            return fliStream;
        }

        /// <summary>
        /// Reserve a block of a given size.  The bottom line is that data for items is stored in a simple file
        /// that is open for serial access from beginning to end.  During allocation, the algorithm tries to find
        /// a free block in this file that is big enough, otherwise the block is added at the end of the file.
        /// </summary>
        /// <param name="size">
        /// size requested for serializing a value type to disk.
        /// </param>
        /// <returns>
        /// the position of the block.
        /// </returns>
        public long Malloc(long size)
        { // rounds up to MIN_MALLOC_SIZE
            if (size < 0)
            {
                // Zero passes this check and is rounded up to MinMallocSize below.
                throw new ArgumentOutOfRangeException("size", size, "size must be > 0");
            }

            // Every payload is at least 8 bytes, so a freed block always has room for its 8-byte
            // footer.
            if (size < MinMallocSize)
            {
                size = MinMallocSize;
            }

            long retval;

            // locate a free entry that is big enough:
            FreeNode block = FreeListRemove(0, size);

            if (block == null)
            {
                retval = AllocateAtEndOfFile(size);
            }
            else
            {
                long blocksize = block.Size;
                long blockposition = block.Offset;

                retval = InnerAllocate(blockposition, blocksize, size);
            }

            // Blocks queued with FreeBlock are freed only after the allocation, so a block freed
            // here cannot be handed straight back by the same call.
            ReleaseBlocks();

            return retval;
        }

        /// <summary>
        /// Delete the block.
        /// The block at the offset position is marked free and merged with adjacent free blocks so that
        /// its storage can be used to serialize another 'item'.
        /// </summary>
        /// <param name="offset">
        /// Location in the file of the item(s) to be removed.
        /// </param>
        public void Free(long offset)
        {
            var combineToTheLeft = false;

            // offset is a payload address as returned by Malloc, never a header address, so it can
            // be no lower than HeaderSize.
            Validate.ParamWithinRange(offset, HeaderSize, _totalAllocatedSize, "offset");

            // get hold of the blockheader
            offset -= HeaderSize;

            byte[] temp;
            long formerSize;
            long leftSize;
            int leftBefore;

            // The first block has no left neighbour, so its own header is read instead and must
            // not say its left is free.
            if (offset == 0)
            {
                temp = new byte[HeaderSize];
                
                // there is nothing to the left
                leftSize = -1;
                Read(temp, offset);
                leftBefore = temp[0];
                Validate.AssertIsFalse<InvalidDataException>(PrevEntryFree == leftBefore);
                formerSize = TypeConverter.GetLong(temp, 1, 8);
            }
            else
            {
                // Reads the left neighbour's 8-byte footer size, its tag byte, then this block's
                // 8-byte size, all 17 bytes in one read.
                temp = new byte[17];

                // 'item' to is to left of the item to be deallocated
                Read(temp, offset - FooterSize);

                leftSize = TypeConverter.GetLong(temp, 0, 8);
                leftBefore = temp[8];
                formerSize = TypeConverter.GetLong(temp, 9, 8);
            }

            // Freeing a block whose tag is already EntryFree is rejected as a double free or a
            // corrupt offset.
            Validate.AssertIsFalse<InvalidDataException>(EntryFree == leftBefore);

            if (PrevEntryFree == leftBefore)
            {
                combineToTheLeft = true;
            }

            long newOffset;

            if (combineToTheLeft)
            {
                // combine left -- back up offset and add old block size:
                newOffset = offset - leftSize - HeaderSize;
                FreeListRemove(newOffset, leftSize);
                offset = newOffset;
                // The left header becomes payload of the merged block, so its 9 bytes are added
                // too.
                formerSize += leftSize + HeaderSize;
            }

            // First byte after this block; equal to _totalAllocatedSize when the block is last in
            // the file.
            long tail = offset + formerSize + HeaderSize;

            // The last block gets neither a footer nor a right merge; only its header is marked
            // free before it goes on the free list.
            if (tail != _totalAllocatedSize)
            {
                // there is something to the right
                temp = new byte[HeaderSize];
                Read(temp, tail);
                int tailNext = temp[0];
                long tailSize = TypeConverter.GetLong(temp, 1, 8);

                var tailFree = false;

                if (EntryFree == tailNext)
                {
                    tailFree = true;
                }

                if (tailFree)
                {
                    //  we can merge with next block -- unlink it
                    FreeListRemove(tail, tailSize);
                    formerSize += tailSize + HeaderSize;
                }

                if (combineToTheLeft)
                {
                    temp = new byte[8];
                    TypeConverter.WriteLongToByteArray(formerSize, ref temp, 0, true);
                    Write(temp, offset + 1);
                }
                else if (tailFree)
                {
                    temp = new byte[HeaderSize];
                    //  free header
                    temp[0] = EntryFree;
                    TypeConverter.WriteLongToByteArray(formerSize, ref temp, 1, true);
                    Write(temp, offset);
                }
                else
                {
                    temp = new byte[1];
                    temp[0] = EntryFree;
                    Write(temp, offset);
                }

                // free footer
                temp = new byte[9];
                TypeConverter.WriteLongToByteArray( formerSize, ref temp, 0, true );
                temp[8] = PrevEntryFree;
                // Footer sits in the last 8 payload bytes, and its trailing byte overwrites the
                // tag of the block to the right, flagging that its left neighbour is free.
                Write(temp, offset + formerSize + 1);
            }
            else
            {
                temp = new byte[HeaderSize];
                //  free header
                temp[0] = EntryFree;
                TypeConverter.WriteLongToByteArray(formerSize, ref temp, 1, true);
                Write(temp, offset);
            }

            // link new free block into the free list
            FreeListAdd(offset, formerSize);

            ReleaseBlocks();
        }

        #region IDisposable members
        protected override void Dispose(bool disposing)
        {
            // The heap owns the connection manager and disposes it with itself.
            if (disposing && _connectionManager != null)
            {
                _connectionManager.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// This routine can be used to derive block space for _connectionManager.dataOut and _dataIn.
        /// </summary>
        /// <returns> The block number
        /// </returns>
        protected long AllocateBlock(int size)
        {
            // Queued blocks are reused first-in-first-out before the file grows; size is not
            // checked when a queued block is reused.
            if (_emptyBlocks.Count > 0)
            {
                long block = _emptyBlocks[0];
                _emptyBlocks.RemoveAt(0);
                return block;
            }

            return AllocateAtEndOfFile(size);
        }

        /// <summary>
        /// Queue a block to be freed the next time the pending blocks are released.
        /// </summary>
        /// <param name="location">
        /// </param>
        protected void FreeBlock(long location)
        {
            _emptyBlocks.Add(location);
        }
        /// <summary>
        /// Frees pending blocks last-in-first-out, and is called at the end of Malloc and Free so
        /// the queue is empty between public calls.
        /// </summary>
        protected void ReleaseBlocks()
        {
            while (_emptyBlocks.Count > 0)
            {
                long block = _emptyBlocks[_emptyBlocks.Count - 1];
                _emptyBlocks.RemoveAt(_emptyBlocks.Count - 1);
                Free(block);
            }
        }

        /// <summary>
        /// Write the buffer to the file at the given position and flush the output stream.
        /// </summary>
        /// <param name="buf">
        /// Serialized value type object.
        /// </param>
        /// <param name="position">
        /// Where to insert the serialized value type object.
        /// </param>
        protected void Write(byte[] buf, long position)
        {
            JavaBinaryWriter connectionManagerDataOutStream = _connectionManager.GetDataOutputStream(position);
            connectionManagerDataOutStream.Write(buf, 0, buf.Length);
            // Each write is flushed at once, so the reader sharing the stream sees it at the next
            // read.
            connectionManagerDataOutStream.Flush();
        }

        /// <summary>
        /// This is a read handler which is used to read block information at a given position that is passed into the
        /// method.
        /// </summary>
        /// <param name="buf">
        /// The information of 'item' to be read.
        /// </param>
        /// <param name="position">
        /// Where to locate the 'item' in the file.
        /// </param>
        protected void Read(byte[] buf, long position)
        {
            JavaBinaryReader connectionManagerDataInStream = _connectionManager.GetDataInputStream(position);
            // The byte count returned is ignored, so a short read near end of file leaves the rest
            // of buf zeroed.
            connectionManagerDataInStream.Read(buf, 0, buf.Length);
        }

        /// <summary>
        /// Allocate a block inside a free block, splitting off the remainder as a new free block when it is large enough.
        /// </summary>
        /// <param name="position">
        /// Position of the free block.
        /// </param>
        /// <param name="freeSize">
        /// Size of the free block.
        /// </param>
        /// <param name="size">
        /// Size of "item" providing data to serialize.
        /// </param>
        /// <returns>
        /// The position of the allocated payload.
        /// </returns>
        private long InnerAllocate(long position, long freeSize, long size)
        { // check size
            byte[] temp;

            // Splits only when the remainder can hold a header plus a minimum payload; otherwise
            // the whole free block is used and the extra bytes stay inside it.
            if (size + MinMallocSize + HeaderSize <= freeSize)
            { // enough for 'item'
                // For example, a 100-byte free block asked for 40 leaves 100 - 40 - 9 = 51 bytes
                // for the new free block.
                long newsize = freeSize - size - HeaderSize;

                long newentryoffset = position + HeaderSize + size;

                // The allocated header records the requested size rather than the whole free
                // block.
                freeSize = size;

                // add free block to list
                // init header
                temp = new byte[HeaderSize];
                temp[0] = EntryFree;
                TypeConverter.WriteLongToByteArray( newsize, ref temp, 1, true );

                Write(temp, newentryoffset);

                // init footer
                temp = new byte[FooterSize];
                TypeConverter.WriteLongToByteArray(newsize, ref temp, 0, true);
                Write(temp, newentryoffset + newsize + 1);

                // link new free block into the free list
                FreeListAdd(newentryoffset, newsize);
            }
            else
            { // adjust next block's prev. allocated bit
                temp = new byte[1];
                temp[0] = Allocated;
                // With no split, the next block's first byte is rewritten from the footer's free
                // flag to Allocated; this assumes a block follows.
                Write(temp, position + freeSize + HeaderSize);
            }

            // init header
            temp = new byte[HeaderSize];
            temp[0] = Allocated;
            TypeConverter.WriteLongToByteArray( freeSize, ref temp, 1, true );

            Write(temp, position);

            // Callers get the payload address, nine bytes after the header.
            return HeaderSize + position;
        }

        /// <summary>
        /// Allocate At End Of File.
        /// </summary>
        /// <param name="size">
        /// Value type object parameter size.
        /// </param>
        /// <returns>
        /// The position of the allocated payload.
        /// </returns>
        protected long AllocateAtEndOfFile(long size)
        {
            // add new entry at end
            long retval = _totalAllocatedSize + HeaderSize;

            // write header
            var temp = new byte[HeaderSize];
            temp[0] = Allocated;
            TypeConverter.WriteLongToByteArray( size, ref temp, 1, true );

            Write(temp, _totalAllocatedSize);
            // For example, allocating 8 bytes on an empty file gives payload 9 and a new file end
            // of 17.
            _totalAllocatedSize += size + HeaderSize;

            return retval;
        }
        #endregion

        #region Support classes
        /// <summary>
        /// <para>
        /// This is a really simple file connection manager that is used for serializing data between memory and disk.
        /// </para>
        /// This class creates the file that data will be serialized into if the file does not exist.
        /// Another thing that it does is open the output stream and input stream for data to make the link in the
        /// serialization process
        /// </summary>
        protected class SimpleFileConnectionManager : DisposableBase, IFileConnectionManager
        {
            private readonly IFilePath _fileConnection;
            private readonly Stream _fileStream;
            private readonly JavaBinaryWriter _dataOut;
            private readonly JavaBinaryReader _dataIn;

            /// <summary>
            /// Initialise the simple file connection parameters:
            ///     Create the simple database file
            ///       Open output and input binary data streams used for serialisation.
            /// </summary>
            /// <param name="fileConnection">
            /// The file connection.
            /// </param>
            public SimpleFileConnectionManager(IFilePath fileConnection)
            {
                if (!fileConnection.Exists)
                {
                    // The file is created empty first, because OpenFile is used for the streams
                    // below.
                    using (new StreamWriter( FilePathExtensions.Create(fileConnection) ))
                    {
                    }
                }                

                // This check runs after creation, so a missing "rem" file is created before being
                // rejected; the comparison is case-sensitive.
                if (fileConnection.FileExtension.Equals("rem"))
                {
                    // encryption is used
                    throw new ArgumentException("Encrypted files not supported");
                }

                _fileConnection = fileConnection;

                // File streams for input and output from serialized file
                _fileStream = _fileConnection.OpenFile(FileMode.OpenOrCreate, FileAccess.ReadWrite);
                // Writer and reader share one stream and therefore one position, so each
                // Get*Stream call repositions it and earlier positions are lost.
                _dataOut = new JavaBinaryWriter(_fileStream);
                _dataIn = new JavaBinaryReader(_fileStream);
            }

            #region IDisposable members
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (_dataOut != null)
                    {
                        _dataOut.Close();
                    }

                    if (_dataIn != null)
                    {
                        _dataIn.Close();
                    }
                }

                base.Dispose(disposing);
            }
            #endregion

            #region IFileConnectionManager Members
            /// <summary>
            /// Returns a binary reader from the file connection, for binary data reading.
            /// </summary>
            /// <param name="offset">
            /// The offset from the beginning of the file where the reading from disk will begin.
            /// </param>
            /// <returns>
            /// A binary reader for the file connection.
            /// </returns>
            public JavaBinaryReader GetDataInputStream(long offset)
            {
                // The position is set on the shared stream, which moves the writer too.
                _dataIn.BaseStream.Position = offset;
                return _dataIn;
            }

            /// <summary>
            /// Returns the DataOutputStream binary writer for the file
            /// </summary>
            /// <param name="offset">
            /// The offset from the beginning of the file where the writing to disk will begin
            /// </param>
            /// <returns>
            /// A java look alike binary file writer.
            /// </returns>
            public JavaBinaryWriter GetDataOutputStream(long offset)
            {
                _dataOut.BaseStream.Position = offset;
                return _dataOut;
            }

            /// <summary>
            /// Get the underlying file connection object.
            /// </summary>
            /// <returns>
            /// The file connection object.
            /// </returns>
            public IFilePath GetFileConnection()
            {
                return _fileConnection;
            }

            /// <inheritdoc />
            public void FlushOutputStream()
            {
                if (_dataOut != null)
                {
                    _dataOut.Flush();
                }
            }

            #endregion Implementation of IFileConnectionManager
        }
        
        /// <summary>
        /// A node that represents an area of freespace in the database file.  Versions of these nodes
        /// are stored in DB header and also as block headers and footers to help construct the FreeList.
        /// </summary>
        internal class FreeNode : IComparable
        {
            private readonly long _size;
            private readonly long _offset;

            /// <summary>
            /// Create a free node from the given size and offset.
            /// </summary>
            /// <param name="offset">
            /// The offset from the beginning of the file of the location of the free block to construct.
            /// </param>
            /// <param name="size">
            /// The size of the free node to construct.
            /// </param>
            internal FreeNode(long offset, long size)
            {
                _offset = offset;
                _size = size;
            }

            /// <summary>
            /// The size in bytes of the free block.
            /// </summary>
            internal long Size
            {
                get { return _size; }
            }

            /// <summary>
            /// The offset in bytes from the beginning of the database file that this node represents
            /// </summary>
            internal long Offset
            {
                get { return _offset; }
            }

            /// <summary>
            /// Compare the FreeNode's to order them internally in the file.
            /// Return -1, 0, 1 to indicate the relationship between the Node to this node.
            /// </summary>
            /// <param name="o">
            /// The Freenode to compare.
            /// </param>
            /// <returns>
            /// -1, 0, 1 to indicate the relationship between the Node to this node.
            /// </returns>
            public int CompareTo(object o)
            {
                if (!(o is FreeNode))
                {
                    throw new ArgumentException("Argument is not a FreeNode", "o");
                }

                var compFreeNode = (FreeNode) o;
                long compSizeCurrentFreeNode = compFreeNode.Size;

                // Orders by size only, larger first; blocks at different offsets with equal size
                // compare as equal.
                if (compSizeCurrentFreeNode < _size)
                {
                    return -1;
                }

                if (compSizeCurrentFreeNode > _size)
                {
                    return 1;
                }

                return 0;
            }
        }

        #region Interfaces
        /// <summary>
        /// This interface manages the connectivity with the file used for serializing and deserializing
        /// data between memory and disk.
        /// </summary>
        public interface IFileConnectionManager : IDisposable
        {
            /// <summary>
            /// Handle the binary writer stream used for database data serialisation.
            /// </summary>
            /// <param name="offset">
            /// The position to begin the insert rrequest to the database.
            /// </param>
            /// <returns>
            /// Returns a binary writer that can be used by the database to serialize data to disk.
            /// </returns>
            JavaBinaryWriter GetDataOutputStream(long offset);

            /// <summary>
            /// Handle the binary reader stream used for database data serialisation
            /// </summary>
            /// <param name="offset">
            /// The position to begin retrieving data from the database.
            /// </param>
            /// <returns>
            /// Returns a binary reader that can be used by the database to retrieve data from disk.
            /// </returns>
            JavaBinaryReader GetDataInputStream(long offset);

            /// <summary>
            /// Get the database file connection object.
            /// </summary>
            /// <returns>
            /// The database file connection object.
            /// </returns>
            IFilePath GetFileConnection();

            /// <summary>
            /// Flush the output stream.
            /// </summary>
            void FlushOutputStream();
        }
        #endregion
    }
    #endregion
}
