/*
 * Reads a track box by finding its media child and delegating it to MediaBoxReader, skipping all
 * other children by size. If no media child appears, MediaBox is never assigned here.
 */
using System;
using System.IO;
using Torrora.Media.Format.MPEG4.Boxes;

namespace Torrora.Media.Format.MPEG4.BoxReaders
{
	public class TrackBoxReader : BoxReader
	{
		public static int BoxType = 1953653099;

		private readonly MediaBoxReader _mediaBoxReader;

		public TrackBoxReader(MediaBoxReader mediaBoxReader)
		{
			_mediaBoxReader = mediaBoxReader;
		}

		public virtual TrackBox Read(Stream inputStream, long position, BigEndianStreamReader reader)
		{
			if (position != inputStream.Position)
				inputStream.Seek(position, SeekOrigin.Begin);

			var size = reader.ReadInt(inputStream);
			var boxType = reader.ReadInt(inputStream);

			if (boxType != BoxType)
				throw new InvalidDataException("The Box Type read does not match the expected box type for a Track Box.");

			var trackBox = new TrackBox(size, boxType);

			long endOfTrackBox = inputStream.Position + size - 8;
			while (inputStream.Position < endOfTrackBox - 8)
			{
				size = reader.ReadInt(inputStream);
				boxType = reader.ReadInt(inputStream);
				
				// Sizes of zero or less throw FileCorruptedException, since a skip by such a size
				// would not advance past this header.
				if (size <= 0)
				{
					throw new FileCorruptedException();
				}
	
				inputStream.Seek(-8, SeekOrigin.Current);
				if (boxType == MediaBoxReader.BoxType)
					trackBox.MediaBox = _mediaBoxReader.Read(inputStream, inputStream.Position, reader);
				else
					reader.SkipBytes(inputStream, size);
			}
			// The final seek ignores where the media reader stopped.
			inputStream.Seek(endOfTrackBox, SeekOrigin.Begin);
			return trackBox;
		}
	}
}
