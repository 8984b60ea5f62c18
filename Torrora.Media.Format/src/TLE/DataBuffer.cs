using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Torrora.Common.Utilities;

namespace Torrora.Media.Format.TLE
{
    /// <summary>An implementation of the <c>DataBuffer</c> class for the TLE format library.
    /// This class provides for accessing a byte-array optionally as a stream of data.
    /// It supports buffering of data, with the ability to expand the available data,
    /// compress the data to use less space, and the ability to safely destroy
    /// the data when it is no longer needed.</summary>
    public class DataBuffer
    {
        #region Internal support... or debugging values.

        /// <summary>
        /// Only zero() reads this flag; while it is false, zero() leaves the buffer contents
        /// untouched.
        /// </summary>
        public static bool _secureOldObjects = false;

        /// <summary>
        /// The live data spans _start up to _length within _buffer; _buffer.Length may be larger,
        /// which is spare capacity for growth.
        /// </summary>
        private byte[] _buffer;
        private int _length;
        private int _position;
        /// <summary>
        /// Public positions and lengths are relative to _start, while _position and _length are
        /// absolute indices into _buffer.
        /// </summary>
        private int _start;

        #endregion

        #region Construction

        /// <summary>Initializes a new instance of the <see cref="DataBuffer"/> class.</summary>
        public DataBuffer() { setData(null, 0, 0); }
        
        /// <summary>Initializes a new instance of the <see cref="DataBuffer"/> class.</summary>
        /// <param name="bufferSize">The buffer size.</param>
        public DataBuffer(int bufferSize) { setData(null, 0, bufferSize); }

        /// <summary>Sets the data.</summary>
        /// <param name="contents">The contents.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="numBytes">The number bytes.</param>
        public void setData(byte[] contents, int offset, int numBytes)
        {
            // A negative offset or count is rejected before any state changes, so the buffer keeps
            // its previous contents on failure.
            if (offset < 0 || numBytes < 0) { throw new ArgumentException(); }

            if (contents != null) {
                // A supplied array is used as-is, and the end is clipped to its size. With a
                // 10-byte array, offset 4 and numBytes 20, _length becomes 10.
                _buffer = contents; _length = Math.Min(_buffer.Length, offset + numBytes);
            } else if (numBytes != 0) {
                // With no array but a size, this allocates empty capacity: the data length is 0,
                // and writes fill it from the front.
                _buffer = new byte[numBytes]; _length = 0;
            } else {
                _buffer = null; _length = 0;
            }
            // The start is clamped to the length, so an offset past the data leaves an empty view
            // rather than one with negative length.
            _start = Math.Min(_length, offset); _position = _start;
        }

        /// <summary>Resets the state of the data buffer instance.</summary>
        public void reset() { _buffer = null; _length = 0; _position = _start = 0; }

        #endregion

        #region Position Support

        /// <summary>Returns the position in the buffer that where the next operation will be performed.</summary>
        /// <returns>The buffer position in relationship to the start of the buffer data.</returns>
        public int getPosition() { return _position - _start; }

        /// <summary>Sets the data buffer's position to the specified index.</summary>
        /// <param name="newPosition">The new position in the buffer.</param>
        public void setPosition(int newPosition) { _position = MathUtilities.clamp(_start, _start + newPosition, _length); }

        /// <summary>Skips byte(s) in the data buffer.</summary>
        /// <param name="n">Number of bytes to skip.</param>
        /// <returns>How many bytes were actually skipped.</returns>
        public int skipBytes(int n) { if (n <= 0) { return 0; } int z = Math.Min(_length - _position, n); _position += z; return z; }

        #endregion

        #region Length Support

        /// <summary>Returns the number of bytes currently in use in the buffer.</summary>
        /// <returns>The size of the contained data, in bytes.</returns>
        public int getLength() { return _length - _start; }

        /// <summary>Sets the number of bytes that are available in the buffer for reading and writing.</summary>
        /// <param name="newLength">The new length of the buffer, in bytes.</param>
        public void setLength(int newLength)
        {
            if (newLength < 0) { throw new ArgumentException(); }
            // The caller's length is relative to the start, so it is turned into an absolute end
            // index here.
            newLength += _start;
            // The position is pulled back when the buffer shrinks, so it never points past the
            // data.
            ensureBuffer(newLength); _length = newLength; _position = Math.Min(_length, _position);
        }

        /// <summary>Resize the buffer so that it contains enough space for this data.</summary>
        /// <param name="newLength">The new length of the buffer, in bytes.</param>
        public void ensureLength(int newLength) { ensureBuffer(_start + newLength); }

