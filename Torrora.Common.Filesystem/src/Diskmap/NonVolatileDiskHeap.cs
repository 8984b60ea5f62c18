/*
 * Keeps a disk heap's free list as a B-tree stored in the heap's own file. Keys are 16-byte (size,
 * offset) pairs, so a lookup finds the smallest free extent at least as large as a request.
 * FreeListAdd and FreeListRemove walk down from the root through Block objects held in an
 * offset-keyed cache, then work back up through each block's parent reference to split, borrow or
 * merge. Changed blocks collect in a dirty set. Save writes them and then a trailer (client bytes,
 * their length, root offset, magic) that Open reads back from the end of the file; Open must run
 * first, as only it sets the minimum key count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torrora.Common.Utilities;


namespace Torrora.Common.Filesystem.Diskmap
{
    public class NonVolatileDiskHeap : AbstractDiskHeap
    {
        #region Private Fields

        /// <summary>
        /// Each key is 8 bytes of size followed by 8 bytes of offset, most significant byte first.
        /// KeySizeShift is log2 of 16, so shifting a key index left by it gives that key's byte
        /// position in a block's key array.
        /// </summary>
        private const int KeySize = 16;
        private const int KeySizeShift = 4;
        /// <summary>
        /// Marks an absent child or an empty tree. A stored block's child list ends at the first
        /// slot holding this value.
        /// </summary>
        private const long NullPtr = -1L;
        /// <summary>
        /// Compared with the last int of the file when opening; a mismatch counts as a corrupt heap
        /// file.
        /// </summary>
        private const int Magic = 19810512;
        /// <summary>
        /// An internal block has one more child than keys, so 84 keys need 85 child slots.
        /// </summary>
        private const int NumChildBlocks = 85;
        private const int MaxKeys = 84;
        /// <summary>
        /// Matches a serialized block exactly: 4 bytes of key count + 84 × 16 key bytes + 85 × 8
        /// child bytes = 4 + 1344 + 680 = 2028.
        /// </summary>
        private const int BlockSize = 2028;
        /// <summary>
        /// Before each tree operation the cache is trimmed to this size, each evicted entry saved
        /// first. The root and blocks that other cached blocks still hold as their parent are kept.
        /// </summary>
        private const int CacheSize = 64;
        /// <summary>
        /// Open sets this to (84 &gt;&gt; 1) - 1 = 41. A non-root block already at this count
        /// borrows a key from a sibling or merges instead of simply dropping one.
        /// </summary>
        private int _minNumKeys;
        /// <summary>
        /// Set by every free-list change and by SetClientBytes; Save returns at once while it is
        /// false.
        /// </summary>
        private bool _isDirty;
        /// <summary>
        /// Maps a file offset to the one Block object for it, so every path that reaches an offset
        /// shares the same in-memory copy and parent reference.
        /// </summary>
        private readonly Dictionary<long, Block> _blocksCache = new Dictionary<long, Block>();
        /// <summary>
        /// Blocks whose changes are not yet written. Block.SetDirty and SetClean keep this set and
        /// each block's own flag in step.
        /// </summary>
        private readonly HashSet<Block> _dirtyBlocks = new HashSet<Block>();

        /// <summary>
        /// NullPtr while the tree is empty.
        /// </summary>
        private long _rootOffset = -1L;

        private byte[] _clientBytes = new byte[0];

        #endregion


        /// <summary>
        /// Wraps the path in a SimpleFileConnectionManager and defers to the other constructor.
        /// </summary>
        public NonVolatileDiskHeap(IFilePath fileConnection) : this(new SimpleFileConnectionManager(fileConnection))
        {
        }


        public NonVolatileDiskHeap(IFileConnectionManager connectionManager) : base(connectionManager)
        {
            _connectionManager = connectionManager;
        }


        #region Public Methods

        public void Open(bool recreateIfCorrupt)
        {
            var stream = _connectionManager.GetFileConnection();
            long size;
            // A file whose size cannot be read or is zero is not parsed, leaving an empty tree and
            // zero-length client bytes.
            if (stream.TryGetFileSizeInBytes(FileInfoRefreshPolicy.ReloadAlways, out size) && (size > 0))
            {
                // The trailer is the last 16 bytes: int client length, long root offset, int
                // magic. Subtracting 4 + 8 + 4 leaves size at the trailer's start; e.g. a
                // 3000-byte file gives 2984.
                _totalAllocatedSize = size;
                size -= 4;
                size -= 8;
                size -= 4;

                try
                {
                    // A file shorter than the 16-byte trailer cannot hold one and is treated as
                    // corrupt.
                    if (size < 0) 
                        throw new InvalidHeapFileException();

                    JavaBinaryReader reader = GetDataInputStream(size);
                    int clientBytesLength = reader.ReadInt32();
                    long rootOffset = reader.ReadInt64();
                    int magic = reader.ReadInt32();
                    if (magic != Magic) throw new InvalidHeapFileException();

                    // Client bytes lie directly before the trailer, so they start at the trailer's
                    // start minus their length.
                    if (clientBytesLength > 0)
                    {
                        _clientBytes = new byte[clientBytesLength];
                        reader = GetDataInputStream(size - clientBytesLength);
                        reader.Read(_clientBytes, 0, clientBytesLength);
                    }

                    // Assigned only after the magic check passes, so a rethrown corruption error
                    // leaves the previous root offset in place.
                    _rootOffset = rootOffset;
                }
                catch (InvalidHeapFileException)
                {
                    // With recreateIfCorrupt the file is deleted, created again empty, and all
                    // loaded state is reset; otherwise the exception reaches the caller.
                    if (recreateIfCorrupt)
                    {
                        stream.TryDelete();
                        stream.Create();
                        _totalAllocatedSize = 0L;
                        _clientBytes = new byte[0];
                        _rootOffset = -1L;
                    }
                    else throw;
                }
            }
            // Reached on every path, including a missing file and a recreated one.
            _minNumKeys = (MaxKeys >> 1) - 1;
        }


        public void Save()
        {
            // Nothing is written unless the free list or the client bytes changed since the last
            // Save.
            if (!_isDirty) return;
                
            // Blocks are written before the trailer, so the root offset the trailer records points
            // at data already on disk.
            WriteDirtyBlocks();
                
            using (var stream = new MemoryStream())
            {
                using (var writer = new JavaBinaryWriter(stream))
                {
                    // Order matches what Open expects: client bytes, then their length, the root
                    // offset and the magic, so the magic ends up as the buffer's last four bytes.
                    writer.Write(_clientBytes, 0, _clientBytes.Length);
                    writer.WriteInt32(_clientBytes.Length);
                    writer.WriteInt64(_rootOffset);
                    writer.WriteInt32(Magic);
                    // The whole buffer is written at the offset AllocateAtEndOfFile returns for
                    // its length; Open finds it again by reading back from the file's final bytes.
                    var offset = AllocateAtEndOfFile(stream.Length);
                    var inWriter = GetDataOutputStream(offset);
                    inWriter.Write(stream.ToArray());
                    inWriter.Flush();
                }
            }

            // Cleared only after both the blocks and the trailer were written.
            _isDirty = false;
        }


        protected override void Dispose(bool disposing)
        {
            // Pending changes are saved on disposal. Any exception from Save is discarded so that
            // base disposal still runs.
            if (disposing)
            {
                try
                {
                    Save();
                }
                catch
                {
                }
            }

            base.Dispose(disposing);
        }

        #endregion Public Methods


        #region Public Methods

        public void FlushOutputStream()
        {
            _connectionManager.FlushOutputStream();
        }


        /// <summary>
        /// The array is stored without copying, and it is written on the next Save.
        /// </summary>
        public void SetClientBytes(byte[] bytes)
        {
            _clientBytes = bytes;
            _isDirty = true;
        }
        
        
        /// <summary>
        /// Returns the held array itself. Edits made to it are written only once SetClientBytes or
        /// a free-list change marks the heap dirty.
        /// </summary>
        public byte[] GetClientBytes()
        {
            return _clientBytes;
        }

        #endregion Public Methods


        #region Internal Methods

        /// <summary>
        /// Records a free extent. The tree is ordered by size, then offset, and each new key goes
        /// into a leaf; InsertKeyIntoBlock carries any split upward.
        /// </summary>
        internal override void FreeListAdd(long offset, long size)
        {
            _isDirty = true;
            // Trimming happens before any Block is fetched, so no block this call works on can be
            // evicted partway through.
            TrimCache();
            var key = CreateKey(size, offset);

            // An empty tree gets a root leaf holding just this key. Zero children marks it as a
            // leaf, and every child slot is NullPtr, as Save and Load require.
            if (IsNullPtr(_rootOffset))
            {
                // First insert.
                var keys = CreateKeys();
                var childs = CreateChilds();
                Array.Copy(key, 0, keys, 0, KeySize);
                BinaryHelpers.FillArray(childs, NullPtr, 0, NumChildBlocks);
                var root = CreateBlock(null, 1, keys, 0, childs);
                _rootOffset = root.GetOffset();
                return;
            }

            // Insert into a non-empty tree.
            var block = GetBlock(null, _rootOffset);
            while (true)
            {
                var idx = block.BinSearch(key);
                // The same (size, offset) pair may not be recorded twice.
                if (idx >= 0)
                {
                    throw new ArgumentException("Free block with offset " + offset + " and size " + size + " already exists");
                }

                // Turns BinSearch's -(insert + 1) result back into the insert position, which is
                // also the child to descend into; e.g. -3 becomes 2.
                idx = -(idx + 1);
                var childOffset = block.GetChildAt(idx);
                // GetChildAt returns NullPtr for any index in a leaf, so the descent ends at the
                // leaf this key belongs in.
                if (IsNullPtr(childOffset))
                {
                    // Found leaf.
                    InsertKeyIntoBlock(block, key, idx);
                    return;
                }

                block = GetBlock(block, childOffset);
            }
        }
        

        /// <summary>
        /// Removes and returns the smallest recorded extent whose (size, offset) key is not below
        /// the requested one. Returns null if the tree is empty or every key is smaller. Size is
        /// compared first, so the extent returned may be larger than asked for, and it carries its
        /// own offset and size.
        /// </summary>
        internal override FreeNode FreeListRemove(long offset, long size)
        {
            _isDirty = true;
            TrimCache();

            if (IsNullPtr(_rootOffset)) return null;

            var key = CreateKey(size, offset);

            // parent and parentIdx hold the best larger key found so far; null means none has been
            // seen.
            Block parent = null;
            int parentIdx = 0;
            Block block = GetBlock(null, _rootOffset);
            int idx;
            while (true)
            {
                idx = block.BinSearch(key);
                // An exact match is removed wherever it sits, internal block or leaf.
                if (idx >= 0)
                {
                    return RemoveIndexFromBlock(idx, block);
                }

                // Not found - if node has a child exceeding, then parent has a successor.
                idx = -(idx + 1);
                var childOffset = block.GetChildAt(idx);
                // The key at idx is the smallest key in this block above the target, and it is
                // below any candidate remembered from higher up, so the deepest such block wins.
                // E.g. searching (150, 0) in a root leaf with keys (100, 5000) and (200, 300)
                // gives idx 1 < 2, returning the 200-byte extent at offset 300.
                if (idx < block.GetNumKeys())
                {
                    // This is the lowest 'parent'
                    parent = block;
                    parentIdx = idx;
                }

                if (IsNullPtr(childOffset)) break;

                block = GetBlock(block, childOffset);
            }

            // No block held a larger key, so the target is beyond every recorded extent.
            return parent == null ? null : RemoveIndexFromBlock(parentIdx, parent);
        }
        
        #endregion Internal Methods


        #region Private Methods

        /// <summary>
        /// Iterates over a copy because Block.Save calls SetClean, which removes the block from
        /// _dirtyBlocks and would disturb an enumeration of the set itself.
        /// </summary>
        private void WriteDirtyBlocks()
        {
            if (_dirtyBlocks.Count > 0) 
            {
                var dirtyBlocks = new Block[_dirtyBlocks.Count];
                _dirtyBlocks.CopyTo(dirtyBlocks);
                foreach (var dirtyBlock in dirtyBlocks)
                {
                    dirtyBlock.Save();
                }
                _dirtyBlocks.Clear();
            }
        }


        /// <summary>
        /// Deletes key idx of block and returns its extent. A key in an internal block is first
        /// overwritten by its in-order successor, the first key of the leftmost leaf in its right
        /// subtree, so the actual deletion starts in a leaf.
        /// </summary>
        private FreeNode RemoveIndexFromBlock(int idx, Block block)
        {
            // Note: can't free immediately because we're iterating over in-memory blocks.
            var key = block.GetKeyAt(idx);
            // Size and offset are taken from a copied key before any shifting, since later steps
            // overwrite this slot.
            var removedSize = GetSize(key);
            var removedOffset = GetOffset(key);

            // Find a key to replace that one with.
            var succ = GetSuccessorBlock(block, idx);
            if (succ != null)
            {
                // Found replacement. Overwrite it and replace the succ!
                var succKey = succ.GetKeyAt(0);
                block.ReplaceKeyAt(succKey, idx);
                block = succ;
                idx = 0;
            }

            // Each pass removes one key. RemoveKeyAt returns -1 when the block absorbed the loss
            // by plain removal or by borrowing. Otherwise it returns the parent index of the
            // separator between the two merged blocks, and the next pass removes that separator
            // from the parent.
            while (true)
            {
                var parent = block.GetParent();
                idx = block.RemoveKeyAt(idx);
                
                if (parent == null)
                {
                    // Root.
                    if (block.GetNumKeys() == 0)
                    {
                        // Replace root with first child.
                        var firstChild = block.GetChildAt(0);
                        // An emptied root keeps its one remaining child at index 0, and that child
                        // becomes the root. Its cached object drops its parent reference so that
                        // later removals treat it as the root.
                        Block oldRoot = block;
                        if (!IsNullPtr(firstChild))
                        {
                            _rootOffset = firstChild;
                            block = GetCachedBlock(firstChild);
                            if (block != null) block.SetParent(null);
                        }
                        else
                        {
                            // Empty list.
                            _rootOffset = -1L;
                        }
                        // The old root is released only after _rootOffset has moved on.
                        FreeBlock(oldRoot);
                    }
                    return new FreeNode(removedOffset, removedSize);
                }

                if (idx == -1)
                {
                    // Block wasn't merged with parent - all keys are still in order.
                    return new FreeNode(removedOffset, removedSize);
                }

                block = parent;
            }
        }


        /// <summary>
        /// Inserts key at insertIndex. Whenever the block already holds 84 keys it is split, and
        /// the middle key and the new right sibling move up to the parent; this repeats until a
        /// block has room or a new root is made.
        /// </summary>
        private void InsertKeyIntoBlock(Block block, byte[] key, int insertIndex)
        {
            // A leaf insert adds no child; at higher levels rightChild is the sibling produced by
            // the split below.
            var rightChild = NullPtr;
            while (true)
            {
                if (block.GetNumKeys() < MaxKeys)
                {
                    // There's room for key.
                    block.Insert(key, insertIndex, rightChild);
                    return;
                }

                // No room for key: split the block.
                var res = block.Split(key, insertIndex, rightChild);
                block = block.GetParent();

                // Splitting the root grows the tree by one level. The new root holds only the
                // split key, with the old root at child 0 and its new sibling at child 1;
                // CreateBlock reparents both if they are cached.
                if (block == null)
                {
                    // Split the root. Create a new root.
                    var keys = CreateKeys();
                    var childs = CreateChilds();
                    Array.Copy(res._splitKey, 0, keys, 0, KeySize);
                    childs[0] = res._leftChild;
                    childs[1] = res._rightChild;
                    BinaryHelpers.FillArray(childs, NullPtr, 2, NumChildBlocks - 2);
                    var root = CreateBlock(null, 1, keys, 2, childs);
                    _rootOffset = root.GetOffset();
                    return;
                }

                // Go up and insert split key and new right sibling.
                key = res._splitKey;
                // The split key came out of a full child, so it cannot already be in the parent,
                // and BinSearch gives -(insert + 1).
                insertIndex = block.BinSearch(key);
                insertIndex = -(insertIndex + 1);
                rightChild = res._rightChild;
            }
        }


        /// <summary>
        /// Returns the leaf holding the in-order successor of key idx: one step into child idx + 1,
        /// then leftmost children down to the bottom. A leaf has no children, so it yields null.
        /// </summary>
        private Block GetSuccessorBlock(Block block, int idx)
        {
            var childOffset = block.GetChildAt(idx + 1);
            if (IsNullPtr(childOffset)) return null;
            do
            {
                block = GetBlock(block, childOffset);
                childOffset = block.GetChildAt(0);
            }
            while (!IsNullPtr(childOffset));
            
            return block;
        }


        /// <summary>
        /// The parent argument applies only when the block is loaded from disk; a block already in
        /// the cache keeps the parent reference it had.
        /// </summary>
        private Block GetBlock(Block parent, long offset)
        {
            var block = GetCachedBlock(offset);
            
            if(block != null )
                return block;
            
            block = new Block(parent, offset, this);
            CacheBlock(block);
            
            return block;
        }


        private Block CreateBlock(Block parent, int numKeys, byte[] keys, int numChildren, long[] children)
        {
            // Space for the block is allocated at once, but the block starts dirty and reaches the
            // file only when Save or cache eviction writes it.
            var offset = AllocateBlock(BlockSize);
            var block = new Block(parent, offset, this, numKeys, keys, numChildren, children);
            CacheBlock(block);

            return block;
        }


        private void CacheBlock(Block blockToCache)
        {
            // Dictionary.Add throws on a duplicate key, so only offsets that missed the cache or
            // were just allocated may be added.
            _blocksCache.Add(blockToCache.GetOffset(), blockToCache);
        }


        /// <summary>
        /// Runs before each tree operation, when no block is in use. Eviction takes the first
        /// enumerated entry that is not the root or a parent of a cached block. It is saved first
        /// so its changes are not lost.
        /// </summary>
        private void TrimCache()
        {
            // Parents stay cached so that a child's parent reference and the cache entry for that
            // offset remain the same object. If every cached block is the root or a parent,
            // trimming stops and the cache stays above CacheSize.
            while (_blocksCache.Count > CacheSize)
            {
                Block blockToWriteOut = null;
                foreach (var candidate in _blocksCache.Values)
                {
                    if (candidate.GetOffset() != _rootOffset && !IsParentOfCachedBlock(candidate))
                    {
                        blockToWriteOut = candidate;
                        break;
                    }
                }
                if (blockToWriteOut == null) return;
                blockToWriteOut.Save();
                _blocksCache.Remove(blockToWriteOut.GetOffset());
            }
        }


        /// <summary>
        /// Scans the whole cache, so trimming costs a full pass for every candidate it checks.
        /// </summary>
        private bool IsParentOfCachedBlock(Block block)
        {
            foreach (var cached in _blocksCache.Values)
            {
                if (cached.GetParent() == block) return true;
            }
            return false;
        }


        private Block GetCachedBlock(long offset)
        {
            Block block;
            return _blocksCache.TryGetValue(offset, out block) ? block : null;
        }


        /// <summary>
        /// Drops the block from the dirty set and the cache without writing it, then passes its
        /// offset to the FreeBlock(long) overload. The offset is read first because Free resets it
        /// to NullPtr.
        /// </summary>
        private void FreeBlock(Block blockToFree)
        {
            // No need to save soon-to-be-destroyed block.
            var offset = blockToFree.GetOffset();
            _dirtyBlocks.Remove(blockToFree);
            _blocksCache.Remove(offset);

            // mark slot as empty
            blockToFree.Free();
            FreeBlock(offset);
        }


        /// <summary>
        /// Note: compares in the size, offset order; returns a negative value if key &lt; keysToCompare or a positive value if key&gt;keysToCompare.
        /// </summary>
        private static int CompareByteArrays(byte[] key, byte[] keysToCompare, int startOffsetToCompare)
        {
            // Compares bytes as unsigned values. With CreateKey's byte order this matches numeric
            // order for non-negative sizes and offsets; e.g. sizes 1 and 256 first differ at byte
            // 6 (0 against 1), giving -1.
            var endIndex = startOffsetToCompare + key.Length;
            var cmpIndex = startOffsetToCompare;
            var myIndex = 0;
            while (cmpIndex < endIndex)
            {
                var a1 = key[myIndex] & 0xff;
                var a2 = keysToCompare[cmpIndex] & 0xff;
                var dff = a1 - a2;
                if (dff != 0)
                {
                    return dff;
                }
                cmpIndex++;
                myIndex++;
            }
            return 0;
        }


        /// <summary>
        /// Creates a key from the size of a free block and its offset.
        /// </summary>
        /// <param name="size">the size of a free block</param>
        /// <param name="offset">the offset of the free block</param>
        /// <returns>The key</returns>
        private static byte[] CreateKey(long size, long offset)
        {
            // Most significant byte first; e.g. size 32 with offset 4096 gives byte 7 = 0x20, byte
            // 14 = 0x10 and zero everywhere else.
            var key = new[] { (byte)((size >> 56) & 0xff),
                              (byte)((size >> 48) & 0xff),
                              (byte)((size >> 40) & 0xff),
                              (byte)((size >> 32) & 0xff),
                              (byte)((size >> 24) & 0xff),
                              (byte)((size >> 16) & 0xff),
                              (byte)((size >> 8) & 0xff),
                              (byte)(size & 0xff),

                              (byte)((offset >> 56) & 0xff),
                              (byte)((offset >> 48) & 0xff),
                              (byte)((offset >> 40) & 0xff),
                              (byte)((offset >> 32) & 0xff),
                              (byte)((offset >> 24) & 0xff),
                              (byte)((offset >> 16) & 0xff),
                              (byte)((offset >> 8) & 0xff),
                              (byte)(offset & 0xff)
                            };
            return key;
        }


        private long GetSize(byte[] key)
        {
            if (key.Length != KeySize)
            {
                throw new ArgumentException("Incorrect key array length.");
            }
            // Joins two 32-bit halves. Casting the low half to uint stops sign extension from
            // overwriting the high half when byte 4 is 0x80 or more.
            return ((long) (((key[0] & 0xff) << 24) | ((key[1] & 0xff) << 16) | ((key[2] & 0xff) << 8) | (key[3] & 0xff))
                        << 32)
                 | (uint) (((key[4] & 0xff) << 24) | ((key[5] & 0xff) << 16) | ((key[6] & 0xff) << 8) | (key[7] & 0xff));
        }


        private long GetOffset(byte[] key)
        {
            if (key.Length != KeySize)
            {
                throw new ArgumentException("Incorrect key array length.");
            }
            // Same as GetSize, over bytes 8 to 15.
            return ((long)(((key[8] & 0xff) << 24) | ((key[9] & 0xff) << 16) | ((key[10] & 0xff) << 8) | (key[11] & 0xff))
                        << 32)
                 | (uint)(((key[12] & 0xff) << 24) | ((key[13] & 0xff) << 16) | ((key[14] & 0xff) << 8) | (key[15] & 0xff));
        }


        private byte[] CreateKeys()
        {
            // 84 key slots × 16 bytes = 1344 bytes.
            return new byte[MaxKeys << KeySizeShift];
        }


        private long[] CreateChilds()
        {
            return new long[NumChildBlocks];
        }


        private static bool IsNullPtr(long ptr)
        {
            return ptr == NullPtr;
        }
        
        #endregion Private Methods


        #region Private Classes


        /// <summary>
        /// One tree node. The key buffer has all 84 slots, of which the first _numKeys are in
        /// order. The child array is empty (_numChildren 0) in a leaf and otherwise holds _numKeys
        /// + 1 offsets; unused child slots hold NullPtr.
        /// </summary>
        internal class Block
        {
            protected int _numKeys;
            protected int _numChildren;
            protected byte[] _keys;
            protected long[] _children;
            protected long _offset;
            protected Block _parentBlock;
            /// <summary>
            /// Mirrors whether this block is in the heap's dirty set.
            /// </summary>
            protected bool _dirty;
            protected NonVolatileDiskHeap _diskHeap;

            /// <summary>
            /// Loads an existing block from its file offset.
            /// </summary>
            internal Block(Block parent, long offset, NonVolatileDiskHeap diskHeap)
            {
                _parentBlock = parent;
                _offset = offset;
                _diskHeap = diskHeap;
                Load();
            }

            /// <summary>
            /// Builds a new block from prepared arrays. Cached children get this block as their
            /// parent, and the block starts dirty so that its first Save writes it.
            /// </summary>
            internal Block(Block parent, long offset, NonVolatileDiskHeap diskHeap, int numKeys, byte[] keys, int numChildren, long[] children)
            {
                _offset = offset;
                _numKeys = numKeys;
                _keys = keys;
                _numChildren = numChildren;
                _children = children;
                _parentBlock = parent;
                _diskHeap = diskHeap;
                for (var i = 0; i < numChildren; i++)
                {
                    SetParent(children[i]);
                }
                SetDirty();
            }


            /// <summary>
            /// Only cached children are updated; an uncached child gets its parent when GetBlock
            /// later loads it.
            /// </summary>
            internal void SetParent(long child)
            {
                var childBlock = _diskHeap.GetCachedBlock(child);
                if (childBlock != null)
                {
                    childBlock.SetParent(this);
                }
            }


            internal void SetDirty()
            {
                // _dirty changes only when the block joins the set, so repeated calls have no
                // further effect.
                if (!_diskHeap._dirtyBlocks.Contains(this))
                {
                    _diskHeap._dirtyBlocks.Add(this);
                    _dirty = true;
                }
            }


            internal void SetClean()
            {
                _diskHeap._dirtyBlocks.Remove(this);
                _dirty = false;
            }


            /// <summary>
            /// Reads the 2028-byte image: the key count, all 1344 key bytes, then child offsets up
            /// to the first NullPtr, which fixes _numChildren. The remaining slots are set to
            /// NullPtr without being read.
            /// </summary>
            internal void Load()
            {
                _keys = _diskHeap.CreateKeys();
                _children = _diskHeap.CreateChilds();
                var arrayBlock = new byte[BlockSize];
                _diskHeap.Read(arrayBlock, _offset);
                using (var reader = new JavaBinaryReader(new MemoryStream(arrayBlock)))
                {
                    _numKeys = reader.ReadInt32();
                    reader.Read(_keys, 0, _keys.Length);
                    _numChildren = 0;
                    while (_numChildren < NumChildBlocks)
                    {
                        var child = reader.ReadInt64();
                        _children[_numChildren] = child;
                        if (IsNullPtr(child))
                        {
                            BinaryHelpers.FillArray(_children, NullPtr, _numChildren + 1, NumChildBlocks - (_numChildren + 1));
                            break;
                        }
                        _numChildren++;
                    }
                }
                // A freshly read block matches the file, so it leaves the dirty set.
                SetClean();
            }

            internal void Save()
            {
                if (!_dirty) return;

                var arrayBlock = new byte[BlockSize];
                TypeConverter.WriteIntToByteArray(_numKeys, ref arrayBlock, 0, true);
                var offset = 4;
                for (var i = 0; i < _keys.Length; i++)
                {
                    arrayBlock[offset++] = _keys[i];
                }
                // All 85 child slots are written, so trailing slots must hold NullPtr for Load to
                // count children correctly; Split and RemoveKeyAt keep them that way.
                for (var i = 0; i < NumChildBlocks; i++)
                {
                    TypeConverter.WriteLongToByteArray(_children[i], ref arrayBlock, offset, true);
                    offset += 8;
                }
                _diskHeap.Write(arrayBlock, _offset);
                SetClean();
            }
            

            /// <summary>
            /// Locates 'key' among the keys of this block.
            /// </summary>
            /// <param name="key">the key to look for</param>
            /// <returns>non-negative integer idx if array contains 'key'<br/>
            /// <code>-(insert_idx + 1)</code> of key if array does not contain 'key'</returns>
            internal int BinSearch(byte[] key)
            {
                // Searches keys 0 to _numKeys - 1. E.g. keys (A, C) and target B: mid 1 gives B <
                // C so high = 1, mid 0 gives B > A so low = 1, and the result is -2, i.e. insert
                // position 1.
                var high = _numKeys;
                var low = 0;
                while (high != low)
                {
                    var mid = ((high + low) >> 1);
                    var c = CompareByteArrays(key, _keys, mid << KeySizeShift);
                    if (c < 0)
                    {
                        high = mid;
                    }
                    else if (c > 0)
                    {
                        low = mid + 1;
                    }
                    else if (c == 0)
                    {
                        return mid; // key found
                    }
                }
                return -(low + 1); // key not found
            }


            /// <summary>
            /// Needs fewer than 84 keys, which InsertKeyIntoBlock checks. Keys from idx move one
            /// slot right (Array.Copy handles the overlap). In an internal block, children from idx
            /// + 1 also move right and rightChild takes idx + 1, just right of the new key.
            /// </summary>
            internal void Insert(byte[] key, int idx, long rightChild)
            {
                var offset = KeySize * idx;
                if (idx < _numKeys)
                {
                    var len = (_numKeys << KeySizeShift) - offset;
                    Array.Copy(_keys, offset, _keys, offset + KeySize, len);
                }
                Array.Copy(key, 0, _keys, offset, KeySize);

                if (_numChildren != 0)
                {
                    var pos = idx + 1;
                    Array.Copy(_children, pos, _children, idx + 2, _numChildren - pos);
                    _children[pos] = rightChild;
                    SetParent(rightChild);
                    _numChildren++;
                }

                _numKeys++;
                SetDirty();
            }


            internal void ReplaceKeyAt(byte[] key, int idx)
            {
                Array.Copy(key, 0, _keys, idx << KeySizeShift, KeySize);
                SetDirty();
            }


            /// <summary>
            /// Leaves have no children, so any index yields NullPtr there; callers rely on this to
            /// detect leaves.
            /// </summary>
            internal long GetChildAt(int idx)
            {
                if (idx >= _numChildren) return NullPtr;
                return _children[idx];
            }


            /// <summary>
            /// Returns a copy, so later shifts in this block do not change a key a caller is still
            /// holding.
            /// </summary>
            internal byte[] GetKeyAt(int idx)
            {
                var key = new byte[KeySize];
                Array.Copy(_keys, idx << KeySizeShift, key, 0, KeySize);
                return key;
            }


            internal Block GetParent()
            {
                return _parentBlock;
            }


            internal void SetParent(Block newParent)
            {
                _parentBlock = newParent;
            }


            internal long GetOffset()
            {
                return _offset;
            }


            internal int GetNumKeys()
            {
                return _numKeys;
            }


            /// <summary>
            /// Handles splitIndex 43 to 84. This block keeps keys 0 to 41 and old key 42 becomes
            /// the split key. The sibling gets old keys 43 to splitIndex - 1, the new key, then the
            /// rest: 42 keys in all.
            /// </summary>
            private void SplitUpper(byte[] keyIn, int splitIndex, long rightChild
                                  , byte[] splitKey, byte[] newSiblingKeys, long[] sibChilds
                                  , int startIndex, int endIndex, int len)
            {
                // Split key is at index 42.
                Array.Copy(_keys, startIndex, newSiblingKeys, 0, len);
                Array.Copy(keyIn, 0, newSiblingKeys, len, KeySize);
                Array.Copy(_keys, startIndex - KeySize, splitKey, 0, KeySize);
                Array.Copy(_keys, endIndex, newSiblingKeys, len + KeySize, _keys.Length - endIndex);
                if (_numChildren == 0) return;

                // _numChildren is already 43, so len = splitIndex - 42 children come before
                // rightChild. E.g. splitIndex 50 moves children 43 to 50, then rightChild, then 51
                // to 84: 8 + 1 + 34 = 43.
                endIndex = splitIndex + 1;
                len = endIndex - _numChildren;
                Array.Copy(_children, _numChildren, sibChilds, 0, len);
                sibChilds[len] = rightChild;
                Array.Copy(_children, endIndex, sibChilds, len + 1, NumChildBlocks - endIndex);
            }


            /// <summary>
            /// Handles splitIndex 0 to 41. Old key 41 becomes the split key and the sibling takes
            /// old keys 42 to 83. Keys splitIndex to 40 shift right one slot to make room for the
            /// new key, leaving 42 here. _numKeys is already 42, so it marks where the sibling's 43
            /// children start, and rightChild goes in at splitIndex + 1.
            /// </summary>
            private void SplitLower(byte[] keyIn, int splitIndex, long rightChild
                                  , byte[] splitKey, byte[] newSiblingKeys, long[] sibChilds
                                  , int startIndex, int startIndex2, int startIndex3)
            {
                // Split key is at index 42.
                Array.Copy(_keys, startIndex - KeySize, splitKey, 0, KeySize);
                Array.Copy(_keys, startIndex, newSiblingKeys, 0, _keys.Length - startIndex);
                Array.Copy(_keys, startIndex2, _keys, startIndex3, startIndex - startIndex3);
                Array.Copy(keyIn, 0, _keys, startIndex2, KeySize);
                
                if (_numChildren == 0) return;

                Array.Copy(_children, _numKeys, sibChilds, 0, NumChildBlocks - _numKeys);
                startIndex = splitIndex + 1;
                startIndex2 = splitIndex + 2;
                Array.Copy(_children, startIndex, _children, startIndex2, _numChildren - startIndex2);
                _children[startIndex] = rightChild;
                SetParent(rightChild);
            }


            /// <summary>
            /// Handles splitIndex 42: this block keeps keys 0 to 41 and the sibling takes 42 to 83.
            /// The sibling's children are rightChild followed by old children 43 to 84.
            /// </summary>
            private void SplitMiddle(byte[] keyIn, long rightChild
                                   , byte[] splitKey, byte[] newSiblingKeys, long[] sibChilds
                                   , int cutIndex)
            {
                // Split key is our passed-on key (no need to use keysSibling).
                var len = _keys.Length - cutIndex;
                Array.Copy(_keys, cutIndex, newSiblingKeys, 0, len);
                Array.Copy(keyIn, 0, splitKey, 0, KeySize);

                if (_numChildren == 0) return;
                sibChilds[0] = rightChild;
                Array.Copy(_children, _numChildren, sibChilds, 1, NumChildBlocks - _numChildren);
            }


            /// <summary>
            /// Splits a full 84-key block while inserting keyIn at splitIndex. Of the 85 ordered
            /// keys, 42 stay, the 43rd moves up and 42 go to a new sibling under the same parent.
            /// In an internal block rightChild goes just right of keyIn, and the 86 children divide
            /// 43 and 43.
            /// </summary>
            internal SplitResult Split(byte[] keyIn, int splitIndex, long rightChild)
            {
                const int cutIndex = MaxKeys >> 1;
                var splitKey = new byte[KeySize];
                var newSiblingKeys = new byte[_keys.Length];
                var newSiblingChilds = new long[NumChildBlocks];

                // Update my size.
                _numKeys = cutIndex;
                int sibStartIdx;
                if (_numChildren != 0)
                {
                    // sibStartIdx doubles as the sibling's child count: 85 + 1 - 43 = 43, or 0
                    // when a leaf splits.
                    _numChildren = _numKeys + 1;
                    sibStartIdx = NumChildBlocks + 1 - _numChildren;
                }
                else
                {
                    sibStartIdx = 0;
                }

                int startIndex, idx, diff;
                if (splitIndex > cutIndex)
                {
                    // Split key is at index 42.
                    var cutKeyIndex = cutIndex + 1 << KeySizeShift;
                    var splitKeyIndex = splitIndex << KeySizeShift;
                    var keyBytesInSibling = splitKeyIndex - cutKeyIndex;
                    SplitUpper(keyIn, splitIndex, rightChild
                             , splitKey, newSiblingKeys, newSiblingChilds
                             , cutKeyIndex, splitKeyIndex, keyBytesInSibling);
                }
                else if (splitIndex < cutIndex)
                {
                    startIndex = cutIndex << KeySizeShift;
                    idx = splitIndex << KeySizeShift;
                    diff = idx + KeySize;
                    SplitLower(keyIn, splitIndex, rightChild
                             , splitKey, newSiblingKeys, newSiblingChilds
                             , startIndex, idx, diff);
                }
                else
                {
                    startIndex = cutIndex << KeySizeShift;
                    SplitMiddle(keyIn, rightChild
                              , splitKey, newSiblingKeys, newSiblingChilds
                              , startIndex);
                }

                // Slots past each block's child count are reset to NullPtr, as Save and Load
                // require.
                if (_numChildren == 0)
                {
                    BinaryHelpers.FillArray(newSiblingChilds, NullPtr);
                }
                else
                {
                    BinaryHelpers.FillArray(_children, NullPtr, _numChildren, NumChildBlocks - _numChildren);
                    BinaryHelpers.FillArray(newSiblingChilds, NullPtr, sibStartIdx, NumChildBlocks - sibStartIdx);
                }
                // NumChildBlocks - _numKeys - 1 = 85 - 42 - 1 = 42 keys for the sibling. Its
                // constructor reparents its cached children, including a moved rightChild.
                var sibling = _diskHeap.CreateBlock(_parentBlock, NumChildBlocks - _numKeys - 1
                                                        , newSiblingKeys, sibStartIdx, newSiblingChilds);
                SetDirty();

                return new SplitResult(splitKey, _offset, sibling._offset);
            }


            /// <summary>
            /// Removes key[idx] from node, updating all children pointers appropriately.
            /// </summary>
            /// <param name="idx">index of key to remove</param>
            /// <param name="keepRight">if <code>true</code> - remove the key at <code>idx</code> and
            /// keep the child to the right,<br/>
            /// if <code>false</code> - remove the key at <code>idx+1</code> and
            /// keep the child to the left.</param>
            internal void RemoveKeyAt(int idx, bool keepRight)
            {
                // Both modes remove the key at idx by shifting later keys left; the flag picks
                // only the child. keepRight drops child idx, otherwise child idx + 1 goes.
                var offset = ((idx + 1) << KeySizeShift);
                var rightOffset = _numKeys << KeySizeShift;
                Array.Copy(_keys, offset, _keys, offset - KeySize, rightOffset - offset);
                _numKeys--;
                if (_numChildren != 0)
                {
                    if (keepRight)
                    {
                        offset = idx + 1;
                        Array.Copy(_children, offset, _children, idx, _numChildren - offset);
                    }
                    else
                    {
                        offset = idx + 2;
                        Array.Copy(_children, offset, _children, idx + 1, _numChildren - offset);
                    }
                    _numChildren--;
                    // The vacated last slot becomes NullPtr so that a later Save and Load see the
                    // right child count.
                    _children[_numChildren] = NullPtr;
                }
                SetDirty();
            }


            /// <summary>
            /// Removes key[idx] from node, updating all children pointers appropriately.
            /// </summary>
            /// <param name="idx">index of key to remove</param>
            /// <returns>if parent block was merged with another one - index of the deleted block,
            /// <code>-1</code> otherwise</returns>
            internal int RemoveKeyAt(int idx)
            {
                // A block above 41 keys, or the root at any size, can lose a key directly.
                // Otherwise it would drop to 40, so it borrows a key from a sibling or merges.
                if (_numKeys > _diskHeap._minNumKeys || _parentBlock == null)
                {
                    RemoveKeyAt(idx, false);
                    return -1;
                }

                // The block's last key is used to find this block's slot in the parent. Its first
                // key may be the successor just copied into the parent, but the last one cannot.
                var key = GetKeyAt(_numKeys - 1);
                var parentIdx = _parentBlock.BinSearch(key);

                // A child's last key cannot equal a key in its parent, so a match means the stored
                // tree is inconsistent.
                if (parentIdx >= 0)
                {
                    throw new InvalidDataException();
                }
                // parentIdx is now this block's child index within the parent.
                parentIdx = -(parentIdx + 1);

                var parentNumKeys = _parentBlock.GetNumKeys();
                // A right sibling exists only when parentIdx is below the parent's key count;
                // parentIdx above 0 means a left sibling exists.
                if (parentNumKeys > parentIdx)
                {
                    // Try borrowing right.
                    if (BorrowRight(idx, parentIdx))
                    {
                        return -1;
                    }
                }

                if (parentIdx != 0)
                {
                    // Try borrowing left.
                    if (BorrowLeft(idx, parentIdx))
                    {
                        return -1;
                    }
                }

                // Both siblings sit at the minimum, so the key and child idx + 1 are dropped by
                // hand. No SetDirty is needed: MergeWithRight marks this block dirty, or FreeBlock
                // discards it.
                var offset = ((idx + 1) << KeySizeShift);
                var rightOffset = _numKeys << KeySizeShift;
                Array.Copy(_keys, offset, _keys, offset - KeySize, rightOffset - offset);
                _numKeys--;

                if (_numChildren != 0)
                {
                    offset = idx + 2;
                    Array.Copy(_children, offset, _children, idx + 1, _numChildren - offset);
                    _numChildren--;
                    _children[_numChildren] = NullPtr;
                }

                // A merge leaves 40 + 1 + 41 = 82 keys, within 84. The right sibling is used when
                // one exists; the parent's last child instead has its left sibling absorb it. The
                // returned index names the separator the caller removes from the parent.
                if (parentIdx == 0 || parentNumKeys > parentIdx)
                {
                    return MergeWithRight(parentIdx);
                }

                var updatableBlock = _diskHeap.GetBlock(_parentBlock, _parentBlock.GetChildAt(parentIdx - 1));
                return updatableBlock.MergeWithRight(parentIdx - 1);
            }


            /// <summary>
            /// Appends the parent's separator at parentIdx, then all of the right sibling's keys
            /// and children, reparents the moved cached children and frees the sibling. The parent
            /// still holds that separator and child parentIdx + 1 pointing at the freed block; the
            /// caller removes both using the returned index.
            /// </summary>
            private int MergeWithRight(int parentIdx)
            {
                // parentIdx is the index of this block in parent.
                var zdroak = _parentBlock.GetKeyAt(parentIdx);     // Key to bring down from parent.
                var myOffset = _numKeys << KeySizeShift;   // Start of range to insert to.
                Array.Copy(zdroak, 0, _keys, myOffset, KeySize);
                var rightBlock = _diskHeap.GetBlock(_parentBlock, _parentBlock.GetChildAt(parentIdx + 1));
                Array.Copy(rightBlock._keys, 0, _keys, myOffset + KeySize, rightBlock._numKeys << KeySizeShift);
                _numKeys += 1 + rightBlock._numKeys;
                if (_numChildren != 0)
                {
                    Array.Copy(rightBlock._children, 0, _children, _numChildren, rightBlock._numChildren);
                    _numChildren += rightBlock._numChildren;
                    for (var i = 0; i < rightBlock._numChildren; i++)
                        SetParent(rightBlock._children[i]);
                }
                _diskHeap.FreeBlock(rightBlock);
                SetDirty();

                return parentIdx;
            }


            /// <summary>
            /// Used when the right sibling has more than the minimum. The separator comes down to
            /// this block's end, the sibling's first key goes up in its place, and the sibling's
            /// first child becomes this block's last child. Losing the target and gaining the
            /// separator keeps this block at 41 keys.
            /// </summary>
            private bool BorrowRight(int idx, int parentIdx)
            {
                // Try to borrow from right.
                var rightSibOffset = _parentBlock.GetChildAt(parentIdx + 1);
                var rightSib = _diskHeap.GetBlock(_parentBlock, rightSibOffset);
                var rightSibNumKeys = rightSib.GetNumKeys();
                if (rightSibNumKeys != _diskHeap._minNumKeys)
                {
                    // Really borrow key from right sibling.
                    var ourOldParentKey = _parentBlock.GetKeyAt(parentIdx);
                    var newParentKey = rightSib.GetKeyAt(0);
                    var theirChild = rightSib.GetChildAt(0);
                    // The sibling's key 0 and child 0 are dropped only after both were read.
                    rightSib.RemoveKeyAt(0, true);               
                    _parentBlock.ReplaceKeyAt(newParentKey, parentIdx); 
                    // Drops the target key and child idx + 1 before the separator is appended at
                    // the end.
                    RemoveKeyAt(idx, false);                     
                    Array.Copy(ourOldParentKey, 0, _keys, _numKeys << KeySizeShift, KeySize);
                    _numKeys++;                                  
                    if (theirChild != NullPtr)
                    {
                        _children[_numChildren] = theirChild;
                        _numChildren++;
                        SetParent(theirChild);   
                    }
                    SetDirty();
                    return true;
                }
                return false;
            }


            /// <summary>
            /// Mirror of BorrowRight. The left sibling's last key goes up, the old separator at
            /// parentIdx - 1 comes down to slot 0, and the sibling's last child becomes child 0
            /// here.
            /// </summary>
            private bool BorrowLeft(int idx, int parentIdx)
            {
                // Try to borrow from left.
                var leftSibOffset = _parentBlock.GetChildAt(parentIdx - 1);
                var leftSib = _diskHeap.GetBlock(_parentBlock, leftSibOffset);
                var leftSibNumKeys = leftSib.GetNumKeys();
                if (leftSibNumKeys != _diskHeap._minNumKeys)
                {
                    // Really borrow key from left sibling.
                    var theirChild = leftSib.GetChildAt(leftSibNumKeys);
                    var newParentKey = leftSib.GetKeyAt(leftSibNumKeys - 1);
                    var ourOldParentKey = _parentBlock.GetKeyAt(parentIdx - 1);
                    leftSib.RemoveKeyAt(leftSibNumKeys - 1, false);              
                    _parentBlock.ReplaceKeyAt(newParentKey, parentIdx - 1);      
                    // Shifting keys 0 to idx - 1 right by one overwrites key idx, deleting the
                    // target without changing the count; e.g. idx 2 turns (k0, k1, k2, k3) into
                    // (p, k0, k1, k3).
                    Array.Copy(_keys, 0, _keys, KeySize, idx << KeySizeShift );  
                    Array.Copy(ourOldParentKey, 0, _keys, 0, KeySize);           
                    if (theirChild != NullPtr)
                    {                                                                      
                        // Likewise, shifting children 0 to idx overwrites child idx + 1, removing
                        // it while theirChild takes slot 0.
                        Array.Copy(_children, 0, _children, 1, idx + 1);         
                        _children[0] = theirChild;                               
                        SetParent(theirChild);   
                    }
                    SetDirty();
                    return true;
                }
                return false;
            }


            /// <summary>
            /// Leaves the object detached: no parent, not dirty, and an offset of NullPtr.
            /// </summary>
            internal void Free()
            {
                SetParent(null);
                SetClean();
                _offset = NullPtr;
            }
        }


        /// <summary>
        /// Carries a split's middle key plus the offsets of the split block (left) and its new
        /// sibling (right), for inserting into the parent or building a new root.
        /// </summary>
        internal class SplitResult
        {
            internal long _leftChild;
            internal long _rightChild;
            internal byte[] _splitKey;


            public SplitResult(byte[] splitKey, long leftChild, long rightChild)
            {
                _splitKey = splitKey;
                _leftChild = leftChild;
                _rightChild = rightChild;
            }
        }


        #endregion // Private Classes
    }
}
