using System;
using System.IO;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Attributes;

namespace Torrora.Common.Filesystem.StreamBuilders
{
	/// <summary>
	///     A range of a seekable stream. Several segments may share one stream: each reads at its own offset under a
	///     lock on the stream. The stream is disposed with the segment unless leaveOpen is set.
	/// </summary>
	[Immutable]
	public sealed class StreamSegment : Segment
	{
		private readonly Stream _stream;
		private readonly bool _leaveOpen;
		private bool _cancelWriteTo;

		public StreamSegment(Stream stream, long offset, int length, bool leaveOpen)
			: base(offset, length)
		{
			Validate.ParamNotNull(stream, "stream");
			_stream = stream;
			_leaveOpen = leaveOpen;
		}

		protected override Segment CreateSubSegmentInternal(long subOffset, int subLength)
		{
			this.NotDisposed();
			return new StreamSegment(_stream, subOffset, subLength, true);
		}

		public override void WriteTo(Stream output, byte[] buffer)
		{
			this.NotDisposed();
			var position = Offset;
			var lengthToRead = Length;
			while (lengthToRead > 0 && !_cancelWriteTo)
			{
				var actualLength = CopyFromOffset(position, buffer, 0, Math.Min(buffer.Length, lengthToRead));
				if (actualLength <= 0)
				{
					throw new EndOfStreamException();
				}
				output.Write(buffer, 0, actualLength);
				RaiseBufferWriteEvent(CopyEventArgs.CopyType.BufferWrite, Length, actualLength);
				position += actualLength;
				lengthToRead -= actualLength;
			}
		}

		public override bool CancelWriteTo()
		{
			_cancelWriteTo = true;
			return true;
		}

		public override int CopyFromOffset(long srcOffset, byte[] destBuffer, long destOffset, long destCount)
		{
			this.NotDisposed();
			Validate.ParamOffsetAndLength(destBuffer, destOffset, destCount, "destBuffer", "destOffset", "destCount");
			lock (_stream)
			{
				_stream.Seek(srcOffset, SeekOrigin.Begin);
				var total = 0;
				while (total < destCount)
				{
					var read = _stream.Read(destBuffer, checked((int)destOffset + total), checked((int)destCount - total));
					if (read <= 0)
					{
						break;
					}
					total += read;
				}
				return total;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !_leaveOpen)
			{
				_stream.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
