/*
 * Reads a box of the BoxType code, copies its payload after skipping eight bytes past the header,
 * and tries to decode that payload as an image into ArtFile. A payload that is not an image is
 * logged and ArtFile stays unset, while size checks that fail throw FileCorruptedException.
 */
using System;
using System.Drawing;
using System.IO;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Media.Format.MPEG4.Boxes;

namespace Torrora.Media.Format.MPEG4.BoxReaders
{
    public class DataBoxReader : BoxReader
    {
        public static int BoxType = 0x64617461;

        public DataBox Read(Stream inputStream, long position, BigEndianStreamReader reader)
        {
            if (position != inputStream.Position)
            {
                inputStream.Seek(position, SeekOrigin.Begin);
            }

            var size = reader.ReadInt(inputStream);

            var type = reader.ReadInt(inputStream);

            if (type != BoxType)
            {
                throw new InvalidDataException("The Box Type read does not match the expected box type for a Data Box.");
            }

            var returnValue = new DataBox(size, type);

            var end = inputStream.Position + size - 8;

            // Sixteen bytes is the header plus the eight skipped bytes; a box running past the
            // stream's end is also rejected.
            if (size < 16 || end > inputStream.Length)
            {
                throw new FileCorruptedException();
            }

            inputStream.Seek(8, SeekOrigin.Current);

            var extraData = new byte[end - inputStream.Position];

            // One pass reads everything up to end, so with size 1016 the payload is 1000 bytes; a
            // payload of eight bytes or fewer skips the loop and leaves extraData as zeros.
            while (inputStream.Position < end - 8)
            {
                var adjustedSize = (int) (end - inputStream.Position);
                extraData = reader.ReadBytes(inputStream, adjustedSize);
            }

            inputStream.Seek(end, SeekOrigin.Begin);

            try
            {
                MemoryStream outStream = new MemoryStream(extraData, 0, extraData.Length);
                {
                    outStream.Write(extraData, 0, extraData.Length);
                    outStream.Position = 0;
                    // Image.FromStream throws ArgumentException for data it cannot decode, which
                    // the catch below handles.
                    var image = Image.FromStream(outStream, true);

                    returnValue.ArtFile = image;
                }
            }
            catch (ArgumentException ex)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
            }

            return returnValue;
        }
    }
}
