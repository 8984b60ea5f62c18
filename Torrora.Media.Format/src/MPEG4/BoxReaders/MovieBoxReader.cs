/*
 * Reads the movie box and adds each track child to TrackBoxes in file order. The user-data child
 * is parsed only when the caller asks for the embedded image; otherwise it is skipped like any
 * other unknown child.
 */
using System;
using System.IO;
using Torrora.Media.Format.MPEG4.Boxes;

namespace Torrora.Media.Format.MPEG4.BoxReaders
{
	public class MovieBoxReader : BoxReader
	{
		public static int BoxType = 1836019574;

		private readonly TrackBoxReader _trackReader;
		private readonly UserDataBoxReader _userDataBoxReader;

		public MovieBoxReader(TrackBoxReader trackReader, UserDataBoxReader userDataBoxReader)
		{
			_trackReader = trackReader;
			_userDataBoxReader = userDataBoxReader;
		}

		public MovieBox Read(Stream inputStream, long position, BigEndianStreamReader reader, bool retrieveEmbeddedImage)
		{
			if (position != inputStream.Position) 
				inputStream.Seek(position, SeekOrigin.Begin);

			var size = reader.ReadInt(inputStream);
			var boxType = reader.ReadInt(inputStream);

			if (boxType != BoxType)
				throw new InvalidDataException("The Box Type read does not match the expect box type for a Movie Box.");

			var movieBox = new MovieBox(size, boxType);

			long endOfMovieBox = inputStream.Position + size - 8;
			// The loop stops once 8 bytes or fewer remain, which is too few for another child
			// header.
			while (inputStream.Position < endOfMovieBox - 8)
			{
				size = reader.ReadInt(inputStream);
				boxType = reader.ReadInt(inputStream);
				
				if (size <= 0)
				{
					throw new FileCorruptedException();
				}
	
				inputStream.Seek(-8, SeekOrigin.Current);
				// current marks the child's start, and after a child reader returns the stream is
				// put at current + size. For a track of size 500 at offset 1000, the next header
				// is read at 1500, whatever the track reader left behind.
				long current = inputStream.Position;
				
				if (boxType == TrackBoxReader.BoxType)
				{
					movieBox.TrackBoxes.Add(_trackReader.Read(inputStream, inputStream.Position, reader));
					inputStream.Seek(current + size, SeekOrigin.Begin);
				}
				else if (boxType == UserDataBoxReader.BoxType && retrieveEmbeddedImage)
				{
					movieBox.UserDataBox = _userDataBoxReader.Read(inputStream, inputStream.Position, reader);
					inputStream.Seek(current + size, SeekOrigin.Begin);
				}
				else
				{
					reader.SkipBytes(inputStream, size);
				}
			}
			inputStream.Seek(endOfMovieBox, SeekOrigin.Begin);
			return movieBox;
		}
	}
}