        /// <summary>Resize the buffer so that it can store at least the supplied value amount of data.</summary>
        /// <param name="dataLength">The amount of data to prepare space to store.</param>
        public void ensureCapacity(int dataLength)
        {
            // Ensure that the stream data can store 'dataLength' more data where 'dataLength' is a buffer-local value.
            ensureBuffer(_position + dataLength);
        }

        /// <summary>
        /// The argument is an absolute end index. Growing the buffer also moves _length up to it,
        /// so the new bytes count as data right away.
        /// </summary>
        protected void ensureBuffer(int newLength)
        {
            // A request at or below the current length changes nothing, so this never shrinks the
            // data.
            if (newLength >= _length) {
                if (_buffer == null) {
                    _buffer = new byte[newLength];
                } else if (newLength > _buffer.Length) {
                    // Capacity grows by at least a quarter to amortise repeated small writes. A
                    // 100-byte buffer asked for 101 grows to 125, but asked for 300 it grows to
                    // 300.
                    int capacity = Math.Max(newLength, (int)(_buffer.Length + 0.25 * _buffer.Length));
                    System.Array.Resize<byte>(ref _buffer, capacity);
                }
                // The length is raised even when no reallocation was needed, so writers can copy
                // straight into [_position, newLength).
                _length = newLength;
            }
        }

        /// <summary>Trims the size of the buffer so that it stores no more data than necessary.</summary>
        public void trim() { trim(true); }
        
        /// <summary>Allows for a resize or replace of the underlying array.</summary>
        /// <param name="resize">if set to <c>true</c> perform a physical resize of the buffer.</param>
        public void trim(bool resize)
        {
            if (_buffer != null) {
                // Everything after the current position is dropped, so call this after writing,
                // with the position at the end of the data.
                _length = _position;
                if (resize) {
                    // A shrink to the exact length makes later writes reallocate again.
                    System.Array.Resize<byte>(ref _buffer, _length);
                }
            }
        }

        /// <summary>Trims the head.</summary>
        /// <param name="resize">if set to <c>true</c> [resize].</param>
        public void trimHead(bool resize)
        {
            // This works from array index 0, not _start, so the bytes before the position,
            // including any offset region, are discarded.
            if (_buffer != null && _position > 0) {
                // The unread tail moves to the front, and the position and length are rebased to
                // match.
                int toCopy = _length - _position;
                Array.Copy(_buffer, _position, _buffer, 0, toCopy);
                _length = toCopy;
                _position = 0;
                _start = 0;
                if (resize) {
                    System.Array.Resize<byte>(ref _buffer, _length);
                }
            }
        }

        #endregion

        #region Availability Support

        /// <summary>Returns the number of bytes available for reading, from the current position in the buffer.</summary>
        /// <returns>Number of bytes remaining to be processed in the buffer.</returns>
        public int available() { return _length - _position; }

        /// <summary>Returns a value indicating whether all the data in this data buffer stream has been processed.</summary>
        /// <returns><c>true</c> if all contents have been processed, otherwise <c>false</c>.</returns>
        public bool eof() { return _position >= _length; }

        /// <summary>Rewinds the data buffer position so that it points at the start of the buffer.</summary>
        public void rewind() { _position = _start; }

        #endregion

        #region Array Manipulation

        /// <summary>Returns a copy of the contents of the buffer as an array.</summary>
        /// <returns>A copy of the raw contents of the buffer, as an array.</returns>
        public byte[] toArray()
        {
            byte[] a;
            if (_buffer != null) {
                // Only the bytes from the start to the length are copied, so any offset region and
                // spare capacity are left out.
                a = new byte[_length - _start];
                Array.Copy(_buffer, _start, a, 0, a.Length);
            } else { 
                // An unallocated buffer gives an empty array, not null.
                a = new byte[0];
            }
            return a;
        }

        /// <summary>Returns a reference to the internal byte array that this instance is managing.
        /// This should <b>not</b> be used to modify data within it, as this can lead to non-defined
        /// behaviour with the stream interface to the data buffer.</summary>
        /// <returns>A reference to the internal byte array.</returns>
        public byte[] getArray() { if (_buffer != null) { return _buffer; } return new byte[0]; }
        
        /// <summary>Returns the index in the array where the buffer actually starts.</summary>
        /// <remarks>The array returned by <see cref="getArray"/> can be treated as starting at this position,
        /// simply by adding this offset when accessing any items in the buffer.</remarks>
        /// <returns>The start of the array buffer.</returns>
        public int getArrayStart() { return _start; }
        
        /// <summary>Returns the index in the array that actually stores the current byte that would be returned by <see cref="readByte"/>.</summary>
        /// <remarks>The array returned by <see cref="getArray"/> can be treated as starting at this position,
        /// simply by adding this offset when accessing any items in the buffer.</remarks>
        /// <returns>The actual position in the byte array stream.</returns>
        public int getArrayPosition() { return _position; }

