/*
 * Reads an extended content description object and keeps only an embedded picture from it. After
 * the GUID check it walks the descriptors in order, reading every value so the stream stays
 * aligned. The byte array of a descriptor named WM/Picture is decoded into an Image; all other
 * values are read and discarded. The stream ends just past the last descriptor.
 */
using System;
using System.Drawing;
using System.IO;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;

namespace Torrora.Media.Format.ASF
{
    public class ASFExtendedContentReader : ASFObjectReader
    {
        public const string GUID = "D2D0A440-E307-11D2-97F0-00A0C95EA850";
        /// <summary>
        /// Descriptor name that marks a picture value. It is compared exactly after the reader has
        /// trimmed trailing NULs.
        /// </summary>
        private const string PictureHeaderName = "WM/Picture";

        public ASFExtendedContentReader(Stream stream, long position, LittleEndianStreamReader reader)
            : base(stream, reader, position)
        {
        }

        public ASFExtendedContent Read()
        {
            var result = new ASFExtendedContent();
            if (_position != _inputStream.Position)
            {
                _inputStream.Seek(_position, SeekOrigin.Begin);
            }

            result.Guid = _reader.ReadGUID(_inputStream);

            if (!result.Guid.Equals(new Guid(GUID)))
            {
                throw new InvalidDataException(
                    "Bytes read do not match the expected GUID - this position of the stream does not contain a ASFExtendedContent object.");
            }
            // The size is read only to advance the stream; the descriptors are walked one by one
            // instead of skipping to the object end.
            _reader.ReadLong(_inputStream); // Object Size
            // The count is 16 bits and sign-extends, so a stored count above 32767 becomes
            // negative and the loop below reads nothing.
            long descriptorCount = _reader.ReadShort(_inputStream); // ContentDescriptorCount

            result.EmbeddedImage = ParseExtendedContentObjectsForImage(descriptorCount);

            return result;
        }

        private Image ParseExtendedContentObjectsForImage(long count)
        {
            Image embeddedImage = null;
            // Set once a picture of type 3 has been seen. After that, later pictures are read past
            // but not decoded.
            var foundPicture033 = false;

            //Unlike the ContentDescription object - the content descriptor object does not keep a list of sizes
            //that belong to each property fields.  Instead, we will simply loop through them in order.
            for (var i = 0; i < count; i++)
            {
                short nameLength = _reader.ReadShort(_inputStream);
                // nameLength is a byte count, so halving it gives characters. A 22-byte name is
                // read as 11 characters, and trimming the trailing NUL lets it equal the
                // 10-character "WM/Picture".
                string name = _reader.ReadUnicodeString(_inputStream, nameLength / 2);
                short valueDataType = _reader.ReadShort(_inputStream);
                // Signed 16 bits, used only for strings and non-picture byte arrays; the
                // fixed-size types below read their own width. A stored value above 32767 becomes
                // negative and makes ReadBytes throw.
                short valueLength = _reader.ReadShort(_inputStream);
                switch (valueDataType)
                {
                    case 0: // UNICODE STRING
                        _reader.ReadUnicodeString(_inputStream, valueLength / 2);
                        break;
                    case 1: // byte Array
                        //We found the picture descriptor
                        if (name == PictureHeaderName)
                        {
                            // The picture value is parsed field by field rather than by
                            // valueLength: a one-byte picture type, a 32-bit data size, two
                            // NUL-terminated UTF-16 strings that are skipped, and then the image
                            // bytes.
                            byte[] bPictureType = _reader.ReadBytes(_inputStream, 1);
                            int iImageDataSize = _reader.ReadInt(_inputStream);
                            _reader.ReadNullTerminatedUnicodeString(_inputStream);
                            _reader.ReadNullTerminatedUnicodeString(_inputStream);
                            byte[] iImagedata = _reader.ReadBytes(_inputStream, iImageDataSize);
                            // Until a type 3 picture appears, each picture overwrites the result,
                            // even with null if decoding fails. The type 3 picture itself is
                            // decoded, because the flag is set after this step. With pictures of
                            // types 4, 3, 4, the second is kept; with types 4, 4, the last is
                            // kept.
                            if (!foundPicture033)
                            {
                                embeddedImage = GetThumbnailImage(iImagedata);
                            }

                            if (bPictureType[0] == 3)
                            {
                                //This means we got the required frame picture 0x03
                                foundPicture033 = true;
                            }
                        }
                        else
                        {
                            //(i.e. just read iDataLength number of bytes & discard them.)
                            _reader.ReadBytes(_inputStream, valueLength);
                        }
                        break;
                    case 2: // BOOL
                        // BOOL is stored as 32 bits. The converted value is discarded; the read
                        // only advances the stream.
                        Convert.ToBoolean(_reader.ReadInt(_inputStream));
                        break;
                    case 3: // DWORD
                        _reader.ReadInt(_inputStream);
                        break;
                    case 4: // QWORD
                        _reader.ReadLong(_inputStream);
                        break;
                    // Any type other than 0 to 4 is assumed to be two bytes wide.
                    default: // WORD
                        _reader.ReadShort(_inputStream);
                        break;
                }
            }
            return embeddedImage;
        }

        /// <summary>
        /// Decodes image bytes with validation on. An ArgumentException from bad image data is
        /// logged and turned into null, so the remaining descriptors are still read. Other
        /// exceptions propagate.
        /// </summary>
        private Image GetThumbnailImage(byte[] byteArray)
        {
            try
            {
                // The stream wraps the array itself, so writing the same bytes back leaves the
                // content unchanged. Resetting Position to 0 lets FromStream read from the start.
                var thumbStream = new MemoryStream(byteArray, 0, byteArray.Length);
                {
                    thumbStream.Write(byteArray, 0, byteArray.Length);
                    thumbStream.Position = 0;
                    return Image.FromStream(thumbStream, true);
                }
            }
            catch (ArgumentException ae)
            {
                //Need to log, but not to stop processing as we can still get the additional metadata.
                LogManager.FENRETOLogger.WriteExceptionToLog(ae, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
            }
            return null;
        }
    }
}
