/*
 * Reads a media box's children, handing the handler and media-info children to their own readers
 * and skipping the rest by their stated size. The audio flag given to the media-info reader comes
 * from whatever HandlerBox holds at that moment, so a handler child placed earlier in the box
 * decides it.
 */
using System;
using System.IO;
using Torrora.Media.Format.MPEG4.Boxes;

namespace Torrora.Media.Format.MPEG4.BoxReaders
{
	public class MediaBoxReader : BoxReader
	{
		public static int BoxType = 1835297121;

		private readonly MediaInfoBoxReader _mediaInfoReader;
		private readonly HandlerBoxReader _handlerBoxReader;

		public MediaBoxReader(MediaInfoBoxReader mediaInfoReader, HandlerBoxReader handlerBoxReader)
		{
			_mediaInfoReader = mediaInfoReader;
			_handlerBoxReader = handlerBoxReader;
		}

		public virtual MediaBox Read(Stream inputStream, long position, BigEndianStreamReader reader)
		{
			if (position != inputStream.Position)
				inputStream.Seek(position, SeekOrigin.Begin);

			var size = reader.ReadInt(inputStream);
			var boxType = reader.ReadInt(inputStream);

			if (boxType != BoxType)
				throw new InvalidDataException("The Box Type read does not match the expected box type for a Media Box.");

			var mediaBox = new MediaBox(size, boxType);

			long endOfMediaBox = inputStream.Position + size - 8;
			// Children are scanned while more than 8 bytes, one header's worth, remain before the
			// box end.
			while (inputStream.Position < endOfMediaBox - 8)
			{
				size = reader.ReadInt(inputStream);
				boxType = reader.ReadInt(inputStream);
				
				if (size <= 0)
				{
					throw new FileCorruptedException();
				}
	
				// The peeked header is rewound so each child reader starts at its own size field
				// and checks its own type.
				inputStream.Seek(-8, SeekOrigin.Current);
				if (boxType == MediaInfoBoxReader.BoxType)
					mediaBox.MediaInfoBox = _mediaInfoReader.Read(inputStream, inputStream.Position, reader, mediaBox.HandlerBox.IsAudioHandler());
				else if (boxType == HandlerBoxReader.BoxType)
					mediaBox.HandlerBox = _handlerBoxReader.Read(inputStream, inputStream.Position, reader);
				else
					reader.SkipBytes(inputStream, size);
			}
			// This seek makes the returned position independent of how far the child readers went.
			inputStream.Seek(endOfMediaBox, SeekOrigin.Begin);
			return mediaBox;
		}
	}
}