        /// <summary>Returns the length of the array that <see cref="getArray"/> would return, from the 0 index.</summary>
        /// <remarks>This is not the length of the data buffer, in that it includes the <a href="getArrayStart"/> and
        /// <a href="getArrayPosition"/> members into the underlying byte array.</remarks>
        /// <returns>The length of the internal byte array.</returns>
        public int getArrayLength() { return _length; }

        #endregion

        #region Reading a Primitive

        /// <summary>Reads a single byte value.</summary>
        /// <returns>The next byte value.</returns>
        /// <exception cref="System.IO.EndOfStreamException">Thrown if no more data is available.</exception>
        public byte readByte()
        {
            // If we're at the end of the stream (or beyond it for some reason), throw an exception.
            if (_position >= _length) { throw new EndOfStreamException(); }
            // The bounds check above guards this index, which is why it needs no separate null
            // check when _length is 0.
            return _buffer[_position++];
        }

        /// <summary>Reads a single boolean value.</summary>
        /// <returns>The next boolean value.</returns>
        /// <exception cref="EndOfStreamException">Thrown if no more data is available.</exception>
        public bool readBoolean() { return !(readByte() == 0); }

        /// <summary>Reads the next byte from the buffer.</summary>
        /// <remarks>This is a primitive read method that does not perform any state checks.</remarks>
        /// <returns>The next byte in the buffer, between 0x0 and 0xFF.</returns>
        private int nextByte() { return _buffer[_position++] & 0xFF; }

        /// <summary>Reads a single character value.</summary>
        /// <returns>The next character value.</returns>
        /// <exception cref="EndOfStreamException">Thrown if no more characters are available.</exception>
        public char readChar()
        {
            char c = (char)0;
            if (_position + 2 > _length) { throw new EndOfStreamException(); }
            // This is big-endian: the high byte comes first. The pair 0x00 0x41 reads as 'A'.
            c = (char)(nextByte() << 8 | nextByte());
            return c;
        }

        /// <summary>Reads some data from this stream, into the provided <c>outputBuffer</c>.</summary>
        /// <param name="outputBuffer">Output buffer of data to place given data into.</param>
        public void readFully(byte[] outputBuffer) { readFully(outputBuffer, 0, outputBuffer.Length); }
        /// <summary>Reads some data from this stream, into the provided <c>outputBuffer</c>.</summary>
        /// <param name="outputBuffer">Output buffer of data to place given data into.</param>
        /// <param name="outputBufferOffset">Offset to start writing to in the output buffer.</param>
        /// <param name="outputBufferLength">Length of space to read data into in the output buffer.</param>
        public void readFully(byte[] outputBuffer, int outputBufferOffset, int outputBufferLength)
        {
            // This is all-or-nothing: on a short read it throws without copying anything or moving
            // the position.
            if (outputBufferLength > _length - _position) { throw new EndOfStreamException(); }
            // The copy is skipped for zero bytes, so a null _buffer with an empty request does not
            // fault.
            if (outputBufferLength != 0) { Array.Copy(_buffer, _position, outputBuffer, outputBufferOffset, outputBufferLength); }
            _position += outputBufferLength;
        }

        /// <summary>Reads some data from this stream, into the provided <c>outputBuffer</c>.</summary>
        /// <param name="outputBuffer">Output buffer of data to place given data into.</param>
        /// <returns>Number of bytes actually read into the output buffer.</returns>
        public int read(byte[] outputBuffer) { return read(outputBuffer, 0, outputBuffer.Length); }
        /// <summary>Reads some data from this stream, into the provided <c>outputBuffer</c>.</summary>
        /// <param name="outputBuffer">Output buffer of data to place given data into.</param>
        /// <param name="outputBufferOffset">Offset to start writing to in the output buffer.</param>
        /// <param name="outputBufferLength">Length of space to read data into in the output buffer.</param>
        /// <returns>Number of bytes actually read into the output buffer.</returns>
        public int read(byte[] outputBuffer, int outputBufferOffset, int outputBufferLength)
        {
            // Unlike readFully, this copies as many bytes as are available and returns that count,
            // which is 0 at the end of the data.
            int toRead = Math.Min(outputBufferLength, _length - _position);
            if (toRead != 0) { Array.Copy(_buffer, _position, outputBuffer, outputBufferOffset, toRead); }
            _position += toRead;
            return toRead;
        }

