using System;
using System.IO;
using Torrora.Media.Format.MPEG4.Boxes;

namespace Torrora.Media.Format.MPEG4.BoxReaders
{
    public class HandlerBoxReader : BoxReader
    {
        /// <summary>
        /// Expected four-character type of the handler box, packed big-endian.
        /// </summary>
        public static int BoxType = 0x68646C72;

        /// <summary>
        /// Seeks to position only if needed. On success it leaves the stream at the box end, so the
        /// next sibling can be read.
        /// </summary>
        public virtual HandlerBox Read(System.IO.Stream inputStream, long position, BigEndianStreamReader reader)
        {
            if (position != inputStream.Position)
                inputStream.Seek(position, SeekOrigin.Begin);

            // Read the size and type
            int size = reader.ReadInt(inputStream);
            int type = reader.ReadInt(inputStream);

            // Calculate the end position of this box
            long endOffset = inputStream.Position + size - 8;

            // Verify that this box is the correct type
            if (type != BoxType)
                throw new System.IO.InvalidDataException("The Box Type read does not match the expected box type for a Handler Box.");

            // Create the new Handler Box
            HandlerBox box = new HandlerBox(size, type);

            // Next 8 bytes are version(4 bytes) and pre_defined(4 bytes)
            reader.SkipBytes(inputStream, 8);

            // The handler field follows the 8 skipped bytes. The bytes after it up to endOffset
            // are skipped by the final seek.
            uint handler = reader.ReadUInt(inputStream);
            box.Handler = handler;

            // Move to the end of box
            inputStream.Seek(endOffset, SeekOrigin.Begin);

            return box;
        }

    }
}
