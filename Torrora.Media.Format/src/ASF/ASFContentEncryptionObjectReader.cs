/*
 * Parses a content encryption object at a given position. It seeks there, checks the GUID, then
 * reads the object size and four length-prefixed fields in file order. Each string field is a
 * 32-bit byte count followed by that many UTF-8 bytes.
 */
using System;
using System.IO;

namespace Torrora.Media.Format.ASF
{
    public class ASFContentEncryptionObjectReader : ASFObjectReader
    {
        public const string GUID = "2211B3FB-BD23-11D2-B4B7-00A0C955FC6E";

        public ASFContentEncryptionObjectReader(Stream inputStream, long position, LittleEndianStreamReader reader)
            : base(
            inputStream, reader, position)
        {
        }

        public ASFContentEncryptionObject Read()
        {
            var result = new ASFContentEncryptionObject();

            if (_position != _inputStream.Position)
            {
                _inputStream.Seek(_position, SeekOrigin.Begin);
            }

            result.Guid = _reader.ReadGUID(_inputStream);

            if (!result.Guid.Equals(new Guid(GUID)))
            {
                throw new InvalidDataException(
                    "Bytes read do not match the expected GUID - this position of the stream does not contain a content encryption object.");
            }

            result.ObjectSize = _reader.ReadLong(_inputStream);
            // ReadBytes checks each length: a negative value throws InvalidDataException, and on a
            // seekable stream a value past the end throws EndOfStreamException before any
            // allocation.
            result.SecretDataLength = _reader.ReadInt(_inputStream);
            result.SecretData = _reader.ReadBytes(_inputStream, result.SecretDataLength);
            result.ProtectionTypeLength = _reader.ReadInt(_inputStream);
            // ReadString trims trailing NULs, so the four bytes 'D', 'R', 'M', 0 become "DRM".
            result.ProtectionType = _reader.ReadString(_inputStream, result.ProtectionTypeLength);
            result.KeyIdLength = _reader.ReadInt(_inputStream);
            result.KeyId = _reader.ReadString(_inputStream, result.KeyIdLength);
            result.LicenseURLLength = _reader.ReadInt(_inputStream);
            result.LicenseURL = _reader.ReadString(_inputStream, result.LicenseURLLength);
            return result;
        }
    }
}