        /// <summary>Reads all the remaining data out of this buffer into the output stream.</summary>
        /// <remarks>The buffer will be at EOF after this.</remarks>
        /// <param name="outputStream">The output stream to read into.</param>
        /// <returns>Number of bytes written into the stream.</returns>
        public int read(Stream outputStream) { return read(outputStream, _length - _position); }
        /// <summary>Reads data out of this buffer into the output stream.</summary>
        /// <remarks>The specified number of bytes are read, or as many as are available if they are less than the requested amount.</remarks>
        /// <param name="outputStream">Stream to write any read data into.</param>
        /// <param name="length">Number of bytes to read and write.</param>
        /// <returns>Number of bytes actually read and written to the output stream.</returns>
        public int read(Stream outputStream, int length)
        {
            // Throw if we are given invalid parameters.
            if (outputStream == null || length < 0) { throw new ArgumentException(); }

            // The count is clipped to the bytes remaining, so a large length drains the buffer
            // without throwing.
            int toRead = Math.Min(length, _length - _position);
            // The position advances only after the stream write returns, so if Write throws, the
            // position does not move.
            if (toRead != 0) { outputStream.Write(_buffer, _position, toRead); _position += toRead; }
            return toRead;
        }

        #endregion

        #region Reading Basic Types

        /// <summary>Reads an array from the buffer.</summary>
        /// <returns>The array that was read.</returns>
        /// <remarks>The buffer must have been written using the appropriate <a href="writeByteArray"/> method,
        /// such as when the <c>writeLength</c> parameter was set to a value of <c>true</c>.</remarks>
        public byte[] readByteArray()
        {
            // The length prefix is a compressed int. Reading it advances the position, so it must
            // come before the bounds check on the payload.
            int length = readCompressedInt();
            // This check stops before allocating, so a truncated payload throws without moving
            // past the data.
            if (_position + length > _length) { throw new EndOfStreamException(); }
            byte[] b = new byte[length];
            Array.Copy(_buffer, _position, b, 0, length);
            _position += length;
            return b;
        }

        /// <summary>
        /// Reads four bytes as a big-endian signed int. The bytes 0x00 0x00 0x01 0x02 give 258.
        /// </summary>
        public int readInt()
        {
            int i = 0; if (_position + 4 > _length) { throw new EndOfStreamException(); }
            // The fourth byte lands in bit 31, so a leading byte of 0x80 or above gives a negative
            // result.
            i = nextByte() << 24 | nextByte() << 16 | nextByte() << 8 | nextByte();
            return i;
        }

        /// <summary>
        /// Reads eight bytes as a big-endian signed long, the counterpart of writeLong.
        /// </summary>
        public long readLong()
        {
            long l = 0; if (_position + 8 > _length) { throw new EndOfStreamException(); }
            l = ((long)nextByte() << 56 |
                ((long)nextByte() << 48) |
                ((long)nextByte() << 40) |
                ((long)nextByte() << 32) |
                ((long)nextByte() << 24) |
                ((long)nextByte() << 16) |
                ((long)nextByte() << 8) |
                ((long)nextByte()));
            return l;
        }

        /// <summary>
        /// The int result is narrowed to short, so 0xFF 0xFE reads as -2.
        /// </summary>
        public short readShort()
        {
            short s = 0; if (_position + 2 > _length) { throw new EndOfStreamException(); }
            s = (short)(nextByte() << 8 | nextByte());
            return s;
        }

        public int readUnsignedByte()
        {
            byte x = readByte();
            return x & 0xFF;
        }

        /// <summary>
        /// Masking with 0xFFFF undoes the sign extension, so 0xFF 0xFE gives 65534.
        /// </summary>
        public int readUnsignedShort()
        {
            short x = readShort();
            return x & 0xFFFF;
        }

        /// <summary>
        /// An int combined with a uint is promoted to long, which sign-extends before the mask
        /// applies, so this yields the 32-bit pattern as a non-negative value.
        /// </summary>
        public long readUnsignedInt()
        {
            int x = readInt();
            return x & 0xFFFFFFFF;
        }

        /// <summary>Reads a string of length <c>length</c> from the buffer as a UTF8 string.</summary>
        /// <param name="length">The number of bytes to parse as a UTF8 string.</param>
        /// <returns>A UTF8 string of the given length, parsed from the buffer.</returns>
        public string readUTF8(int length)
        {
            // Decoding uses the requested length with no bounds check of its own. skipBytes then
            // clamps the advance to the available data.
            string s = Encoding.UTF8.GetString(_buffer, _position, length);
            skipBytes(length);
            return s;
        }

        /// <summary>Reads a string of length <c>length</c> from the buffer as a Latin1 string.</summary>
        /// <param name="length">The number of bytes to parse as a Latin1 string.</param>
        /// <returns>A Latin1 string of the given length, parsed from the buffer.</returns>
        public string readLatin1(int length)
        {
            // This is the same pattern as readUTF8, with the format's Latin1 encoding.
            string s = TLEUtilities.Latin1.GetString(_buffer, _position, length);
            skipBytes(length);
            return s;
        }


