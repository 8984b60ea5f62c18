using System;
using System.IO;
using System.Runtime.CompilerServices;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Attributes;
using Torrora.Common.Utilities.Events;

namespace Torrora.Common.Filesystem.StreamBuilders {
	/// <summary>
	///     Base class for concrete segment classes.
	/// </summary>
	/// <remarks>
	///     <para>
	///         A segment is a specified range of values from some other arbitrary source.
	///     </para>
	///     <para>
	///         This class provides some basic implementation and common properties
	///         that all concrete segment implementations use.
	///     </para>
	/// </remarks>
	[Immutable]
	public abstract class Segment : DisposableBase {
		private readonly int _length;
		private readonly long _offset;
		protected Segment _parent;

		private EventHandler<CopyEventArgs> _segmentWriteProgress;

		/// <summary>
		///     Initialize the segment offset and length.
		/// </summary>
		/// <param name="offset">Offset of the first byte of the segment.</param>
		/// <param name="length">Length of the segment.</param>
		protected Segment(long offset, int length) {
			// Offset and length are both non-negative, and Offset + Length never exceeds
			// long.MaxValue, so the end offset can be computed without overflow.
			Validate.ParamWithinRange(offset, 0L, long.MaxValue, "offset");
			Validate.ParamWithinRange(length, 0L, int.MaxValue, "length");
			Validate.ParamWithinRange(length, 0L, long.MaxValue - offset, "length");

			_offset = offset;
			_length = length;
		}

		/// <summary>
		///     Offset of the first byte of the segment, relative to the start of
		///     the base location storage.
		/// </summary>
		public long Offset {
			get { return _offset; }
		}

		/// <summary>
		///     Length of the segment in bytes.
		/// </summary>
		public virtual int Length {
			get { return _length; }
		}

		/// <summary>
		///     Create a new sub-segment from a **disposable** segment implementation.
		/// </summary>
		/// <remarks>
		///     The created segment may not be the same concrete type as the segment
		///     this method is called on.
		/// </remarks>
		/// <param name="subOffset">Segment-relative offset for the first byte of the new sub-segment.</param>
		/// <param name="subLength">Length of the new sub-segment in bytes.</param>
		/// <returns>New segment object of the same type as this segment (where possible).</returns>
		public Segment CreateSubSegment(long subOffset, int subLength) {
			// subOffset is an absolute offset: it must fall inside this segment's range, from
			// Offset up to the last byte at Offset + Length - 1.
			Validate.ParamWithinRange(subOffset, Offset, Offset + Length - 1, "subOffset");
			// Zero-length sub-segments are rejected. For Offset 100, Length 50 and subOffset 120,
			// subLength may be 1 to 30.
			Validate.ParamWithinRange(subLength, 1L, Length - (subOffset - Offset), "subLength");

			Segment subSegment = CreateSubSegmentInternal(subOffset, subLength);
			// The parent link is set here, after the subclass builds the segment, so IsAncestorOf
			// can walk back from any sub-segment to this one.
			subSegment._parent = this;

			return subSegment;
		}

		/// <summary>
		///     Create a new sub-segment from a **disposable** segment implementation.
		/// </summary>
		/// <remarks>
		///     The created segment may not be the same concrete type as the segment
		///     this method is called on.
		/// </remarks>
		/// <param name="position">Actual offset for the first byte of the new sub-segment.</param>
		/// <param name="length">Length of the new sub-segment in bytes.</param>
		/// <returns>New segment object of the same type as this segment (where possible).</returns>
		public Segment CreateSubSegmentFromPosition(long position, int length) {
			// position counts from the start of this segment. For Offset 100, position 5 becomes
			// absolute offset 105.
			return CreateSubSegment(Offset + position, length);
		}

		/// <summary>
		///     Copy bytes from this segment to a buffer.
		/// </summary>
		/// <param name="srcPosition">The relative position of the first byte to read from.</param>
		/// <param name="destBuffer">Buffer to copy into.</param>
		/// <param name="destOffset">Offset in the buffer to start writing at.</param>
		/// <param name="destCount">Number of bytes to copy.</param>
		/// <returns>The actual number of bytes copied.</returns>
		public int CopyFromPosition(long srcPosition, byte[] destBuffer, long destOffset, long destCount) {
			return CopyFromOffset(Offset + srcPosition, destBuffer, destOffset, destCount);
		}

		/// <summary>
		///     Copies this entire segment into a buffer.
		/// </summary>
		/// <param name="destBuffer">Buffer to write to.</param>
		/// <returns>The total number of bytes copied.</returns>
		public int Copy(byte[] destBuffer) {
			// The count is the smaller of destBuffer.Length and Length, so no bytes past the
			// segment are requested.
			return Copy(destBuffer, 0, Math.Min(destBuffer.Length, Length));
		}

