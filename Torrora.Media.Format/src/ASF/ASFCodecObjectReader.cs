/*
 * Parses a codec list object at a given stream position into an ASFCodecObject. It seeks there if
 * needed, checks the GUID, reads the fixed fields and then reads each codec entry in file order.
 * The stream is left just past the last entry.
 */
using System;
using System.IO;

namespace Torrora.Media.Format.ASF
{
    public class ASFCodecObjectReader : ASFObjectReader
    {
        public const string GUID = "86D15240-311D-11D0-A3A4-00A0C90348F6";

        public ASFCodecObjectReader(Stream inputStream, long position, LittleEndianStreamReader reader)
            : base(inputStream, reader, position)
        {
        }

        public ASFCodecObject Read()
        {
            var result = new ASFCodecObject();

            // The header reader passes the current position, so this seek normally does not
            // happen; it matters only when the stream has been moved elsewhere.
            if (_position != _inputStream.Position)
            {
                _inputStream.Seek(_position, SeekOrigin.Begin);
            }

            result.Guid = _reader.ReadGUID(_inputStream);

            // A wrong GUID throws instead of returning partial data, and ASFBuilder turns any such
            // exception into IsCorrupt.
            if (!result.Guid.Equals(new Guid(GUID)))
            {
                throw new InvalidDataException(
                    "Bytes read do not match the expected GUID - this position of the stream does not contain a codec list object.");
            }

            result.ObjectSize = _reader.ReadLong(_inputStream);
            result.Reserved = _reader.ReadGUID(_inputStream);
            result.Count = _reader.ReadInt(_inputStream);
            // Each entry is a type, then a length and a UTF-16 name, a length and a description,
            // and a length and raw information bytes. A count of zero or below reads no entries.
            for (var i = 0; i < result.Count; ++i)
            {
                var codec = new ASFCodec();
                codec.Type = _reader.ReadShort(_inputStream);
                codec.NameLength = _reader.ReadShort(_inputStream);
                // NameLength counts characters, and ReadUnicodeString reads twice that many bytes.
                codec.Name = _reader.ReadUnicodeString(_inputStream, codec.NameLength);
                codec.DescriptionLength = _reader.ReadShort(_inputStream);
                codec.Description = _reader.ReadUnicodeString(_inputStream, codec.DescriptionLength);
                codec.InformationLength = _reader.ReadShort(_inputStream);
                codec.Information = _reader.ReadBytes(_inputStream, codec.InformationLength);
                result.CodecList.Add(codec);
            }


            return result;
        }
    }
}
