using System;
using System.Collections.Generic;
using System.IO;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Logging;

namespace Torrora.Common.Filesystem.StreamBuilders
{
	/// <summary>
	/// Builds a logical stream from ordered segments; dispose it to release them.
	/// </summary>
	public interface IStreamBuilder : IDisposable
	{
		event EventHandler<CopyEventArgs> StreamBuilderCopyProgress;

		/// <summary>
		/// Sum of all segment lengths.
		/// </summary>
		long TotalLength { get; }

		bool HasSizeError { get; }

		IList<Segment> Segments { get; }

		void AddSegment(Segment segment);
		/// <summary>
		/// Places insertSegment at an offset inside existingSegment.
		/// </summary>
		void InsertSegmentInto(Segment insertSegment, Segment existingSegment, int insertOffsetInExisting);


		void RemoveSegment(Segment segment);

		/// <summary>
		/// Removes removeLength bytes starting at offset within the segment.
		/// </summary>
		void RemoveSegment(Segment segment, int offset, int removeLength);

		void ReplaceSegment(Segment segment, int offset, int removeLength, Segment replacementSegment);

		/// <summary>
		/// Uses only replacementLength bytes from replacementOffset in the replacement.
		/// </summary>
		void ReplaceSegment(Segment segment, int offset, int removeLength, Segment replacementSegment, long replacementOffset, int replacementLength);

		/// <summary>
		/// Copies all of the stream builder segments to the supplied output stream.
		/// </summary>
		/// <param name="output">The output stream to copy all of the segments to.</param>
		/// <param name="buffer">Buffer to use for copying the data in bytes.</param>
		void CopyTo(Stream output, byte[] buffer);

		/// <summary>
		/// Copies all of the stream builder segments to the supplied output stream.
		/// </summary>
		/// <param name="output">The output stream to copy all of the segments to.</param>
		void CopyTo(Stream output);
		void ClearSegments();
		/// <summary>
		/// Returns whether a running CopyTo was asked to stop.
		/// </summary>
		bool CancelCopyTo();

		/// <summary>
		/// Gives the segments as one readable stream.
		/// </summary>
		Stream ToStream();
	}
}
