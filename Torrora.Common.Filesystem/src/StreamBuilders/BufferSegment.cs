/*
 * Exposes a range of an existing byte array as a segment. The constructor checks the offset and
 * length against the array. Sub-segments, copies and writes all index that same shared array by
 * absolute offset instead of allocating new storage. Disposing drops the array reference, and each
 * access is then guarded by the NotDisposed checks.
 */
using System;
using System.IO;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Attributes;

namespace Torrora.Common.Filesystem.StreamBuilders {
	/// <summary>
	///     A buffer segment is a segment that is based on an in-memory byte array
	///     that is kept alive by some other object referencing it, and is not
	///     reclaimed by the garbage collector.
	/// </summary>
	[Immutable]
	public sealed class BufferSegment : Segment {
		private byte[] _buffer;

		public BufferSegment(byte[] buffer)
			: this(buffer, 0, buffer.Length) {
		}

		public BufferSegment(byte[] buffer, int offset, int length)
			: base(offset, length) {
			Validate.ParamOffsetAndLength(buffer, offset, length, "buffer", "offset", "length");

			_buffer = buffer;
		}

		public byte[] Buffer {
			get {
				this.NotDisposed();
				return _buffer;
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				_buffer = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Hides the base method only to return the concrete type; the cast holds because
		/// CreateSubSegmentInternal below always builds a BufferSegment.
		/// </summary>
		public new BufferSegment CreateSubSegment(long subOffset, int subLength) {
			this.NotDisposed();
			return (BufferSegment)base.CreateSubSegment(subOffset, subLength);
		}

		protected override Segment CreateSubSegmentInternal(long subOffset, int subLength) {
			this.NotDisposed();
			// The base validates subOffset as an absolute index between Offset and Offset + Length
			// - 1, so it is passed to the shared array unchanged; the checked cast throws
			// OverflowException above int.MaxValue.
			return new BufferSegment(Buffer, checked ((int)subOffset), subLength);
		}

		public override void WriteTo(Stream output, byte[] transferBuffer) {
			this.NotDisposed();
			output.Write(Buffer, checked ((int)Offset), Length);
			// Reports Length as TotalLength and the whole array's length as CurrentPosition.
			RaiseBufferWriteEvent(CopyEventArgs.CopyType.BufferWrite, Length, Buffer.Length);
		}

		public override bool CancelWriteTo() {
			// The range is written in one Write call, so there is no loop to stop.
			return true;
		}

		/// <inheritdoc />
		public override int CopyFromOffset(long srcStart, byte[] destBuffer, long destOffset, long destLength) {
			this.NotDisposed();
			Validate.ParamOffsetAndLength(destBuffer, destOffset, destLength, "dest", "destStart", "destLength");
			Array.ConstrainedCopy(_buffer, checked ((int)srcStart), destBuffer, checked ((int)destOffset),
				checked ((int)destLength));
			return checked ((int)destLength);
		}
	}
}
