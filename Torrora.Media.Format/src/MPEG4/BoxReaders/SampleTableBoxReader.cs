/*
 * Scans a sample-table box for its sample-description child and passes the audio flag through to
 * SampleDescriptionBoxReader. Every other child is skipped by its stated size, and the stream
 * finishes at the box's computed end.
 */
using System;
using System.IO;
using Torrora.Media.Format.MPEG4.Boxes;

namespace Torrora.Media.Format.MPEG4.BoxReaders
{
	public class SampleTableBoxReader : BoxReader
	{
		public static int BoxType = 1937007212;

		private readonly SampleDescriptionBoxReader _sampleDescriptionBoxReader;

		public SampleTableBoxReader(SampleDescriptionBoxReader reader)
		{
			_sampleDescriptionBoxReader = reader;
		}

		public virtual SampleTableBox Read(Stream inputStream, long position, BigEndianStreamReader reader, bool isAudioSample)
		{
			if (position != inputStream.Position)
				inputStream.Seek(position, SeekOrigin.Begin);

			var size = reader.ReadInt(inputStream);
			var boxType = reader.ReadInt(inputStream);

			if (boxType != BoxType)
				throw new InvalidDataException("The Box Type read does not match the expected box type for a SampleTable Box.");

			var sampleTableBox = new SampleTableBox(size, boxType);
			// The header has already been consumed, so 8 is subtracted: a table of size 200 whose
			// header starts at 100 ends at 108 + 200 - 8 = 300.
			long endOfSampleTableBox = inputStream.Position + size - 8;

			while (inputStream.Position < endOfSampleTableBox - 8)
			{
				size = reader.ReadInt(inputStream);
				boxType = reader.ReadInt(inputStream);
				
				if (size <= 0)
				{
					throw new FileCorruptedException();
				}
	
				// Rewinding the peeked header lets the description reader verify the type itself.
				inputStream.Seek(-8, SeekOrigin.Current);
				if (boxType == SampleDescriptionBoxReader.BoxType)
					sampleTableBox.SampleDescriptionBox = _sampleDescriptionBoxReader.Read(inputStream,
																						   inputStream.Position, reader,
																						   isAudioSample);
				else
					reader.SkipBytes(inputStream, size);
			}
			inputStream.Seek(endOfSampleTableBox, SeekOrigin.Begin);
			return sampleTableBox;
		}
	}
}