        /// <summary>Reads a string of <c>length</c> from the buffer contents in the encoding indicated by its byte order mark.</summary>
        /// <param name="length">The number of bytes to read from the buffer.</param>
        /// <returns>The string as read from the buffer, with the detected encoding.</returns>
        public string ReadString(int length)
        {
            // The byte order mark is consumed first and the length is reduced by its size, so only
            // the text bytes are decoded.
            Encoding encoding = ReadByteOrderMark(ref length);
            string value = encoding.GetString(_buffer, _position, length);
            skipBytes(length);
            return value;
        }

        /// <summary>Detects the encoding from any byte order mark at the current position and skips past it.</summary>
        /// <returns>The byte order mark encoding.</returns>
        public Encoding ReadByteOrderMark(ref int length)
        {
            int preambleLength;
            // Detection only peeks at the bytes and does not move the position, which is why the
            // mark is skipped explicitly below.
            Encoding encoding = EncodingSupport.DetectEncoding(this, length, out preambleLength);
            this.skipBytes(preambleLength);
            // For a 10-byte UTF-8 field with its 3-byte mark, 7 bytes of text remain.
            length = length - preambleLength;

            return encoding;
        }

        /// <summary>Reads a compressed integer from the buffer's current
        /// position and advances it to after the data.</summary>
        /// <returns>The integer that was read.</returns>
        /// <remarks>The buffer must have been written to with the appropriate
        /// <a href="writeCompressedInt"/> mechanism.</remarks>
        public int readCompressedInt() { return TLEUtilities.readCompressedInt(this.readByte); }

        /// <summary>
        /// Each byte adds 7 bits, most significant group first, and a clear high bit ends the
        /// value. The bytes 0x81 0x00 read as 128.
        /// </summary>
        public long readCompressedLong()
        {
            long value = 0;
            int bytes = 0;
            while (true) {
                // Widening the byte to uint keeps the continuation bit test simple and unsigned.
                uint b = readByte();
                value |= b & 0x7F;
                if ((b & 0x80) == 0) { return value; }
                bytes++;
                // This caps the value at ten bytes, which is enough for 64 bits as
                // writeCompressedLong produces them, so a run of set continuation bits cannot loop
                // forever.
                if (bytes > 9) { throw new ArgumentOutOfRangeException(); }
                value <<= 7;
            }
        }
        
        #endregion

        #region Writing

        /// <summary>Writes the supplied byte array to the buffer.</summary>
        /// <param name="b"></param>
        public void write(byte[] b) { write(b, 0, b.Length); }

        /// <summary>Writes some data to be buffered for sending.</summary>
        /// <param name="b">Bytes to write.</param>
        /// <param name="off">Index of first byte to put in the buffer.</param>
        /// <param name="len">Number of bytes to write.</param>
        public void write(byte[] b, int off, int len)
        {
            // The range is checked before growing the buffer, so a bad request leaves the buffer
            // unchanged.
            if (off < 0 || len < 0 || off + len > b.Length) { throw new ArgumentOutOfRangeException(); }
            // ensureCapacity grows from the current position, so this write overwrites any data
            // past the position instead of inserting.
            ensureCapacity(len); System.Array.Copy(b, off, _buffer, _position, len); _position += len;
        }

        /// <summary>Writes the specified number of bytes from the supplied<c>DataBuffer</c> instance.</summary>
        /// <param name="dataBuffer">The <c>DataBuffer</c> instance to copy from.</param>
        /// <param name="length">The number of bytes to copy from the supplied buffer.</param>.
        public void write(DataBuffer dataBuffer, int length) { write(dataBuffer.getArray(), dataBuffer.getArrayPosition(), length); }

        /// <summary>Writes the supplied stream to the buffer.</summary>
        /// <param name="input">The input stream to copy from.</param>
        public void write(Stream input) { write(input, checked((int)input.Length)); }

        /// <summary>Writes the specified number of bytes from the given input stream.</summary>
        /// <param name="input">The input stream to read data from.</param>
        /// <param name="length">Number of bytes from the stream to write to the buffer.</param>
        /// <remarks>This will avoid reading beyond the end of the stream if the length value is larger.</remarks>
        public void write(Stream input, int length)
        {
            // Limit the length value to avoid errors writing too much data from the stream.
            length = Math.Min(length, checked((int)input.Length));
            
            // Save previous length, so an unfilled reservation can be trimmed.
            int origLength = _length;
            // Ensure that there is room for 'length' more bytes to be stored.
            ensureCapacity(length);
            // Stream.Read may return fewer bytes than asked, and the position only advances by the
            // number actually read. The length is then cut back to the data actually filled.
            _position += (input.Read(_buffer, _position, length));
            _length = Math.Max(origLength, _position);
        }

