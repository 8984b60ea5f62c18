/*
 * Reads a box of the BoxType code whose children start four bytes after its header, routes a child
 * of ItemListBoxReader's type to the injected reader and skips every other child by size. If
 * several matching children appear, only the last remains in IlstBox.
 */
using System.IO;
using Torrora.Media.Format.MPEG4.Boxes;

namespace Torrora.Media.Format.MPEG4.BoxReaders
{
    public class MetaDataBoxReader : BoxReader
    {
        public static int BoxType = 0x6D657461;
        private ItemListBoxReader _ilstBoxReader;

        public MetaDataBoxReader(ItemListBoxReader reader)
        {
            _ilstBoxReader = reader;
        }

        public MetaDataBox Read(Stream inputStream, long position, BigEndianStreamReader reader)
        {
            if (position != inputStream.Position)
            {
                inputStream.Seek(position, SeekOrigin.Begin);
            }

            var size = reader.ReadInt(inputStream);

            var type = reader.ReadInt(inputStream);

            if (type != BoxType)
            {
                throw new InvalidDataException("The Box Type read does not match the expected box type for a MetaData Box.");
            }

            var returnValue = new MetaDataBox(size, type);

            var end = inputStream.Position + size - 8;

            // These four bytes are not stored; skipping them puts Position at the first child
            // header.
            inputStream.Seek(4, SeekOrigin.Current);

            while (inputStream.Position < end - 8)
            {
                size = reader.ReadInt(inputStream);
                type = reader.ReadInt(inputStream);

                // Stops a zero-sized child from looping forever at the same position.
                if (size == 0)
                {
                    throw new FileCorruptedException();
                }

                inputStream.Seek(-8, SeekOrigin.Current);

                if (type == ItemListBoxReader.BoxType)
                {
                    returnValue.IlstBox = _ilstBoxReader.Read(inputStream, inputStream.Position, reader);
                }
                else
                {
                    reader.SkipBytes(inputStream, size);
                }
            }

            // Seeking to end leaves the caller after this box even if a child reader stopped short
            // of it.
            inputStream.Seek(end, SeekOrigin.Begin);

            return returnValue;
        }
    }
}
