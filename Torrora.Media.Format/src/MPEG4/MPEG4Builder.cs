/*
 * Builds an MPEG4File by reading the file-type box at offset 0 and then walking the top-level
 * boxes. Movie boxes are parsed with a freshly built reader, and other boxes are seeked past. Any
 * exception marks the result corrupt while keeping whatever was parsed so far.
 */
using System;
using System.IO;
using Torrora.Media.Format.MPEG4.BoxReaders;

namespace Torrora.Media.Format.MPEG4
{
	public class MPEG4Builder
	{
		private readonly BigEndianStreamReader _reader;

		public MPEG4Builder(BigEndianStreamReader reader)
		{
			_reader = reader;
		}

		public virtual MPEG4File Build(Stream inputStream, MovieBoxReaderBuilder movieBoxReaderBuilder, bool retrieveEmbeddedImage)
		{
			var mpeg4File = new MPEG4File();
			try
			{
				var builder = new FileTypeBoxReader();
				var fileType = builder.Read(inputStream, 0, _reader);

				mpeg4File.FileType = fileType;

				while (inputStream.Position < inputStream.Length)
				{
					// The size is read as unsigned and widened to long, so a value above
					// int.MaxValue stays positive instead of turning negative.
					long size = (uint)_reader.ReadInt(inputStream);
					int boxType = _reader.ReadInt(inputStream);

					inputStream.Seek(-8, SeekOrigin.Current);

					// A zero size is taken to mean the box runs to the end of the stream.
					if (size == 0)
					{
						size = inputStream.Length - inputStream.Position;
					}

					if (size <= 0)
					{
						throw new FileCorruptedException();
					}

					if (boxType == MovieBoxReader.BoxType)
					{
						var movieBoxReader = movieBoxReaderBuilder.Build();

						var movieBox = movieBoxReader.Read(inputStream, inputStream.Position, _reader, retrieveEmbeddedImage);
						mpeg4File.MovieBox = movieBox;
					}
					else
					{
						inputStream.Seek(size, SeekOrigin.Current);
					}
				}
			}
			catch (Exception)
			{
				mpeg4File.IsCorrupt = true;
			}

			mpeg4File.SizeInBytes = inputStream.Length;
			return mpeg4File;
		}
	}
}
