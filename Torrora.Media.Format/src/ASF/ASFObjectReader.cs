/*
 * Reads any object's GUID and size and skips its body. The typed readers derive from it to share
 * the stream, start position and reader fields.
 */
using System;
using System.IO;
namespace Torrora.Media.Format.ASF
{
    public class ASFObjectReader
    {
        protected Stream _inputStream;
        protected long _position;
        protected LittleEndianStreamReader _reader;

        public ASFObjectReader(Stream inputStream, LittleEndianStreamReader reader, long position)
        {
            _inputStream = inputStream;
            _reader = reader;
            _position = position;
        }

        public virtual ASFObject Read()
        {
            var result = new ASFObject();

            if (_position != _inputStream.Position)
            {
                _inputStream.Seek(_position, SeekOrigin.Begin);
            }

            result.Guid = _reader.ReadGUID(_inputStream);
            result.ObjectSize = _reader.ReadLong(_inputStream);

            // The size covers the 24 bytes just read. A value of 24 or less would give an empty
            // body or a backward seek and stop the callers' loops from advancing, so it raises
            // FileCorruptedException.
            if (result.ObjectSize <= 24)
            {
                throw new FileCorruptedException();
            }

            // Skips the body: an object of size 100 moves the stream 76 bytes forward. If this
            // lands past the end, the callers' position-versus-length loops stop.
            _inputStream.Seek(result.ObjectSize - 24, SeekOrigin.Current);

            return result;
        }
    }
}
