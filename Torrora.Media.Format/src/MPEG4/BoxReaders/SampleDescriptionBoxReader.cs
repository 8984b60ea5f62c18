/*
 * Turns a sample-description box into a list of sample entries. When the caller's isAudioSample
 * flag is set, every entry becomes an AudioSampleBox. Otherwise, entries whose type equals
 * VideoAvc1SampleBoxReader.BoxType are parsed by that reader, and the others become plain
 * VideoSampleBox records holding only size, type and description.
 */
using System;
using System.IO;
using Torrora.Media.Format.MPEG4.Boxes;

namespace Torrora.Media.Format.MPEG4.BoxReaders
{
	public class SampleDescriptionBoxReader : BoxReader
	{
		public static int BoxType = 1937011556;

		public virtual SampleDescriptionBox Read(Stream inputStream, long position, BigEndianStreamReader reader, bool isAudioSample)
		{
			if (position != inputStream.Position)
				inputStream.Seek(position, SeekOrigin.Begin);

			var size = reader.ReadInt(inputStream);
			var boxType = reader.ReadInt(inputStream);

			if (boxType != BoxType)
				throw new InvalidDataException("The Box Type read does not match the expected box type for a SampleDescriptionTable Box.");

			var sampleDescriptionBox = new SampleDescriptionBox(size, boxType);

			long endOfDescriptionBox = inputStream.Position + size - 8;

			while (inputStream.Position < endOfDescriptionBox - 8)
			{
				reader.SkipBytes(inputStream, 4);
				// With 40 bytes left after the count, at most 40 / 8 = 5 entries are accepted; a
				// larger count throws before any entry is read.
				var numberOfSamples = reader.ReadUInt(inputStream);

				// Each sample entry holds at least its own size and type fields.
				if (numberOfSamples > (endOfDescriptionBox - inputStream.Position) / 8)
				{
					throw new FileCorruptedException();
				}

				for (int i = 0; i < numberOfSamples; i++)
				{
					long entryStart = inputStream.Position;
					size = reader.ReadInt(inputStream);
					
					if (size <= 0)
					{
						throw new FileCorruptedException();
					}

					// The same four bytes are read twice: first as text for the entry's
					// description, then, after stepping back, as an integer type that is compared
					// against the known reader type.
					string description = reader.ReadString(inputStream, 4);
					inputStream.Seek(-4, SeekOrigin.Current);
					boxType = reader.ReadInt(inputStream);

					if (isAudioSample)
					{
						sampleDescriptionBox.AudioSamples.Add(new AudioSampleBox(size, boxType, description));
						reader.SkipBytes(inputStream, size - 8);
					}
					else if (boxType == VideoAvc1SampleBoxReader.BoxType)
					{
						// Both header fields are rewound so that VideoAvc1SampleBoxReader starts
						// at the entry's size field, as the other box readers expect.
						inputStream.Seek(-8, SeekOrigin.Current);
						var avc1Reader = new VideoAvc1SampleBoxReader();
						sampleDescriptionBox.VideoSamples.Add((VideoSampleBox)avc1Reader.Read(inputStream, inputStream.Position, reader, description));
					}
					else
					{
						sampleDescriptionBox.VideoSamples.Add(new VideoSampleBox(size, boxType, description));
						reader.SkipBytes(inputStream, size - 8);
					}

					// Whatever was read or skipped, this jumps to the end of this entry, so later
					// entries in the count are parsed in turn.
					inputStream.Seek(entryStart + size, SeekOrigin.Begin);
				}
			}
			inputStream.Seek(endOfDescriptionBox, SeekOrigin.Begin);
			return sampleDescriptionBox;
		}
	}
}
