/*
 * Parses a box of the BoxType code, checks its type and scans its children, handing a child of
 * DataBoxReader's type to the injected DataBoxReader and skipping the others by their size. The
 * stream is left at the end of the box.
 */
using System.IO;
using Torrora.Media.Format.MPEG4.Boxes;

namespace Torrora.Media.Format.MPEG4.BoxReaders
{
    public class CoverBoxReader : BoxReader
    {
        public static int BoxType = 0x636F7672;
        private readonly DataBoxReader _dataBoxReader;

        public CoverBoxReader(DataBoxReader reader)
        {
            _dataBoxReader = reader;
        }

        public CoverBox Read(Stream inputStream, long position, BigEndianStreamReader reader)
        {
            if (position != inputStream.Position)
            {
                inputStream.Seek(position, SeekOrigin.Begin);
            }

            var size = reader.ReadInt(inputStream);

            var type = reader.ReadInt(inputStream);

            if (type != BoxType)
            {
                throw new InvalidDataException("The Box Type read does not match the expected box type for a Cover Box.");
            }

            var returnValue = new CoverBox(size, type);

            // end is one past the box's last byte: a box at offset 100 with size 40 gives 108 + 40
            // - 8 = 140.
            var end = inputStream.Position + size - 8;

            // The loop stops once fewer than eight bytes are left, the room needed for another
            // child header.
            while (inputStream.Position < end - 8)
            {
                size = reader.ReadInt(inputStream);
                type = reader.ReadInt(inputStream);

                if (size == 0)
                {
                    throw new FileCorruptedException();
                }

                // Rewinds to the child's header because the child reader and SkipBytes both start
                // from there.
                inputStream.Seek(-8, SeekOrigin.Current);

                if (type == DataBoxReader.BoxType)
                {
                    returnValue.DataBox = _dataBoxReader.Read(inputStream, inputStream.Position, reader);
                }
                else
                {
                    reader.SkipBytes(inputStream, size);
                }
            }

            inputStream.Seek(end, SeekOrigin.Begin);

            return returnValue;
        }
    }
}