        /// <summary>Copies the data contained in the specified BinaryReader into the buffer, from the current position.</summary>
        /// <param name="input">A pointer to the BinaryReader instance to copy value from.</param>
        /// <param name="length">The length of the data to read from the input, in bytes.</param>
        /// <exception cref="EndOfStreamException">Thrown if the end of the stream was hit before the requested number of bytes were written.</exception>
        public void write(BinaryReader input, int length)
        {
            // Both count and the origin length drive the rollback on a short read.
            int count = 0;
            // Save previous length, in case we have to abort.
            int origLength = _length;
            // Capacity is reserved up front, which raises _length; the catch block reduces it to
            // what was actually read.
            ensureCapacity(length);
            try {
                // Try to read all the data.
                for (; count < length; count++) { _buffer[_position++] = input.ReadByte(); }
            } catch (EndOfStreamException) {
                // The position was advanced before the failed read, so step it back.
                _position -= 1;
                // The length is set to the original length plus the bytes read, which trims the
                // unfilled reservation.
                _length = origLength + count;
                throw;
            }
        }
        
        /// <summary>
        /// These raw writers do no capacity check, so every caller calls ensureBuffer first.
        /// </summary>
        private void nextByte(int i) { _buffer[_position++] = (byte)i; }
        private void nextByte(UInt32 i) { _buffer[_position++] = (byte)i; }

        /// <summary>
        /// Writes the low 8 bits of b. A value of 0x1FF writes 0xFF.
        /// </summary>
        public void write(int b)
        {
            int newcount = _position + 1;
            ensureBuffer(newcount);
            _buffer[_position] = (byte)(b);
            _position = newcount;
        }

        /// <summary>
        /// A true value is stored as 1 and false as 0, which matches readBoolean, where any nonzero
        /// byte means true.
        /// </summary>
        public void writeBoolean(bool v) { ensureBuffer(_position + 1); nextByte(v ? 1 : 0); }
        
        public void writeByte(int v)
        {
            int newcount = _position + 1;
            ensureBuffer(newcount);
            _buffer[_position] = (byte)(v);
            _position = newcount;
        }

        /// <summary>
        /// Writes a UTF-16 code unit big-endian. Higher bits are dropped by the byte casts.
        /// </summary>
        public void writeChar(int vi)
        {
            UInt32 v = (UInt32)vi; ensureBuffer(_position + 2);
            nextByte(v >> 8);
            nextByte(v);
        }

        /// <summary>
        /// Each char takes two bytes, high byte first, with no length prefix, so the reader must
        /// know the count. A null string throws.
        /// </summary>
        public void writeChars(string s)
        {
            // Space for the whole string is reserved once, before the loop.
            int len = s.Length; ensureBuffer(_position + len * 2);
            for (int i = 0; (--len >= 0); ) {
                UInt32 v = (UInt32)s[i++];
                nextByte(v >> 8);
                nextByte(v);
            }
        }

        /// <summary>Writes the supplied byte array to the buffer.</summary>
        /// <param name="b">The bytes to write.</param>
        /// <remarks>This will write the length of the supplied array to the buffer, in addition to the array itself.</remarks>
        public void writeByteArray(byte[] b) { writeByteArray(b, 0, b.Length); }

        /// <summary>Writes a full or partial byte array to the buffer.</summary>
        /// <param name="b">The bytes to write.</param>
        /// <param name="offset">The index in the buffer to start writing at.</param>
        /// <param name="length">The number of bytes to write to the buffer.</param>
        /// <remarks>This will write the length of the specified segment of the supplied array to the buffer, in addition to the array itself.</remarks>
        public void writeByteArray(byte[] b, int offset, int length) { writeByteArray(b, offset, length, true); }

        /// <summary>
        /// This is the core array writer. With writeLength set, the compressed length prefix lets
        /// readByteArray read the data back.
        /// </summary>
        public void writeByteArray(byte[] b, int offset, int length, bool writeLength)
        {
            // Validate input ahead of time.
            if (offset < 0 || length < 0 || offset + length > b.Length) { throw new ArgumentOutOfRangeException(); }
            // Write the data length, if so desired.
            if (writeLength) { writeCompressedInt(length); }
            // Space is ensured after the prefix is written, so it is measured from the position
            // that follows the prefix.
            ensureBuffer(_position + length);
            System.Array.Copy(b, offset, _buffer, _position, length);
            _position += length;
        }

        /// <summary>
        /// Writes four bytes big-endian; readInt is its counterpart. The uint cast keeps the shifts
        /// logical, so a negative value keeps its bit pattern.
        /// </summary>
        public void writeInt(int iv)
        {
            UInt32 v = (UInt32)iv;
            ensureBuffer(_position + 4);
            nextByte(v >> 24);
            nextByte(v >> 16);
            nextByte(v >> 8);
            nextByte(v);
        }

