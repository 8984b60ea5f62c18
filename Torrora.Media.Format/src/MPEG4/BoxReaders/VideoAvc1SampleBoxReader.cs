using System.IO;
using Torrora.Media.Format.MPEG4.Boxes;

namespace Torrora.Media.Format.MPEG4.BoxReaders
{
    public class VideoAvc1SampleBoxReader : BoxReader
    {
        public static int BoxType = 0x61766331;

        /// <summary>
        /// Reads the fixed sample-entry fields in order, then scans the children for one
        /// VideoAvcCBox. typeAsString is passed through unchanged.
        /// </summary>
        public virtual VideoAvc1SampleBox Read(Stream inputStream, long position, BigEndianStreamReader reader, string typeAsString)
        {
            if (position != inputStream.Position)
            {
                inputStream.Seek(position, SeekOrigin.Begin);
            }

            var size = reader.ReadInt(inputStream);

            var type = reader.ReadInt(inputStream);

            if (type != BoxType)
            {
                throw new InvalidDataException("The Box Type read does not match the expected box type for a Avc1 Box.");
            }

            // The size includes the 8-byte header, so end is the box start plus its size.
            var end = inputStream.Position + size - 8;

            var avc1Box = new VideoAvc1SampleBox(size, type, typeAsString);

            // VisualSampleEntery 6 bytes (reserved)
            reader.ReadShort(inputStream);
            // Every field read must stay in this order and at these widths. A single missed byte
            // shifts width, height and every later field.
            reader.ReadShort(inputStream);

            // Pre-Defined 16 bytes (16 bytes)
            reader.ReadInt(inputStream);
            reader.ReadInt(inputStream);
            reader.ReadInt(inputStream);
            reader.ReadLong(inputStream);

            // Width and height of buffer in pixels
            // This is the actual encoded resolution of the video, 
            // which is then reduced by the pixel ratio to the display size
            avc1Box.Width = reader.ReadShort(inputStream); // sample width
            avc1Box.Height = reader.ReadShort(inputStream); // sample height

            // iOS assumes a resolution of 72 when compressing
            avc1Box.HiRes = reader.ReadInt(inputStream); // horiz resolution - 72 expected on iOS
            avc1Box.LoRes = reader.ReadInt(inputStream); // vert resolution - 72 expected on iOS

            // Reserved 4
            reader.ReadInt(inputStream);

            // Frame count
            avc1Box.FrameCount = reader.ReadShort(inputStream);
            // The compressor name is one length byte followed by 31 bytes holding the name and
            // padding. For example, a length of 10 reads 10 bytes and skips 21.
            var compressorNameLength = reader.ReadBytes(inputStream, 1);
            avc1Box.CompressorName = reader.ReadString(inputStream, compressorNameLength[0]);
            int bytesToSkip = 31 - compressorNameLength[0];
            reader.ReadBytes(inputStream, bytesToSkip);

            // IOS uses this 0x18 to specify the depth
            reader.ReadShort(inputStream); // depth
            reader.ReadShort(inputStream); // predefined -1 used by long term avc1

            // The children follow the fixed fields, and are read only while more than 8 bytes
            // remain before end.
            while (inputStream.Position < end - 8)
            {
                size = reader.ReadInt(inputStream);
                type = reader.ReadInt(inputStream);

                // A zero-size child would stall the loop.
                if (size == 0)
                {
                    throw new FileCorruptedException();
                }

                // Rewind the peek so that the child reader gets the whole header.
                inputStream.Seek(-8, SeekOrigin.Current);

                if (type == VideoAvcCBoxReader.BoxType)
                {
                    // A new reader is created for each matching child.
                    var videoAvcCBoxReader = new VideoAvcCBoxReader();
                    avc1Box.VideoAvcCBox = videoAvcCBoxReader.Read(inputStream, inputStream.Position, reader);
                }
                else
                {
                    reader.SkipBytes(inputStream, size);
                }
            }

            // This realigns to the box's end for the caller.
            inputStream.Seek(end, SeekOrigin.Begin);

            return avc1Box;
        }
    }
}
