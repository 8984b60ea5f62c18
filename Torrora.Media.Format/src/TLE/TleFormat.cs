/*
 * Reads and writes a stream of tag-length-value fields, each a one-byte tag, a four-byte
 * big-endian length, then that many value bytes. TleFormat holds the stream, a 4096-byte scratch
 * buffer and a Position state shared by the nested TleReader and TleWriter. Each step checks the
 * expected Position and then advances it, so tag, length and value must be handled in that order.
 * The reader loads the buffer with one Stream.Read and parses from _currentIndex up to _endIndex.
 * The writer encodes each part into the buffer and passes it straight to the stream.
 */
using System;
using System.IO;

using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace Torrora.Media.Format.TLE
{
    public class TleFormat
    {
        private readonly IFixedLengthEncoding<byte> _tagEncoding;
        private readonly IFixedLengthEncoding<int> _lengthEncoding;
        
        /// <summary>
        /// _endIndex is one past the last byte the reader has loaded into _buffer; the writer does
        /// not use it.
        /// </summary>
        private readonly Stream _stream; private readonly byte[] _buffer; private int _endIndex;

        /// <summary>
        /// This starts as NotStarted, the enum default, and only the step methods below change it.
        /// </summary>
        private Position _currentPosition;
        /// <summary>
        /// For the reader this is the next unread byte in _buffer; for the writer it is reset to 0
        /// after every part.
        /// </summary>
        private int _currentIndex;
        /// <summary>
        /// Tag and declared value length of the most recently read field; _currentLength is how far
        /// SkipValue jumps or how many bytes ReadValue gives the encoding.
        /// </summary>
        private int _currentTag;
        private int _currentLength;

        /// <summary>
        /// The returned reader owns the opened stream, and disposing the reader closes the file.
        /// </summary>
        public static TleReader OpenRead(FilePath file)
        {
            // Open the file we were handed.
            var stream = file.OpenRead();
            // Initialize this with a structure format style reader.
            return new TleReader(stream);
        }

        protected TleFormat(Stream stream)
        {
            _stream = stream;
            
            // The reader parses only what fits in this buffer, and the writer encodes each tag,
            // length or value part into it.
            _buffer = new byte[4096];

            _tagEncoding = TleEncoding.TagSingleByteEncoding;
            _lengthEncoding = TleEncoding.LengthBigEndianEncoding;
        }

        /// <summary>
        /// Each of these throws InvalidPositionException when a step is called out of order, for
        /// example ReadValue before NextField has read a length.
        /// </summary>
        private void ValidateAtFieldStart() { if (_currentPosition != Position.AtFieldStart) { throw new InvalidPositionException(); } }

        private void ValidateAtFieldLength() { if (_currentPosition != Position.AtFieldLength) { throw new InvalidPositionException(); } }

        private void ValidateAtFieldValue() { if (_currentPosition != Position.AtFieldValue) { throw new InvalidPositionException(); } }

        /// <summary>
        /// Normal cycle: NotStarted, then AtFieldStart, AtFieldLength, AtFieldValue, back to
        /// AtFieldStart, and finally Ended.
        /// </summary>
        private enum Position
        {
            NotStarted,
            AtFieldStart,
            AtFieldLength,
            AtFieldValue,
            Ended,
        }
        
        private sealed class InvalidPositionException : Exception { };
    
        public sealed class TleReader : TleFormat, IFormatReader, IDisposable
        {
            public TleReader(Stream stream)
                : base(stream) { }

            /// <summary>
            /// Closes the stream the reader reads from, such as the file opened by OpenRead.
            /// </summary>
            public void Dispose() { _stream.Dispose(); }

            /// <summary>
            /// Moves to the next field's value and returns true, or returns false when none
            /// remains. From NotStarted it loads the buffer first; an empty stream returns false
            /// and leaves the state at NotStarted. An unread value is skipped first. After
            /// ReadValue the state is already AtFieldStart. Once in Ended, every call returns
            /// false.
            /// </summary>
            public bool NextField()
            {
                bool ok = false;
                switch (_currentPosition) {
                default:
                    throw new InvalidOperationException();
                case Position.NotStarted:
                    if (!FillBuffer()) { break; }
                    _currentPosition = Position.AtFieldStart;
                    goto case Position.AtFieldStart;
                case Position.AtFieldStart:
                    if (IsAtEnd) { _currentPosition = Position.Ended; break; }
                    ReadTag();
                    ReadLength();
                    ok = true;
                    break;
                case Position.AtFieldLength:
                    ReadLength();
                    ok = true;
                    break;
                case Position.AtFieldValue:
                    SkipValue();
                    goto case Position.AtFieldStart;
                case Position.Ended:
                    break;
                }
                return ok;
            }
            
            public int FieldKind { get { ValidateAtFieldValue(); return _currentTag; } }

            /// <summary>
            /// ReadableIndex + ReadableLength equals _endIndex, so this is true once every loaded
            /// byte has been consumed.
            /// </summary>
            public bool IsAtEnd { get { return _currentIndex >= ReadableIndex + ReadableLength; } }

            /// <summary>
            /// Decodes the declared value length starting at the value, then returns to
            /// AtFieldStart so NextField reads the next tag without skipping.
            /// </summary>
            public T ReadValue<T>(IEncoding<T> encoding)
            {
                ValidateAtFieldValue();
                var value = InternalReadUsingEncoding(encoding, _currentLength);
                _currentPosition = Position.AtFieldStart;
                return value;
            }

            private void ReadTag()
            {
                ValidateAtFieldStart();
                    _currentTag = InternalReadUsingEncoding(_tagEncoding);
                _currentPosition = Position.AtFieldLength;
            }

            private void ReadLength()
            {
                ValidateAtFieldLength();
                _currentLength = InternalReadUsingEncoding(_lengthEncoding);
                _currentPosition = Position.AtFieldValue;
            }

            private void SkipValue()
            {
                ValidateAtFieldValue();
                _currentIndex += _currentLength;
                _currentPosition = Position.AtFieldStart;
            }

            private T InternalReadUsingEncoding<T>(IEncoding<T> encoding, int length)
            {
                // Fails when the length exceeds the loaded bytes that remain. For example, with 3
                // bytes left after the header, a declared length of 8 throws here.
                Validate.ParamWithinRange((long)length, (long)0, (long)ReadableLength, "length");
                
                T value;
                var numberOfBytesRead = encoding.Read(_buffer, ReadableIndex, length, out value);
                _currentIndex += numberOfBytesRead;
                return value;
            }

            private T InternalReadUsingEncoding<T>(IFixedLengthEncoding<T> encoding)
            {
                // Fixed encodings consume exactly their width: 1 byte for the tag and 4 for the
                // length.
                return InternalReadUsingEncoding(encoding, encoding.FixedLength);
            }

            private bool FillBuffer()
            {
                // New bytes are appended after _endIndex; only a read of 0 bytes returns false.
                var readCount = _stream.Read(_buffer, AvailableIndex, AvailableLength);
                if (readCount < 1) { return false; }
                _endIndex += readCount;
                return true;
            }

            private int ReadableIndex { get { return _currentIndex; } }

            private int ReadableLength { get { return _endIndex - _currentIndex; } }

            private int AvailableIndex { get { return _endIndex; } }

            private int AvailableLength
            {
                get
                {
                    return _buffer.Length - _endIndex;
                }
            }
        }
    
        public sealed class TleWriter : TleFormat, IFormatWriter
        {
            public TleWriter(Stream stream)
                : base(stream) { }

            public void WriteField<T>(int fieldKind, T value, IEncoding<T> encoding)
            {
                this.StartField(fieldKind);

                WriteValue(value, encoding);
            }

            /// <summary>
            /// Moves a new writer from NotStarted to AtFieldStart before the tag. A second call
            /// without WriteValue throws, because the position is then AtFieldLength.
            /// </summary>
            public void StartField(int fieldKind)
            {
                if (_currentPosition == Position.NotStarted) { StartBuffer(); }
                
                if (_currentPosition == Position.Ended) { _currentPosition = Position.AtFieldStart; }

                WriteTag(fieldKind);
            }

            public void WriteValue<T, TBase>(T value, IEncoding<TBase> encoding) where T : TBase
            {
                ValidateAtFieldLength();
                // The length is taken from EncodedLength before anything is written, so the header
                // precedes the value. For example, tag 7 with a 3-byte encoded value emits 07, 00
                // 00 00 03, then the 3 bytes.
                var length = encoding.EncodedLength(value);
                WriteLength(length);

                ValidateAtFieldValue();
                InternalWriteUsingEncoding(value, encoding);
                _currentPosition = Position.AtFieldStart;
            }

            private void StartBuffer() { _currentPosition = Position.AtFieldStart; }

            private void WriteTag(int tag)
            {
                // Only the low 8 bits of fieldKind are kept, so 0x107 is written as 0x07.
                var tagByte = (byte)tag;

                ValidateAtFieldStart();
                this.InternalWriteUsingEncoding(tagByte, _tagEncoding);
                _currentPosition = Position.AtFieldLength;
            }

            private void WriteLength(int length)
            {
                ValidateAtFieldLength();
                this.InternalWriteUsingEncoding(length, _lengthEncoding);
                _currentPosition = Position.AtFieldValue;
            }

            private void InternalWriteUsingEncoding<T, TBase>(T value, IEncoding<TBase> encoding) where T : TBase
            {
                // Only the byte count that the encoding reports is sent to the stream.
                var numberOfBytesWritten = encoding.Write(value, _buffer, WriteableIndex, WriteableLength);
                _stream.Write(_buffer, WriteableIndex, numberOfBytesWritten);
                // The index is reset after each part, so every part may use the whole
                // 4096-byte buffer.
                _currentIndex = 0;
            }

            private int WriteableIndex { get { return _currentIndex; } }

            private int WriteableLength { get { return _buffer.Length - _currentIndex; } }
        }
    }
}
