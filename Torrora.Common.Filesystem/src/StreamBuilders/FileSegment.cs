/*
 * Represents a byte range of a file on disk, reopening the file for each read instead of holding a
 * stream. WriteTo streams the range to an output in chunks through a caller-supplied buffer. It
 * raises a progress event per chunk and stops early once CancelWriteTo has set a flag.
 * CopyFromOffset performs a single positioned read into a buffer. Sub-segments keep the same file
 * path with a narrower range.
 */
using System;
using System.IO;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Attributes;

namespace Torrora.Common.Filesystem.StreamBuilders {
	/// <summary>
	///     A file segment is a segment that is based upon the physical file system.
	/// </summary>
	[Immutable]
	public sealed class FileSegment : Segment {
		public const int MaxSize = 12582912; // 12MB

		private readonly IFilePath _filePath;
		private bool _cancelWriteTo;

		public FileSegment(IFilePath filePath)
			: base(0L, 0) {
			_filePath = filePath;
		}

		public FileSegment(IFilePath filePath, long offset, int length)
			: base(offset, length) {
			Validate.ParamNotNull(filePath, "filePath");
			_filePath = filePath;
		}

		public override int Length {
			get {
				this.NotDisposed();
				return base.Length;
			}
		}

		public IFilePath FilePath {
			get { return _filePath; }
		}

		/// <inheritdoc />
		protected override Segment CreateSubSegmentInternal(long subOffset, int subLength) {
			this.NotDisposed();

			return new FileSegment(FilePath, subOffset, subLength);
		}

		public override void WriteTo(Stream output, byte[] buffer) {
			this.NotDisposed();

			using (Stream inFile = FilePath.OpenRead()) {
				// The seek must land exactly on Offset, otherwise an IOException is raised before
				// any output is written.
				if (inFile.Seek(Offset, SeekOrigin.Begin) != Offset) {
					throw new IOException();
				}

				int lengthToRead = Length;
				// Each read asks for at most the remaining length; for example Length 10000 with a
				// 4096-byte buffer reads 4096, 4096 and 1808, then a zero-count read returns 0 and
				// ends the loop.
				int actualLength = inFile.Read(buffer, 0, Math.Min(buffer.Length, lengthToRead));

				while (actualLength > 0) {
					if (_cancelWriteTo) {
						return;
					}

					output.Write(buffer, 0, actualLength);
					// TotalLength is the whole file's length and CurrentPosition is the size of
					// this chunk, not a running total.
					RaiseBufferWriteEvent(CopyEventArgs.CopyType.BufferWrite, inFile.Length, actualLength);

					lengthToRead -= actualLength;
					actualLength = inFile.Read(buffer, 0, Math.Min(buffer.Length, lengthToRead));
				}
			}
		}

		public override bool CancelWriteTo() {
			_cancelWriteTo = true;
			return true;
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
		}

		/// <inheritdoc />
		public override int CopyFromOffset(long srcStart, byte[] destBuffer, long destOffset, long destLength) {
			this.NotDisposed();

			Stream inFile = FilePath.OpenRead();
			if (inFile.CanSeek) {
				inFile.Seek(srcStart, SeekOrigin.Begin);
			}
			else {
				throw new Exception("The FileStream does not support seeking.");
			}
			// A single Read call, so fewer than destLength bytes may come back; the actual count
			// is returned.
			int actualLength = inFile.Read(destBuffer, (int)destOffset, (int)destLength);
			inFile.Close();
			return actualLength;
		}
	}
}
