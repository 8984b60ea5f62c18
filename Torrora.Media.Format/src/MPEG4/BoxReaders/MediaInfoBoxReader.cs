/*
 * Walks the children of a media-information box. The sample-table child goes to
 * SampleTableBoxReader together with the caller's audio flag, and every other child is skipped by
 * its stated size.
 */
using System;
using System.IO;
using Torrora.Media.Format.MPEG4.Boxes;

namespace Torrora.Media.Format.MPEG4.BoxReaders
{
	public class MediaInfoBoxReader : BoxReader
	{
		public static int BoxType = 1835626086;

		private readonly SampleTableBoxReader _sampleTableBoxReader;

		public MediaInfoBoxReader(SampleTableBoxReader reader)
		{
			_sampleTableBoxReader = reader;
		}

		public virtual MediaInfoBox Read(Stream inputStream, long position, BigEndianStreamReader reader, bool isAudioSample)
		{
			if(position != inputStream.Position)
				inputStream.Seek(position, SeekOrigin.Begin);

			var size = reader.ReadInt(inputStream);
			var boxType = reader.ReadInt(inputStream);

			if (boxType != BoxType)
				throw new InvalidDataException("The Box Type read does not match the expected box type for a Media Box.");

			var mediaInfoBox = new MediaInfoBox(size, boxType);

			long endOfMediaInfoBox = inputStream.Position + size;
			while (inputStream.Position < endOfMediaInfoBox - 8)
			{
				size = reader.ReadInt(inputStream);
				boxType = reader.ReadInt(inputStream);
				
				// A child size of zero or less is rejected because skipping by it would not carry
				// the stream past this header, and the loop would not end.
				if (size <= 0)
				{
					throw new FileCorruptedException();
				}
				
				inputStream.Seek(-8, SeekOrigin.Current);
				if (boxType == SampleTableBoxReader.BoxType)
					mediaInfoBox.SampleTableBox = _sampleTableBoxReader.Read(inputStream, inputStream.Position, reader, isAudioSample);
				else
					reader.SkipBytes(inputStream, size);
			}
			// The stream is left at the computed end, whatever the child reader consumed.
			inputStream.Seek(endOfMediaInfoBox, SeekOrigin.Begin);
			return mediaInfoBox;
		}
	}
}
