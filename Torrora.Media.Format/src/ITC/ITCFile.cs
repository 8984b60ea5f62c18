using System.Drawing;
using System.IO;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace Torrora.Media.Format.ITC
{
    /// <summary>
    /// A player's cached artwork file (.itc): the ITCFILE_HEADER ("itch"/"artw"), then item blocks, each a length,
    /// "item", the length of the item's own header and the image data after it.
    /// </summary>
    public static class ITCFile
    {
        /// <summary>
        /// The first item's image, or null when the file is no artwork file or its image is not one that
        /// Bitmap decodes (the caller then asks the player for the art).
        /// </summary>
        public static Bitmap GetImage(IFilePath itcFile)
        {
            try
            {
                using (var stream = itcFile.OpenRead())
                {
                    var header = new ITCFILE_HEADER();
                    header.Read(stream);
                    if (header.itch != "itch" || header.artw != "artw")
                    {
                        return null;
                    }
                    var reader = new BinaryReader(stream);
                    var itemStart = stream.Position;
                    var itemLength = BinaryHelpers.GetUInt32(reader.ReadBytes(4));
                    var item = new string(reader.ReadChars(4));
                    var itemHeaderLength = BinaryHelpers.GetUInt32(reader.ReadBytes(4));
                    if (item != "item" || itemHeaderLength >= itemLength)
                    {
                        return null;
                    }
                    stream.Position = itemStart + itemHeaderLength;
                    var imageData = reader.ReadBytes((int)(itemLength - itemHeaderLength));
                    using (var image = Image.FromStream(new MemoryStream(imageData)))
                    {
                        return new Bitmap(image);
                    }
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (System.ArgumentException)
            {
                return null;
            }
        }
    }
}