		/// <summary>
		///     Copies this entire segment into a buffer.
		/// </summary>
		/// <param name="destBuffer">Buffer to write to.</param>
		/// <returns>The total number of bytes copied.</returns>
		public int Copy(byte[] destBuffer, long destOffset, long destCount) {
			return CopyFromPosition(0, destBuffer, destOffset, destCount);
		}

		/// <summary>
		///     Converts the complete segment (all bytes) into a single byte array.
		/// </summary>
		public byte[] ToByteArray() {
			this.NotDisposed();

			var buffer = new byte[Length];
			Copy(buffer);
			return buffer;
		}

		/// <summary>
		///     Determines the location of a split offset relative to this file segment.
		/// </summary>
		/// <param name="splitOffset">Actual offset to check on the segment.</param>
		/// <returns>Describes whether the split point is in the middle of the buffer, or at the start or end of the buffer.</returns>
		public OffsetLocation LocationOfOffset(long splitOffset) {
			// The end offset Offset + Length is accepted and reported as End. Anything past it
			// throws.
			Validate.ParamWithinRange(splitOffset, Offset, Offset + Length, "splitOffset");

			if (splitOffset == Offset) {
				return OffsetLocation.Start;
			}
			// Because of the range check above, this branch only sees splitOffset equal to Offset
			// + Length.
			if (splitOffset >= (Offset + Length)) {
				return OffsetLocation.End;
			}
			return OffsetLocation.Middle;
		}

		/// <summary>
		///     Determines the location of a split offset relative to this file segment.
		/// </summary>
		/// <param name="position">Segment-relative offset to check.</param>
		/// <returns>Describes whether the split point is in the middle of the buffer, or at the start or end of the buffer.</returns>
		public OffsetLocation LocationOfPosition(long position) {
			return LocationOfOffset(Offset + position);
		}

		/// <summary>
		///     Get the sub-segment from the head of this segment up to, but not including, the split offset.
		/// </summary>
		/// <param name="splitOffset">Actual offset to split up to, but not including.</param>
		/// <returns>Copy of the sub-segment.</returns>
		public Segment HeadUpToOffset(long splitOffset) {
			// The split must leave at least one byte on each side, so a head of length 0 or of the
			// full Length throws. Use HeadOfLengthOrLess for those cases.
			Validate.ParamWithinRange(splitOffset, Offset + 1, Offset + Length - 1, "splitOffset");

			// This is checked even though the range check already keeps the value under Length.
			var subLength = checked ((int)(splitOffset - Offset));
			return CreateSubSegment(Offset, subLength);
		}

		/// <summary>
		///     Gets a sub-segment from the head of this segment of a specified length
		///     or less if the specified length is greater than this segment's length.
		/// </summary>
		public Segment HeadOfLengthOrLess(int headLength) {
			// The full-length case returns this instance itself, not a new sub-segment, so the
			// result is not linked as a child.
			if (headLength >= Length) {
				return this;
			}
			// The shared Empty instance is returned instead of throwing, because HeadOfLength
			// would reject a length of zero.
			if (headLength <= 0) {
				return Segment.Empty;
			}

			return HeadOfLength(headLength);
		}

		/// <summary>
		///     Gets a sub-segment from the head of this segment of a specified length.
		/// </summary>
		/// <param name="headLength">Length of the sub segment to create.</param>
		/// <returns>Copy of the sub-segment.</returns>
		public Segment HeadOfLength(int headLength) {
			return HeadUpToOffset(Offset + headLength);
		}

		/// <summary>
		///     Gets the sub-segment from the specified offset to the end of the segment, inclusive.
		/// </summary>
		/// <param name="splitOffset">Actual offset to split at, inclusive.</param>
		/// <returns>Copy of the sub-segment.</returns>
		public Segment TailFromOffset(long splitOffset) {
			// As with the head, the split must fall strictly inside the segment.
			Validate.ParamWithinRange(splitOffset, Offset + 1, Offset + Length - 1, "splitOffset");

			// For Offset 100, Length 50 and splitOffset 130, the tail holds 20 bytes starting at
			// 130.
			var subLength = checked ((int)(Offset + Length - splitOffset));
			return CreateSubSegment(splitOffset, subLength);
		}

		/// <summary>
		///     Gets a sub-segment from the tail of this segment of a specified length
		///     or less if the specified length is greater than this segment's length.
		/// </summary>
		public Segment TailOfLengthOrLess(int tailLength) {
			// The same rules apply as in HeadOfLengthOrLess: the full length returns this, and
			// zero or less returns Empty.
			if (tailLength >= Length) {
				return this;
			}
			if (tailLength <= 0) {
				return Segment.Empty;
			}

			return TailOfLength(tailLength);
		}

