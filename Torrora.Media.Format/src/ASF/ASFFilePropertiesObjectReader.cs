/*
 * Parses a file properties object at a given position. It seeks there, checks the GUID, then reads
 * the fields in their fixed order: a GUID, seven 64-bit values and four 32-bit values. Reading
 * stops after the last field; ObjectSize is not used to move to the object's end.
 */
using System;
using System.IO;

namespace Torrora.Media.Format.ASF
{
    public class ASFFilePropertiesObjectReader : ASFObjectReader
    {
        public const string GUID = "8CABDCA1-A947-11CF-8EE4-00C00C205365";

        public ASFFilePropertiesObjectReader(Stream inputStream, long position, LittleEndianStreamReader reader)
            : base(
            inputStream, reader, position)
        {
        }

        public ASFFilePropertiesObject Read()
        {
            var result = new ASFFilePropertiesObject();
            if (_position != _inputStream.Position)
            {
                _inputStream.Seek(_position, SeekOrigin.Begin);
            }

            result.Guid = _reader.ReadGUID(_inputStream);

            if (!result.Guid.Equals(new Guid(GUID)))
            {
                throw new InvalidDataException(
                    "Bytes read do not match the expected GUID - this position of the stream does not contain a file properties object.");
            }

            // Stored only; it does not bound or skip the read.
            result.ObjectSize = _reader.ReadLong(_inputStream);
            // Field order matters: each read advances the stream, so reordering these lines would
            // shift every later value.
            result.FileID = _reader.ReadGUID(_inputStream);
            result.FileSize = _reader.ReadLong(_inputStream);
            result.CreationDate = _reader.ReadLong(_inputStream);
            result.DataPacketsCount = _reader.ReadLong(_inputStream);
            result.PlayDuration = _reader.ReadLong(_inputStream);
            result.SendDuration = _reader.ReadLong(_inputStream);
            result.Preroll = _reader.ReadLong(_inputStream);
            result.Flags = _reader.ReadInt(_inputStream);
            result.MinDataPacketSize = _reader.ReadInt(_inputStream);
            result.MaxDataPacketSize = _reader.ReadInt(_inputStream);
            result.MaxBitRate = _reader.ReadInt(_inputStream);
            return result;
        }
    }
}
