/*
 * Entry point of the chain of UserData, MetaData, ItemList, Cover and Data readers: reads a box of
 * the BoxType code, hands a child of MetaDataBoxReader's type to the injected reader, which
 * descends further, and skips other children by their size.
 */
using System.IO;
using Torrora.Media.Format.MPEG4.Boxes;

namespace Torrora.Media.Format.MPEG4.BoxReaders
{
    public class UserDataBoxReader : BoxReader
    {
        public static int BoxType = 0x75647461;
        private MetaDataBoxReader _metaDataBoxReader;

        public UserDataBoxReader(MetaDataBoxReader reader)
        {
            _metaDataBoxReader = reader;
        }

        public UserDataBox Read(Stream inputStream, long position, BigEndianStreamReader reader)
        {
            if (position != inputStream.Position)
            {
                inputStream.Seek(position, SeekOrigin.Begin);
            }

            var size = reader.ReadInt(inputStream);

            var type = reader.ReadInt(inputStream);

            if (type != BoxType)
            {
                throw new InvalidDataException("The Box Type read does not match the expected box type for a UserData Box.");
            }

            var returnValue = new UserDataBox(size, type);

            // end marks where this box stops, since size counts the eight header bytes already
            // read.
            var end = inputStream.Position + size - 8;

            // Children are only looked for while at least eight bytes remain before end.
            while (inputStream.Position < end - 8)
            {
                size = reader.ReadInt(inputStream);
                type = reader.ReadInt(inputStream);

                if (size == 0)
                {
                    throw new FileCorruptedException();
                }

                // Stepping back eight bytes lets MetaDataBoxReader re-read and check the same
                // header.
                inputStream.Seek(-8, SeekOrigin.Current);

                if (type == MetaDataBoxReader.BoxType)
                {
                    returnValue.MetaDataBox = _metaDataBoxReader.Read(inputStream, inputStream.Position, reader);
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
