/*
 * Reads a box of the BoxType code, keeps the four bytes that follow its header as extra data and
 * then seeks to the box's end, so all later bytes in it are stepped over.
 */
using System.IO;
using Torrora.Media.Format.MPEG4.Boxes;

namespace Torrora.Media.Format.MPEG4.BoxReaders
{
    public class VideoAvcCBoxReader : BoxReader
    {
        public static int BoxType = 0x61766343;

        public virtual VideoAvcCBox Read(Stream inputStream, long position, BigEndianStreamReader reader)
        {
            if (position != inputStream.Position)
            {
                inputStream.Seek(position, SeekOrigin.Begin);
            }

            var size = reader.ReadInt(inputStream);

            var type = reader.ReadInt(inputStream);

            // end is computed before the type check; a box of size 40 at offset 200 ends at 208 +
            // 40 - 8 = 240.
            var end = inputStream.Position + size - 8;

            if (type != BoxType)
            {
                throw new InvalidDataException("The Box Type read does not match the expected box type for a VideoAvcC box.");
            }

            var extraData = reader.ReadBytes(inputStream, 4);

            var avcCBox = new VideoAvcCBox(size, type, extraData);

            inputStream.Seek(end, SeekOrigin.Begin);

            return avcCBox;
        }
    }
}