		/// <summary>
		///     Gets a sub-segment from the tail of this segment of a specified length.
		/// </summary>
		/// <param name="tailLength">Length of the sub-segment to create from the tail.</param>
		/// <returns>Copy of the sub-segment.</returns>
		public Segment TailOfLength(int tailLength) {
			// For Offset 100, Length 50 and tailLength 10, the split lands at 140.
			return TailFromOffset(Offset + Length - tailLength);
		}

		/// <summary>
		///     Determines if this instance of the segment is an ancestor of the specified segment.
		/// </summary>
		/// <param name="other">Segment to check.</param>
		/// <returns><see langword="true" /> if this is an ancestor of the specified segment.</returns>
		public bool IsAncestorOf(Segment other) {
			// A segment counts as its own ancestor.
			if (ReferenceEquals(this, other)) {
				return true;
			}
			// The search recurses up the other segment's parent chain, so its depth grows with the
			// nesting depth.
			if ((other._parent != null) && IsAncestorOf(other._parent)) {
				return true;
			}

			return false;
		}

		public event EventHandler<CopyEventArgs> SegmentWriteProgress {
			// Synchronized accessors lock the instance while a handler is added or removed.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _segmentWriteProgress += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _segmentWriteProgress -= value; }
		}

		public static Segment Empty {
			get { return EmptySegment.Instance; }
		}

		/// <summary>
		///     Raise a buffer write event with the specified arguments.
		/// </summary>
		/// <param name="currentFileSize">The current file's size.</param>
		/// <param name="currentCopyCompleteStatus">True, if the buffer copying from the Source is done, and False otherwise.</param>
		/// <param name="totalFileSize">The total file size.</param>
		internal void RaiseBufferWriteEvent(CopyEventArgs.CopyType currentCopyCompleteStatus, long totalFileSize,
			long currentFileSize) {
			var args = new CopyEventArgs();
			args.CopyState = currentCopyCompleteStatus;
			args.TotalLength = totalFileSize;
			args.CurrentPosition = currentFileSize;

			Eventer.Raise(this, _segmentWriteProgress, args);
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
		}

		/// <summary>
		///     Create and return a sub-segment from a **disposable** segment implementation.
		/// </summary>
		/// <param name="subOffset">Segment-relative (not actual) offset to start the sub-segment.</param>
		/// <param name="subLength">Desired length of the sub-segment.</param>
		/// <returns>Sub-segment of specified length.</returns>
		protected abstract Segment CreateSubSegmentInternal(long subOffset, int subLength);

		/// <summary>
		///     Writes the contents of the segment to the specified output stream.
		/// </summary>
		/// <remarks>
		///     Uses the supplied `buffer` temporarily to copy between the file and output streams.
		/// </remarks>
		/// <param name="output">Output stream to write to.</param>
		/// <param name="buffer">Buffer used to read from this segment's file.</param>
		public abstract void WriteTo(Stream output, byte[] buffer);

		/// <summary>
		///     Cancels the current WriteTo operation.
		/// </summary>
		/// <returns>True, if it was able to successfully cancel the operation.</returns>
		public abstract bool CancelWriteTo();

		/// <summary>
		///     Copies bytes from the segment into a provided buffer.
		/// </summary>
		/// <param name="srcOffset">Start offset (absolute) in the file of which to copy from.</param>
		/// <param name="destBuffer">Buffer to write to.</param>
		/// <param name="destOffset">Offset in the destination buffer to write to.</param>
		/// <param name="destCount">Number of bytes to copy.</param>
		/// <returns>Actual number of bytes copied.</returns>
		public abstract int CopyFromOffset(long srcOffset, byte[] destBuffer, long destOffset, long destCount);

		/// <summary>
		///     Empty segment instance.
		/// </summary>
		[Immutable]
		private sealed class EmptySegment : Segment {
			/// <summary>
			/// One shared instance has offset 0 and length 0, and all of its operations are no-ops.
			/// </summary>
			public static EmptySegment Instance = new EmptySegment();

			private EmptySegment()
				: base(0L, 0) {
			}

			protected override Segment CreateSubSegmentInternal(long subOffset, int subLength) {
				// Only a zero offset and zero length are accepted, so the instance hands back
				// itself.
				Validate.ParamIsZero(subOffset, "subOffset");
				Validate.ParamIsZero(subLength, "subLength");
				return this;
			}

			public override int CopyFromOffset(long srcOffset, byte[] destBuffer, long destOffset, long destCount) {
				Validate.ParamIsZero(srcOffset, "srcOffset");
				return 0;
			}

			public override void WriteTo(Stream output, byte[] buffer) {
			}

			public override bool CancelWriteTo() {
				return true;
			}
		}
	}
}