        /// <summary>
        /// Writes eight bytes big-endian; readLong is its counterpart.
        /// </summary>
        public void writeLong(long iv)
        {
            UInt64 v = (UInt64)iv;
            ensureBuffer(_position + 8);
            nextByte((int)(v >> 56));
            nextByte((int)(v >> 48));
            nextByte((int)(v >> 40));
            nextByte((int)(v >> 32));
            nextByte((int)(v >> 24));
            nextByte((int)(v >> 16));
            nextByte((int)(v >> 8));
            nextByte((int)(v));
        }

        /// <summary>
        /// Only the low 16 bits survive the cast. 70000 is stored as 4464.
        /// </summary>
        public void writeShort(int iv)
        {
            UInt16 v = (UInt16)iv;
            ensureBuffer(_position + 2);
            nextByte(v >> 8);
            nextByte(v);
        }

        public void writeUTF(string str) { UnicodeServiceUtilities.writeUTF(str, this); }

        /// <summary>Writes the given integer to the buffer in a compressed form,
        /// as a series of 7-bit groups, most significant first, where the high
        /// bit of each byte marks that another byte follows.</summary>
        /// <param name="iv"></param>
        /// <returns>Returns the compressed integer size in bytes, indicated by the returned value.</returns>
        /// <remarks>Leading 7-bit groups that are zero are not written, so the
        /// value is stored with the minimal width.</remarks>
        public int writeCompressedInt(int iv)
        {
            // Leading 7-bit groups are scanned from bit 28 down. Five bytes cover 32 bits: 4 bits,
            // then 4 groups of 7.
            UInt32 v = (UInt32)iv;
            // Determine the number of bytes required to store the value.
            int shift = 28;
            // The group at shift 0 is never tested, so even zero takes one byte.
            int bytes = 5;	// Up to 5 bytes to output
            while (shift > 0) {
                // The group at shift 28 holds only 4 real bits, but the 0x7F mask is harmless
                // here. A value of 300 stops at shift 7, giving 2 bytes: 0x82 0x2C.
                if ((v >> shift & 0x7F) != 0) { break; }
                shift -= 7;
                bytes -= 1;
            }
            // Now store that information as a series of continuation-bit prefixed byte values.
            ensureBuffer(_position + bytes);
            while (shift > 0) {
                // The byte cast keeps the low 8 bits, and 0x80 sets the continuation flag on every
                // byte but the last.
                nextByte(0x80 | (v >> shift));
                shift -= 7; 
            }
            // The final group has a clear high bit, which is what ends the read.
            nextByte(v & 0x7F);
            return bytes;
        }
        /// <summary>Determines how many bytes of data are required to store an integer
        /// when it is written in data buffers in a compressed way.</summary>
        /// <param name="iv">An integer</param>
        /// <returns>The number of bytes required to store the integer value.</returns>
        public static int getCompressedIntSize(int iv)
        {            
            // This must match the scan in writeCompressedInt exactly, so that sizes computed ahead
            // of time agree with what is written.
            UInt32 v = (UInt32)iv;
            // Determine the number of bytes required to store the value.
            int shift = 28;
            int bytes = 5;
            while (shift > 0) {
                if ((v >> shift & 0x7F) != 0) { break; }
                shift -= 7;
                bytes -= 1;
            }
            // Results range from 1 to 5. Values 0 to 127 take 1 byte, and any negative int takes
            // 5.
            return bytes;
        }        
    
        /// <summary>
        /// This is the 64-bit variant. The top group at shift 63 holds only the sign bit, so a
        /// negative value takes 10 bytes.
        /// </summary>
        public void writeCompressedLong(long iv)
        {
            UInt64 v = (UInt64)iv;
            int shift = 63;
            int bytes = 10;
            while (shift > 0) {
                // Casting to int before the mask keeps only the low 7 bits of each group, so the
                // truncation does not change the test.
                if (((int)(v >> shift) & 0x7F) != 0) { break; }
                shift -= 7;
                bytes -= 1;
            }
            ensureBuffer(_position + bytes);
            while (shift > 0) {
                nextByte(0x80 | (int)(v >> shift));
                shift -= 7;
            }
            nextByte((int)(v & 0x7F));
        }

        #endregion

        #region Miscellaneous operations

        /// <summary>Clears the contents of the buffer.</summary>
        public void zero()
        {
            // Clear the buffer, if it needs it.
            if (_buffer != null && _secureOldObjects) { System.Array.Clear(_buffer, _start, _length - _start); }
        }

