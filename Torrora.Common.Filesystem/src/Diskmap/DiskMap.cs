/*
 * Keeps a hash table with separate chaining inside a NonVolatileDiskHeap. A contiguous array of
 * fixed 53-byte entry records starts at _tableRoot. Colliding entries live in separately allocated
 * records, linked by next and previous offsets, and each record points to its own heap blocks
 * holding the serialized key and value. Callers pass reusable ISerializable objects that the map
 * fills from stored bytes, so a lookup compares the caller's key against a scratch key read back
 * from disk. Open must run before Put, Get, Remove, Clear or enumeration, because it creates the
 * heap and either loads the saved header or lays out an empty table. Put grows and rebuilds the
 * table through TryResize, and Save writes the header back into the heap's client bytes only after
 * a mutation.
 */
using System;
using System.Collections;
using System.IO;
using Torrora.Common.Filesystem.Diskmap.Helpers;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem.Diskmap
{
    /// <summary>
    /// A map(dictionary) object backed by a <seealso cref="NonVolatileDiskHeap"/>. The data is serialized to the heap. 
    /// Note: the <seealso cref="ISerializable"/>'s hashCode() and equals() are used to determine associations in the map.
    /// </summary>
    public class DiskMap : DisposableBase
    {
        /// <summary>
        /// Entries allowed per slot before growing; with 17 slots the grow threshold is
        /// (long)(17*0.75) = 12.
        /// </summary>
        private const double DefaultLoadFactor = 0.75;
        private const int DefaultInitialSize = 17;
        /// <summary>
        /// Byte size of one on-disk entry record, 1+4+8*5+4*2 = 53. The field order must match
        /// WriteTo, GetEntry, InitTableHeap, ClearEntryAtOffset and the enumerator. The fixed field
        /// positions 21 (nextOffset) and 37 (prevOffset) used by UpdateNextOffset and
        /// TableEntry.Clear follow from this layout.
        /// </summary>
        private const long TableEntrySize = 1 // isValid
                                            + 4 // hashCode
                                            + 8 // keyOffset
                                            + 8 // valueOffset
                                            + 8 // nextOffset
                                            + 8 // offset
                              + 8 // prevOffset
                              + 4 // keySize
                              + 4; // valueSize

        /// <summary>
        /// File handed to the heap when Open runs; the constructor only stores it.
        /// </summary>
        private readonly IFilePath _fileConnection;

        /// <summary>
        /// Null until Open; all entry reads and writes go through it, including those made by
        /// TableEntry.
        /// </summary>
        private NonVolatileDiskHeap _heap;
        /// <summary>
        /// Count of live entries; it is persisted in the header and also bounds how many entries
        /// TableEntryEnumerator yields.
        /// </summary>
        private long _size;

        /// <summary>
        /// Heap offset of slot 0 of the table array; slot i sits at _tableRoot + i*53.
        /// </summary>
        private long _tableRoot;
        /// <summary>
        /// Count at which Put triggers growth, (long)(_capacity*_loadFactor), recomputed whenever
        /// capacity changes or is loaded.
        /// </summary>
        private long _nextGrowSize;
        private long _capacity;
        private double _loadFactor;
        /// <summary>
        /// Reset only after Save finishes both the header and the heap save, so a Save that throws
        /// leaves it set.
        /// </summary>
        private bool _isDirty;

        /// <summary>
        /// Starts with 17 slots and load factor 0.75; Open replaces both with the stored values
        /// when the heap already holds a header.
        /// </summary>
        public DiskMap(IFilePath fileConnection) : this(fileConnection, DefaultInitialSize, DefaultLoadFactor)
        {
        }

        /// <summary>
        /// No heap is opened here; that happens in Open.
        /// </summary>
        private DiskMap(IFilePath fileConnection, long initialSize, double loadFactor)
        {
            Validate.ParamGreaterThanZero(initialSize, "initialSize");
            Validate.ParamWithinRange(loadFactor, 0, 1, "loadFactor");

            this._capacity = initialSize;
            this._loadFactor = loadFactor;
            // Cast truncates toward zero: 17*0.75 = 12.75 gives 12.
            this._nextGrowSize = (long) (_capacity*_loadFactor);
            this._fileConnection = fileConnection;
        }

        /// <summary>
        /// Opens without asking the heap to recreate a corrupt file.
        /// </summary>
        public void Open()
        {
            Open(false);
        }

        /// <summary>
        /// The flag is passed to the heap's Open; InitTable then either loads the saved header or
        /// allocates a fresh empty table.
        /// </summary>
        public void Open(bool recreateMapIfCorrupt)
        {
            _heap = new NonVolatileDiskHeap(_fileConnection);
            _heap.Open(recreateMapIfCorrupt);
            InitTable();
        }

        /// <summary>
        /// Stored in the header by Save and restored by InitTable; empty for a new map.
        /// </summary>
        private string _version = "";

        /// <summary>
        /// Marks the map dirty, so the next Save persists the version even if no entry changed.
        /// </summary>
        public void SetVersion(string version)
        {
            if (version == null)
            {
                throw new ArgumentNullException();
            }
            _version = version;

            _isDirty = true;
        }

        public string GetVersion()
        {
            return _version;
        }

        /// <summary>
        /// Insert or update that does not hand back the previous value.
        /// </summary>
        public void Put(ISerializable key, ISerializable tmpKey, ISerializable value)
        {
            Put(key, tmpKey, value, null);
        }

        /// <summary>
        /// tmpKey is a scratch object that Find fills from each stored key in the chain. currValue,
        /// when not null, receives the previous value on an update. Returns null when a new entry
        /// was created, and currValue when an existing key was updated.
        /// </summary>
        public ISerializable Put(ISerializable key, ISerializable tmpKey, ISerializable value, ISerializable currValue)
        {
            _isDirty = true;

            // Growth is checked before the lookup, so an update of an existing key can also
            // enlarge the table. Example with 17 slots: a Put made while 11 entries exist passes
            // 12, which reaches the threshold and grows the table to 35 slots.
            TryResize(_size + 1);

            long longHashCode = Hash(key);
            // Computed after TryResize because the slot depends on the possibly new _capacity and
            // _tableRoot.
            long tableOffset = GetTableEntryOffset(longHashCode);
            TableEntryResult tableEntryResult = Find(key, tmpKey, longHashCode, tableOffset);
            TableEntry entry = tableEntryResult._entry;
            TableEntry prevEntry = tableEntryResult._prevEntry;
            // No match: prevEntry is null only when the bucket slot holds no valid record,
            // otherwise it is the last record of that chain.
            if (entry == null)
            {
                if (prevEntry == null)
                {
                    //No existing hashtable entries, so create a new one
                    CreateTableEntry(key, value, tableOffset, -1);
                }
                else
                {
                    //No existing Linkedentry was found, so create a new one
                    long tableOffset1 = _heap.Malloc(TableEntrySize);
                    // The new record is back-linked to the chain's last entry, and that entry's
                    // forward link is patched next through its nextOffset field.
                    CreateTableEntry(key, value, tableOffset1, prevEntry._offset);
                    prevEntry.UpdateNextOffset(tableOffset1);
                }
                _size++;
                return null;
            }
            //Existing Linked Entry was found, so update the 'value'
            tableEntryResult._entry.UpdateValue(value, currValue);
            // UpdateValue moved the value to a new heap block, so the record must be rewritten to
            // store the new valueOffset and valueSize.
            tableEntryResult._entry.WriteTo(tableEntryResult._entry._offset);
            return currValue;
        }

        /// <summary>
        /// value is filled in place from the stored bytes and returned; null means the key is
        /// absent and value is left untouched.
        /// </summary>
        public ISerializable Get(ISerializable key, ISerializable tmpKey, ISerializable value)
        {
            long longHashCode = Hash(key);
            long tableOffset = GetTableEntryOffset(longHashCode);
            TableEntryResult tableEntryResult = Find(key, tmpKey, longHashCode, tableOffset);
            if (tableEntryResult._entry == null)
            {
                return null;
            }
            tableEntryResult._entry.GetValue(value);
            return value;
        }

        /// <summary>
        /// Fills value with the stored value before the entry and its key and value blocks are
        /// freed. When the key is absent it returns null without marking the map dirty.
        /// </summary>
        public ISerializable Remove(ISerializable key, ISerializable tmpKey, ISerializable value)
        {
            long longHashCode = Hash(key);
            long tableOffset = GetTableEntryOffset(longHashCode);
            TableEntryResult tableEntryResult = Find(key, tmpKey, longHashCode, tableOffset);
            if (tableEntryResult._entry == null)
            {
                return null;
            }
            _isDirty = true;
            //Existing Linked Entry was found, so remove the entire 'entry'
            tableEntryResult._entry.Clear(value);
            _size--;
            return value;
        }

        /// <summary>
        /// Persists the header so a later Open can find the table. Entry records are written
        /// through the heap during each operation; only the header waits for Save.
        /// </summary>
        public void Save()
        {
            // Nothing is written when no Put, Remove, Clear or SetVersion happened since the last save.
            if (!_isDirty)
            {
                return;
            }
            using (var outputStream = new JavaBinaryWriter(new MemoryStream()))
            {
                {
                    // Field order must match the reads in InitTable: table root, capacity, size,
                    // load factor, then the length-prefixed version.
                    outputStream.WriteInt64(_tableRoot);
                    outputStream.WriteInt64(_capacity);
                    outputStream.WriteInt64(_size);
                    outputStream.WriteDouble(_loadFactor);

                    outputStream.Write2ByteStringLength(this._version);
                    outputStream.WriteString(this._version);


                    // The header replaces the heap's client bytes before the heap itself is saved.
                    _heap.SetClientBytes(((MemoryStream) outputStream.BaseStream).ToArray());
                }
                _heap.Save();
            }

            _isDirty = false;
        }

        /// <summary>
        /// Saves before releasing the heap, discarding any exception from Save so the heap is still
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _heap != null)
            {
                try
                {
                    Save();
                }
                catch (Exception)
                {}
                _heap.Dispose();
            }
            base.Dispose(disposing);
        }

        public long Size
        {
            // Also readable before Open, where it is 0.
            get { return _size; }
        }

        /// <summary>
        /// Reads Current before the first MoveNext because the enumerator loads its first entry
        /// lazily from Current. Afterwards all table slots are rewritten as empty and the count is
        /// reset.
        /// </summary>
        public void Clear()
        {
            IEnumerator entries = Entries();
            do
            {
                var entry = (TableEntry) entries.Current;
                if (entry != null)
                {
                    entry.Clear();
                }
            } while (entries.MoveNext());

            InitTableHeap(_tableRoot, _capacity);
            _size = 0;
            _isDirty = true;
        }

        /// <summary>
        /// Lazily yields the same key object, refilled for each entry, so a caller that keeps keys
        /// must copy them before advancing. Entries come slot by slot and along each chain.
        /// </summary>
        public System.Collections.IEnumerable Keys(ISerializable key)
        {
            var tableEntryEnum = new TableEntryEnumerator(this);
            var te = (TableEntry) tableEntryEnum.Current;
            while (te != null)
            {
                yield return te.GetKey(key);
                tableEntryEnum.MoveNext();
                te = (TableEntry) tableEntryEnum.Current;
            }
        }

        /// <summary>
        /// Yields the same value object each step, refilled from the current entry, so its contents
        /// change as iteration advances.
        /// </summary>
        public System.Collections.IEnumerable Values(ISerializable value)
        {
            var tableEntryEnum = new TableEntryEnumerator(this);
            var te = (TableEntry) tableEntryEnum.Current;
            while (te != null)
            {
                te.GetValue(value);
                yield return value;
                tableEntryEnum.MoveNext();
                te = (TableEntry) tableEntryEnum.Current;
            }
        }

        /// <summary>
        /// With saved client bytes, the header fields are read in the order Save wrote them and the
        /// grow threshold is recomputed; with none, an empty table is allocated. An IOException on
        /// either path becomes InvalidHeapFileException.
        /// </summary>
        private void InitTable()
        {
            try
            {
                byte[] clientBytes = _heap.GetClientBytes();
                // An empty byte array means no header was ever saved, so the constructor's
                // capacity is used for a new table.
                if (clientBytes.Length > 0)
                {
                    using (var inputStream = new JavaBinaryReader(new MemoryStream(clientBytes)))
                    {
                        _tableRoot = inputStream.ReadInt64();
                        _capacity = inputStream.ReadInt64();
                        _size = inputStream.ReadInt64();
                        _loadFactor = inputStream.ReadDouble();

                        _version = inputStream.ReadString();
                    }

                    //Compute the 'nextGrowSize'
                    _nextGrowSize = (long) (_capacity*_loadFactor);
                }
                else
                {
                    // Allocates capacity*53 bytes, which is 901 for the default 17 slots.
                    _tableRoot = _heap.Malloc(TableEntrySize*_capacity);
                    InitTableHeap(_tableRoot, _capacity); //Empty hash db
                }
            }
            catch (IOException)
            {
                throw new InvalidHeapFileException();
            }
        }

        /// <summary>
        /// Writes capacity empty records back to back from tableRoot, using -1 for absent offsets
        /// and 0 for sizes, and flushes once at the end.
        /// </summary>
        private void InitTableHeap(long tableRoot, long capacity)
        {
            JavaBinaryWriter outputStream = _heap.GetDataOutputStream(tableRoot);
            for (int i = 0; i < capacity; i++)
            {
                outputStream.WriteBoolean(false); //isValid - false
                outputStream.WriteInt32(0); //hashCode is 0
                outputStream.WriteInt64(-1); //keyOffset
                outputStream.WriteInt64(-1); //valueOffset
                outputStream.WriteInt64(-1); //nextOffset
                outputStream.WriteInt64(-1); //offset
                outputStream.WriteInt64(-1); //prevOffset
                outputStream.WriteInt32(0); //keySize is 0
                outputStream.WriteInt32(0); //valueSize is 0
            }
            _heap.FlushOutputStream();
        }

        /// <summary>
        /// Serializes key and value into memory first to learn their byte sizes, allocates a heap
        /// block of exactly that size for each and copies the bytes in. It then writes a valid
        /// record at offset with no successor.
        /// </summary>
        private void CreateTableEntry(ISerializable key, ISerializable value, long offset, long prevEntryOffset)
        {
            // Resets the record area first; offset is either an empty table slot or a block just
            // returned by Malloc.
            ClearEntryAtOffset(offset);

            long keyOffset;
            long valueOffset;
            int keySize;
            int valueSize;
            {
                using (var byteArrayOutputStream = new JavaBinaryWriter(new MemoryStream()))
                {
                    {
                        key.serialize(byteArrayOutputStream);
                        keySize = (int) byteArrayOutputStream.BaseStream.Length;
                        using (var byteArrayOutputStream2 = new JavaBinaryWriter(new MemoryStream()))
                        {
                            value.serialize(byteArrayOutputStream2);
                            valueSize = (int) byteArrayOutputStream2.BaseStream.Length;

                            keyOffset = _heap.Malloc(keySize);
                            JavaBinaryWriter outputStream = _heap.GetDataOutputStream(keyOffset);

                            outputStream.Write(((MemoryStream) byteArrayOutputStream.BaseStream).ToArray());

                            valueOffset = _heap.Malloc(valueSize);
                            JavaBinaryWriter outputStream2 = _heap.GetDataOutputStream(valueOffset);

                            outputStream2.Write(((MemoryStream) byteArrayOutputStream2.BaseStream).ToArray());
                        }
                    }
                }
            }

            // Stored in signed 32-bit form; GetLongHashCode recovers the same unsigned value when
            // the table is rebuilt.
            int hashCode = (int) Hash(key);
            {
                var newEntry = new TableEntry(hashCode, keyOffset, valueOffset, -1, offset, prevEntryOffset, keySize,
                                              valueSize, this);
                newEntry.WriteTo(offset);
                _heap.FlushOutputStream();
            }
        }

        /// <summary>
        /// Writes an empty record (isValid false, offsets -1, sizes 0), which GetEntry and the
        /// enumerator then treat as no entry.
        /// </summary>
        private void ClearEntryAtOffset(long newEntryOffset)
        {
            JavaBinaryWriter outputStream = _heap.GetDataOutputStream(newEntryOffset);

            outputStream.WriteBoolean(false); //isValid
            outputStream.WriteInt32(0); //hashcode
            outputStream.WriteInt64(-1); //keyoffset
            outputStream.WriteInt64(-1); //valueOffset
            outputStream.WriteInt64(-1); //nextOffset
            outputStream.WriteInt64(-1); //offset
            outputStream.WriteInt64(-1); //prevOffset
            outputStream.WriteInt32(0); //keysize
            outputStream.WriteInt32(0); //valueSize

            outputStream.Flush();
        }

        /// <summary>
        /// Returns null for the -1 link marker and for a record whose isValid byte is false, so an
        /// empty table slot reads as no entry.
        /// </summary>
        private TableEntry GetEntry(long offset)
        {
            if (offset == -1)
            {
                return null;
            }
            JavaBinaryReader inputStream = _heap.GetDataInputStream(offset);
            bool isValid = inputStream.ReadBoolean();
            if (!isValid)
            {
                return null;
            }
            int hashCode = inputStream.ReadInt32();
            long keyOffset = inputStream.ReadInt64();
            long valueOffset = inputStream.ReadInt64();
            long nextOffset = inputStream.ReadInt64();
            long tableEntryOffset = inputStream.ReadInt64();
            long prevOffset = inputStream.ReadInt64();
            int keySize = inputStream.ReadInt32();
            int valueSize = inputStream.ReadInt32();

            return new TableEntry(hashCode, keyOffset, valueOffset, nextOffset, tableEntryOffset, prevOffset, keySize,
                                  valueSize, this);
        }

        /// <summary>
        /// Hash is already non-negative, so the modulo lands in 0..capacity-1. Example: hash code
        /// -1 masks to 4294967295, and 4294967295 % 17 = 0, giving _tableRoot + 0*53.
        /// </summary>
        private long GetTableEntryOffset(long longHashCode)
        {
            long newEntryOffset = _tableRoot + (longHashCode%_capacity)*TableEntrySize;
            return newEntryOffset;
        }

        /// <summary>
        /// Walks the chain from the bucket slot. It returns the match with its predecessor, or no
        /// match with the chain's last entry, or both null when the slot is empty.
        /// </summary>
        private TableEntryResult Find(ISerializable key, ISerializable currKey, long longHashCode, long tableEntryOffset)
        {
            var intHashCode = (int) longHashCode;
            TableEntry currEntry = GetEntry(tableEntryOffset);

            TableEntry prevEntry = null;

            while (currEntry != null)
            {
                // The int hash is compared first, so a stored key is read from disk and
                // deserialized into currKey only when the hashes agree.
                if (currEntry._hashCode == intHashCode && key.Equals(currEntry.GetKey(currKey)))
                {
                    return new TableEntryResult(currEntry, prevEntry);
                }
                prevEntry = currEntry;
                if (currEntry._nextOffset == -1)
                {
                    return new TableEntryResult(null, prevEntry);
                }
                currEntry = GetEntry(currEntry._nextOffset);
            }

            return new TableEntryResult(currEntry, prevEntry);
        }

        /// <summary>
        /// Picks the first capacity in the series n -&gt; 2n+1, starting from the current one,
        /// whose threshold exceeds newSize, then reinserts each entry into a new array.
        /// </summary>
        private void TryResize(long newSize)
        {
            if (newSize < _nextGrowSize)
            {
                return;
            }
            long tmpCapacity = _capacity;
            // Example: 17 gives threshold 12, which is not above 12, so it becomes 35 with
            // threshold 26.
            while ((long) (tmpCapacity*_loadFactor) <= newSize)
            {
                tmpCapacity = tmpCapacity*2 + 1;
            }
            _nextGrowSize = (long) (tmpCapacity*_loadFactor);
            long tmpTableRoot = _heap.Malloc(TableEntrySize*tmpCapacity);
            InitTableHeap(tmpTableRoot, tmpCapacity);

            IEnumerator entries = Entries();
            var oldTableEntry = (TableEntry) entries.Current;
            while (oldTableEntry != null)
            {
                // The copy keeps the existing key and value blocks and drops all links; AddToTable
                // assigns its new position and chain links.
                var copy = new TableEntry(oldTableEntry._hashCode, oldTableEntry._keyOffset, oldTableEntry._valueOffset,
                                          -1, -1, -1, oldTableEntry._keySize, oldTableEntry._valueSize, this);
                AddToTable(tmpTableRoot, tmpCapacity, copy);
                entries.MoveNext();
                oldTableEntry = (TableEntry) entries.Current;
            }
            // The old array is freed, and _tableRoot and _capacity are switched, only after the
            // loop, because the enumerator reads the old table through these fields while copying.
            _heap.FlushOutputStream();
            _heap.Free(_tableRoot);

            _tableRoot = tmpTableRoot;
            _capacity = tmpCapacity;
        }

        /// <summary>
        /// Places the record in the bucket slot when that slot is empty. Otherwise it allocates a
        /// new record at the end of the bucket's chain and links it both ways.
        /// </summary>
        private void AddToTable(long tmpTableRoot, long tmpCapacity, TableEntry oldTableEntry)
        {
            long longHashCode = oldTableEntry.GetLongHashCode();
            long newEntryOffset = tmpTableRoot + (longHashCode%tmpCapacity)*TableEntrySize;
            TableEntry entry = GetEntry(newEntryOffset);
            if (entry == null)
            {
                oldTableEntry.WriteTo(newEntryOffset);
                return;
            }
            //a <code>TableEntry</code> already exists, so find the end of the linked list of Entries
            TableEntry prevEntry = entry;
            // Tracks the heap offset of prevEntry, which becomes the new record's back link.
            long lastEntryOffset = newEntryOffset;
            while (entry._nextOffset != -1)
            {
                lastEntryOffset = entry._nextOffset;
                entry = GetEntry(entry._nextOffset);
                prevEntry = entry;
            }
            long offset = _heap.Malloc(TableEntrySize);
            oldTableEntry._prevOffset = lastEntryOffset;
            oldTableEntry.WriteTo(offset);
            prevEntry.UpdateNextOffset(offset);
        }

        private IEnumerator Entries()
        {
            return new TableEntryEnumerator(this);
        }

        /// <summary>
        /// Masks the int hash to its unsigned 32-bit value so the bucket modulo is never negative;
        /// -1 becomes 4294967295.
        /// </summary>
        private static long Hash(Object objToHash)
        {
            return objToHash.GetHashCode()&0xFFFFFFFFL;
        }

        /// <summary>
        /// Result of Find: the matching entry or null, plus the entry before it in the chain.
        /// </summary>
        internal class TableEntryResult
        {
            internal TableEntry _entry;
            internal TableEntry _prevEntry;

            public TableEntryResult(TableEntry entry, TableEntry prevEntry)
            {
                _entry = entry;
                _prevEntry = prevEntry;
            }
        }

        /// <summary>
        /// In-memory copy of one 53-byte record. _offset is where the record sits in the heap, and
        /// field changes reach disk only through WriteTo or the targeted writes in UpdateNextOffset
        /// and Clear.
        /// </summary>
        internal class TableEntry
        {
            internal readonly DiskMap _diskMap;
            internal readonly int _hashCode;

            internal readonly long _keyOffset;

            internal readonly int _keySize;
            internal long _nextOffset;
            internal long _offset;
            internal long _prevOffset;

            internal long _valueOffset;

            internal int _valueSize;

            internal TableEntry(int hashCode, long keyOffset, long valueOffset, long nextOffset, long offset,
                                long prevOffset, int keySize, int valueSize, DiskMap diskMap)
            {
                this._hashCode = hashCode;
                this._keyOffset = keyOffset;
                this._valueOffset = valueOffset;
                this._nextOffset = nextOffset;
                this._offset = offset;
                this._prevOffset = prevOffset;
                this._keySize = keySize;
                this._valueSize = valueSize;
                this._diskMap = diskMap;
            }


            /// <summary>
            /// Deserializes at most _keySize bytes into the supplied object and returns that same
            /// object.
            /// </summary>
            internal ISerializable GetKey(ISerializable key)
            {
                BinaryReader inputStream = _diskMap._heap.GetDataInputStream(this._keyOffset);
                var newInputStream = new BoundedDataInputStream(inputStream, _keySize);
                key.deSerialize(newInputStream);
                return key;
            }

            /// <summary>
            /// Reads at most _valueSize bytes from the value block into the supplied object.
            /// </summary>
            internal void GetValue(ISerializable value)
            {
                BinaryReader inputStream = _diskMap._heap.GetDataInputStream(this._valueOffset);
                var newInputStream = new BoundedDataInputStream(inputStream, _valueSize);
                value.deSerialize(newInputStream);
            }

            /// <summary>
            /// Reads the current value into oldValue first when one is given, then replaces the
            /// value block with a new one sized to the serialized newValue. Only the in-memory
            /// fields change; the caller must call WriteTo to persist the new offset and size.
            /// </summary>
            internal ISerializable UpdateValue(ISerializable newValue, ISerializable oldValue)
            {
                if (oldValue != null)
                {
                    GetValue(oldValue);
                }

                using (var byteArrayOutputStream = new JavaBinaryWriter(new MemoryStream()))
                {
                    newValue.serialize(byteArrayOutputStream);

                    _diskMap._heap.Free(_valueOffset);
                    this._valueOffset = _diskMap._heap.Malloc(byteArrayOutputStream.BaseStream.Length);
                    this._valueSize = (int) byteArrayOutputStream.BaseStream.Length;
                    JavaBinaryWriter outputStream = _diskMap._heap.GetDataOutputStream(_valueOffset);

                    outputStream.Write(((MemoryStream) byteArrayOutputStream.BaseStream).ToArray());
                }

                return oldValue;
            }

            /// <summary>
            /// Undoes the int truncation made in CreateTableEntry, giving the same unsigned value
            /// Hash produced for the key, so the entry lands in the matching bucket of a rebuilt
            /// table.
            /// </summary>
            internal long GetLongHashCode()
            {
                return _hashCode & 0xFFFFFFFFL;
            }

            /// <summary>
            /// Writes the full record, marked valid, at the given offset.
            /// </summary>
            internal void WriteTo(long newEntryOffset)
            {
                // Set before writing so the stored offset field matches the record's location.
                this._offset = newEntryOffset;
                JavaBinaryWriter outputStream = _diskMap._heap.GetDataOutputStream(newEntryOffset);

                //1 byte isValid
                outputStream.WriteBoolean(true);
                //4 byte hashCode
                outputStream.WriteInt32(_hashCode);
                //8 bytes keyOffset
                outputStream.WriteInt64(_keyOffset);
                //8 bytes valueOffset
                outputStream.WriteInt64(_valueOffset);
                //8 bytes nextOffset
                outputStream.WriteInt64(_nextOffset);
                //8 bytes offset
                outputStream.WriteInt64(_offset);
                //8 bytes prevOffset
                outputStream.WriteInt64(_prevOffset);
                //4 bytes keySize
                outputStream.WriteInt32(_keySize);
                //4 bytes valueSize
                outputStream.WriteInt32(_valueSize);

                //TOTAL: 1+4+8*5+4*2 = 53

                outputStream.Flush();
            }

            /// <summary>
            /// Patches only the nextOffset field, 21 bytes in, after isValid, hashCode, keyOffset
            /// and valueOffset.
            /// </summary>
            internal void UpdateNextOffset(long linkedEntryOffset)
            {
                JavaBinaryWriter outputStream = _diskMap._heap.GetDataOutputStream(this._offset + 21);

                //8 bytes nextOffset
                outputStream.WriteInt64(linkedEntryOffset);
                outputStream.Flush();
            }

            /// <summary>
            /// Frees the key and value blocks, then unlinks the record in one of three cases.
            /// </summary>
            internal void Clear()
            {
                _diskMap._heap.Free(_keyOffset);
                _diskMap._heap.Free(_valueOffset);

                long longNextOffset = -1;
                // With a successor, the successor's record is copied into this slot while keeping
                // this entry's prevOffset, so a chain's head stays at its fixed table position.
                // The successor's old block is then freed.
                if (_nextOffset >= 0)
                {
                    //Remove entry in the linked list
                    TableEntry nextEntry = _diskMap.GetEntry(_nextOffset);
                    nextEntry._prevOffset = _prevOffset;
                    nextEntry.WriteTo(_offset);
                    longNextOffset = nextEntry._nextOffset;
                    if (longNextOffset >= 0)
                    {
                        // 37 is the prevOffset field: nextOffset at 21 plus 8 bytes each for
                        // nextOffset and offset; the entry after the successor now points back to
                        // this slot.
                        JavaBinaryWriter outputStream2 = _diskMap._heap.GetDataOutputStream(longNextOffset + 37);
                        outputStream2.WriteInt64(_offset);
                        outputStream2.Flush();
                    }
                    _diskMap._heap.Free(_nextOffset);
                    _nextOffset = _offset;
                }
                else if (_prevOffset >= 0)
                {
                    //The entry is the last one in the linked list, so clear the prev's nextOffset
                    JavaBinaryWriter outputStream1 = _diskMap._heap.GetDataOutputStream(_prevOffset + 21);
                    // longNextOffset is still -1 here, so the previous entry becomes the end of
                    // the chain.
                    outputStream1.WriteInt64(longNextOffset);
                    outputStream1.Flush();
                    _diskMap._heap.Free(_offset);
                }
                else
                {
                    // A lone entry in its table slot: the slot is reset to empty in place, because
                    // table slots belong to the array and are not freed one by one.
                    _diskMap.ClearEntryAtOffset(_offset);
                }

                _diskMap._heap.FlushOutputStream();
            }

            /// <summary>
            /// Reads the value out before Clear frees its block.
            /// </summary>
            internal void Clear(ISerializable value)
            {
                GetValue(value);
                Clear();
            }
        }

        /// <summary>
        /// Visits entries slot by slot and, within a slot, along its chain, stopping after as many
        /// entries as the map held when it was created.
        /// </summary>
        internal class TableEntryEnumerator : IEnumerator
        {
            private readonly long _initSize;

            private readonly DiskMap _diskMap;
            private long _currentIndex;

            private TableEntry _currentEntry;
            /// <summary>
            /// -1 so that the first LoadNextTableEntry starts at slot 0.
            /// </summary>
            private long _currentTableEntry = -1;

            public TableEntryEnumerator(DiskMap diskMap)
            {
                _diskMap = diskMap;
                // Captured once, so the number of entries yielded does not follow later changes to
                // the map.
                _initSize = _diskMap._size;
            }


            #region Implementation of IEnumerator

            public void Reset()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Returns null once the captured count has been yielded; the first read loads the
            /// first valid slot.
            /// </summary>
            public object Current
            {
                get
                {
                    if (_currentIndex >= _initSize)
                    {
                        return null;
                    }
                    if (_currentEntry == null && _currentIndex == 0)
                    {
                        LoadNextTableEntry(); //First time
                    }
                    return _currentEntry;
                }
            }

            /// <summary>
            /// Follows the current entry's chain while it has a successor; otherwise it scans
            /// forward to the next valid table slot.
            /// </summary>
            public bool MoveNext()
            {
                _currentIndex++;
                if (_currentIndex >= _initSize)
                {
                    return false;
                }
                if (_currentEntry == null || _currentEntry._nextOffset == -1)
                {
                    LoadNextTableEntry();
                }
                else
                {
                    LoadNextLinkedEntry();
                }
                return true;
            }

            #endregion

            /// <summary>
            /// Advances one slot and scans forward past records whose isValid byte is false. Throws
            /// if the starting slot is already past the end of the array.
            /// </summary>
            private void LoadNextTableEntry()
            {
                _currentTableEntry++;
                if (_currentTableEntry >= _diskMap._capacity)
                {
                    throw new InvalidOperationException("Error: _currentTableEntry (" + _currentTableEntry +
                                                        ") >= _capacity (" + _diskMap._capacity + ")");
                }
                long newEntryOffset = _diskMap._tableRoot + (_currentTableEntry*TableEntrySize);
                JavaBinaryReader inputStream = _diskMap._heap.GetDataInputStream(newEntryOffset);
                while (_currentTableEntry < _diskMap._capacity)
                {
                    bool isValid = inputStream.ReadBoolean();
                    if (isValid)
                    {
                        break;
                    }
                    else
                    {
                        // TableEntrySize - 1 = 52 skips the rest of an invalid record, leaving the
                        // stream at the next slot's isValid byte.
                        inputStream.BaseStream.Seek(TableEntrySize - 1, SeekOrigin.Current);
                        _currentTableEntry++;
                    }
                }

                int hashCode = inputStream.ReadInt32();
                long keyOffset = inputStream.ReadInt64();
                long valueOffset = inputStream.ReadInt64();
                long nextOffset = inputStream.ReadInt64();
                long offset = inputStream.ReadInt64();
                long prevOffset = inputStream.ReadInt64();
                int keySize = inputStream.ReadInt32();
                int valueSize = inputStream.ReadInt32();

                var currentEntry = new TableEntry(hashCode, keyOffset, valueOffset, nextOffset, offset, prevOffset,
                                                  keySize, valueSize, _diskMap);
                this._currentEntry = currentEntry;
            }

            private void LoadNextLinkedEntry()
            {
                this._currentEntry = _diskMap.GetEntry(_currentEntry._nextOffset);
            }
        }
    }
}
