/*
 * Parses the leading box of the file into a FileTypeBox, reads its two four-byte brand strings and
 * treats the remaining bytes as the compatible-brands string, then leaves the stream at the box's
 * end.
 */
using System;
using System.IO;
using Torrora.Media.Format.MPEG4.Boxes;

namespace Torrora.Media.Format.MPEG4.BoxReaders
{
	public class FileTypeBoxReader : BoxReader
	{
		public static int BoxType = 1718909296;

		public FileTypeBox Read(Stream inputStream, long position, BigEndianStreamReader reader)
		{
			if (position != inputStream.Position)
				inputStream.Seek(position, SeekOrigin.Begin);

			var size = reader.ReadInt(inputStream);
			var boxType = reader.ReadInt(inputStream);
			long endOfFileTypeBox = (inputStream.Position + size - 8);

			if (boxType != BoxType)
				throw new InvalidDataException("The Box Type read does not match the expect box type for a File Type Box.");

			// Sixteen bytes is the 8-byte header plus both brands, so a size of 24 leaves 24 - 16
			// = 8 bytes of compatible brands.
			if (size < 16 || endOfFileTypeBox > inputStream.Length)
				throw new FileCorruptedException();

			var fileTypeBox = new FileTypeBox(size, boxType);
			fileTypeBox.MajorBrand = reader.ReadString(inputStream, 4);
			fileTypeBox.MinorBrand = reader.ReadString(inputStream, 4);
			fileTypeBox.CompatibleBrands = reader.ReadString(inputStream, size - (8 + 8));
			inputStream.Seek(endOfFileTypeBox, SeekOrigin.Begin);
			return fileTypeBox;
		}
	}
}