        #endregion

        
        /// <summary>
        /// Detects a text encoding from a byte order mark at the buffer's current position without
        /// moving that position.
        /// </summary>
        private static class EncodingSupport
        {
            /// <summary>Specifies how many minimum bytes of data must be available for a valid DataBuffer object to be scanned for an encoding value.</summary>
            public const int MinimumBOMLength = 0x2;

            /// <summary>Static data section that initializes the supported encodings, and the byte order markers that define their presense/absence in data.</summary>
            /// <returns>Returns the supported encodings and the byte order markers that define their presence or absence in streaming data.</returns>
            /// <remarks>The supported encodings and the byte order makers that they have, if they use one, define how the TLE format library parses external file data.</remarks>
            private static IDictionary<Encoding, byte[]> InitEncodingPreambles()
            {
                // Create a dictionary for storing our supported encoding and the preamble value that is used to identify it.
                var encodingsToPreambles = new Dictionary<Encoding, byte[]>();
            
                // Add the following system encoding values:
                //  - UTF8, as generally used by all file systems in all modern operating systems.
                //  - BigEndianUnicode, which supports UTF16 character streams.
                //  - Unicode, which supports UTF16 character streams, with a swapped byte pair.
                AddEncodingEntry(encodingsToPreambles, TLEUtilities.Latin1);
                // A Dictionary gives no ordering guarantee, so the order these are added in does
                // not define priority. None of these preambles is a prefix of another.
                AddEncodingEntry(encodingsToPreambles, Encoding.UTF8);
                AddEncodingEntry(encodingsToPreambles, Encoding.BigEndianUnicode);
                AddEncodingEntry(encodingsToPreambles, Encoding.Unicode);

                // Return the resulting dictionary.
                return encodingsToPreambles;
            }
           
            private static void AddEncodingEntry(IDictionary<Encoding, byte[]> encodings, Encoding encoding) { encodings.Add(encoding, encoding.GetPreamble()); }

            /// <summary>Holds a collection of encodings, and the preambles that are used to identify them in stream data.</summary>
            /// <remarks>This dictionary is initialized with the supported encodings for the TLE format library, and the byte order marker (BOM)
            /// value that is used to identify them in external data streams.</remarks>
            private static readonly IDictionary<Encoding, byte[]> __supportedEncodingsAndPreambles = InitEncodingPreambles();

            /// <summary>
            /// Latin1 is used when nothing matches, including inputs shorter than the minimum mark
            /// length.
            /// </summary>
            private static readonly Encoding __defaultEncoding = TLEUtilities.Latin1;
            /// <summary>Defines the default encoding to use if our detection mechanism fails to locate a valid option.</summary>
            /// <remarks>As of this release, this encoding is Latin1 (also known as ISO-8859-1) since the format explicitly references this encoding.</remarks>
            public static Encoding Default { get { return __defaultEncoding; } }

            /// <summary>
            /// The length bounds the match, so a mark is only recognised if it fits within the
            /// field being read.
            /// </summary>
            public static Encoding DetectEncoding(DataBuffer buffer, int length, out int preambleLength)
            {
                var encoding = Default; preambleLength = 0;
                // Only run if we have at least the minimum number of bytes (2 in this code) in the data buffer.
                if (length >= MinimumBOMLength) { 
                    // Attempt to the supported encoding values.
                    foreach (var pair in __supportedEncodingsAndPreambles) {
                        // Encodings with an empty preamble are skipped, so they are only reached
                        // through the default.
                        var preamble = pair.Value;
                        // Don't try to detect an encoding that has no value (such as Latin1).
                        if (preamble != null && preamble.Length > 0 && length >= preamble.Length && CompareUtils.ByteArraysAreEqual(buffer.getArray(), buffer.getArrayPosition(), preamble, 0, preamble.Length)) { 
                            // The first match wins; the returned preamble length lets the caller
                            // skip the mark.
                            encoding = pair.Key; preambleLength = preamble.Length; break;
                        }
                    }
                }
                Validate.ParamNonNegative(preambleLength, "preambleLength");
                return encoding;
            }
        }    

        /// <summary>A utility class that provides math-related services.</summary>
        public static class MathUtilities
        {        
            /// <summary>Clamps the specified value between the specified low and high values.</summary>
            /// <param name="low">The low value.</param>
            /// <param name="value">The value to clamp between the low and high value.</param>
            /// <param name="high">The high value.</param>
            /// <returns>Returns the specified clamped value.</returns>
            public static int clamp(int low, int value, int high) { 
                // The low bound is tested first, so when low exceeds high the result is low.
                // setPosition relies on this to keep the position at or after the start.
                if (value >= low) { if (value <= high) { return value; }
                    return high; 
                } 
                return low; 
            }
        }  
    }

    public class TLEConstants
    {
    }
}
