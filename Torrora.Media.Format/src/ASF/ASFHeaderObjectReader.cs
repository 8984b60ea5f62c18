/*
 * Parses the ASF header object and its children. After checking the GUID and reading the header
 * fields, it peeks at each child's GUID and hands the stream to the matching typed reader, or to
 * the generic reader, which skips the object. Each reader starts at the current position and
 * leaves the stream where the loop reads the next child. The loop stops at the end derived from
 * the header size, and the number of children walked must then equal the advertised count.
 */
using System;
using System.IO;
using Torrora.Common.Utilities;

namespace Torrora.Media.Format.ASF
{
    public class ASFHeaderObjectReader : ASFObjectReader
    {
        public const string GUID = "75B22630-668E-11CF-A6D9-00AA0062CE6C";
        /// <summary>
        /// Counts children skipped by the generic reader, whether unknown or an unrequested
        /// extended content object. It is copied into the result at the end.
        /// </summary>
        private int _ignoredObjects;
        /// <summary>
        /// When false, the extended content object is skipped without decoding its picture.
        /// </summary>
        private readonly bool _retrieveEmbeddedImage;

        public ASFHeaderObjectReader(
            Stream inputStream,
            long position,
            LittleEndianStreamReader reader,
            bool retrieveEmbeddedImage)
            : base(inputStream, reader, position)
        {
            _ignoredObjects = 0;
            _retrieveEmbeddedImage = retrieveEmbeddedImage;
        }

        public ASFHeaderObject Read()
        {
            var result = new ASFHeaderObject();

            if (_position != _inputStream.Position)
            {
                _inputStream.Seek(_position, SeekOrigin.Begin);
            }

            result.Guid = _reader.ReadGUID(_inputStream);

            if (result.Guid.Equals(new Guid(GUID)))
            {
                result.ObjectSize = _reader.ReadLong(_inputStream);
                result.Number_of_header_objects = _reader.ReadInt(_inputStream);
                // These two bytes complete the fixed 30-byte header prefix: 16 for the GUID, 8 for
                // the size, 4 for the count, 1 and 1.
                result.Reserved1 = BinaryHelpers.ReadByteNoEof(_inputStream);
                result.Reserved2 = BinaryHelpers.ReadByteNoEof(_inputStream);
                
                // ObjectSize covers the whole header, including the 30-byte prefix already read. A
                // header at offset 0 with size 500 gives an end of 30 + 500 - 30 = 500.
                var objectEnd_position = _inputStream.Position + result.ObjectSize - 30;
                int objectsRead;
                // The end is checked only before each child, so a child that extends past it is
                // still read in full. objectsRead counts every child walked, whether recognised or
                // skipped.
                for (objectsRead = 0; _inputStream.Position < objectEnd_position; ++objectsRead)
                {
                    // Peeking leaves the position unchanged, so each child reader reads and checks
                    // its own GUID.
                    var guid = _reader.PeekAtGuid(_inputStream);

                    // The GUID constants are upper case, so the string is normalised with the
                    // invariant culture before matching.
                    switch (guid.ToString().ToUpperInvariant())
                    {
                        case ASFExtendedContentReader.GUID:
                            if (_retrieveEmbeddedImage)
                            {
                                var extendedContentReader = new ASFExtendedContentReader(_inputStream, _inputStream.Position, _reader);
                                result.ExtendedContentObject = extendedContentReader.Read();
                            }
                            else
                            {
                                var skipReader = new ASFObjectReader(_inputStream, _reader, _inputStream.Position);
                                skipReader.Read();
                                ++_ignoredObjects;
                            }
                            break;
                        case ASFFilePropertiesObjectReader.GUID:
                            var propertiesReader = new ASFFilePropertiesObjectReader(_inputStream, _inputStream.Position, _reader);
                            var props = propertiesReader.Read();
                            result.FileProperties = props;
                            break;

                        case ASFContentEncryptionObjectReader.GUID:
                            var cryptReader = new ASFContentEncryptionObjectReader(_inputStream, _inputStream.Position, _reader);
                            var contentEncryptObj = cryptReader.Read();
                            result.EncryptionObject = contentEncryptObj;
                            break;

                        case ASFCodecObjectReader.GUID:
                            var codecReader = new ASFCodecObjectReader(_inputStream, _inputStream.Position, _reader);
                            var codecListObj = codecReader.Read();
                            result.CodecListObject = codecListObj;
                            break;

                        default:
                            // Unknown objects we simply ignore
                            var ignoreReader = new ASFObjectReader(_inputStream, _reader, _inputStream.Position);
                            ignoreReader.Read();
                            ++_ignoredObjects;
                            break;
                    }
                }

                result.NumberOfIgnoredObjects = _ignoredObjects;
                // A mismatch throws even after all children were parsed, so the caller treats the
                // whole header as invalid.
                if (objectsRead != result.Number_of_header_objects)
                {
                    throw new InvalidDataException(
                        "Number of header objects advertised is not the same as the number of objects actually discovered in the header");
                }
            }
            else
            {
                // Thrown when the stream at this position does not start with the header GUID;
                // ASFBuilder records it as IsCorrupt.
                throw new InvalidDataException(
                    "Bytes read do not match the expected GUID - this position of the stream does not contain a header object.");
            }

            return result;
        }
    }
}
