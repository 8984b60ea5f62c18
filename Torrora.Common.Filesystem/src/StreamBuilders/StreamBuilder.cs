/*
 * Represents one logical byte sequence as an ordered list of Segment objects that can be appended,
 * removed, split and spliced, and writes them in list order to an output stream. ReplaceSegment is
 * the single editing routine: InsertSegmentInto and the ranged RemoveSegment call it with a
 * zero-length removal or a null replacement. CopyTo forwards each segment's progress to
 * StreamBuilderCopyProgress, and CancelCopyTo can stop the copy between or inside segments.
 * Disposing disposes every listed segment and then tries to delete the registered temporary files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;

namespace Torrora.Common.Filesystem.StreamBuilders
{
    public class StreamBuilder : DisposableBase, IStreamBuilder
    {
        /// <summary>
        /// Order is the byte order of the built stream; most public members check disposal before
        /// touching it.
        /// </summary>
        private readonly List<Segment> _segments;
        public event EventHandler<CopyEventArgs> StreamBuilderCopyProgress;
        /// <summary>
        /// The segment being written by CopyTo, kept so that CancelCopyTo can interrupt its write.
        /// </summary>
        private Segment _currentSegment;
        private bool _cancelCopyTo;
        /// <summary>
        /// Files deleted on Dispose, filled through AddTemporaryFilePath regardless of which
        /// segments read them.
        /// </summary>
        private List<IFilePath> _temporaryFilePaths = new List<IFilePath>(); 

        public StreamBuilder()
        {
            _segments = new List<Segment>();
        }

        public long TotalLength
        {
            get
            {
                Validate.NotDisposed(this);

                var length = 0L;
                foreach (var seg in _segments)
                {
                    // A checked sum, so a total above long.MaxValue throws OverflowException
                    // instead of wrapping negative.
                    length = checked(length + seg.Length);
                }

                return length;
            }
        }

        public bool HasSizeError { get; set; }
        public string FriendlyName { get; set; }

        public IList<Segment> Segments
        {
            get
            {
                Validate.NotDisposed(this);
                // A new read-only wrapper on each call, so callers edit the list only through the
                // methods below.
                return new ReadOnlyList<Segment>(_segments);
            }
        }

        public void AddSegment(Segment segment)
        {
            Validate.NotDisposed(this);
            Validate.ParamNotNull(segment, "segment");

            // Contains uses the list's equality, so adding a segment equal to one already listed
            // throws NotSupportedException.
            if (_segments.Contains(segment))
            {
                throw new NotSupportedException();
            }

            _segments.Add(segment);
        }

        public void InsertSegmentInto(Segment insertSegment, Segment existingSegment, int insertOffsetInExisting)
        {
            Validate.NotDisposed(this);
            Validate.ParamNotNull(insertSegment, "insertSegment");

            // A removal length of zero makes ReplaceSegment split existingSegment at
            // insertOffsetInExisting and put insertSegment between the two parts.
            this.ReplaceSegment(
                existingSegment,
                insertOffsetInExisting,
                0,
                insertSegment,
                insertSegment.Offset,
                insertSegment.Length);
        }

        public void RemoveSegment(Segment segment)
        {
            Validate.NotDisposed(this);
            Validate.ParamNotNull(segment, "segment");

            var foundSeg = false;

            // Every entry equal to segment is removed; i-- keeps the loop from skipping the
            // element that slides into the freed slot.
            for (var i = 0; i < _segments.Count; i++)
            {
                var s = this._segments[i];
                if (s == segment)
                {
                    _segments.RemoveAt(i);
                    foundSeg = true;
                    i--;
                }
            }

            // A segment not present in the list is reported as ArgumentOutOfRangeException rather
            // than ignored.
            if (foundSeg == false)
            {
                throw new ArgumentOutOfRangeException("segment");
            }
        }

        public void AddTemporaryFilePath(IFilePath filePath)
        {
            // Unlike the other members this does not check disposal; the path is only acted on in
            // Dispose.
            _temporaryFilePaths.Add(filePath);
        }

        public void RemoveSegment(Segment segment, int offset, int removeLength)
        {
            Validate.NotDisposed(this);
            // Only a positive length is accepted here, so this overload always removes at least
            // one byte.
            Validate.ParamWithinRange((long)removeLength, 1L, (long)int.MaxValue, "removeLength");

            // A null replacement means ReplaceSegment only cuts the range and inserts nothing.
            this.ReplaceSegment(segment, offset, removeLength, null, 0L, 0);
        }

        public void ReplaceSegment(Segment segment, int offset, int removeLength, Segment replacementSegment)
        {
            Validate.NotDisposed(this);
            Validate.ParamNotNull(replacementSegment, "replacementSegment");

            this.ReplaceSegment(
                segment, 
                offset, 
                removeLength, 
                replacementSegment, 
                replacementSegment.Offset, 
                replacementSegment.Length);
        }

        /// <param name="replacementSegment">If null, then nothing is added</param>
        public void ReplaceSegment(
            Segment segment,
            int offset,
            int removeLength,
            Segment replacementSegment,
            long replacementOffset,
            int replacementLength)
        {
            Validate.NotDisposed(this);
            // offset is in the same coordinates as segment.Offset, and FindSegmentIndex rejects a
            // range that leaves the segment, so a removal never spans two segments.
            int overwriteStartIndex = this.FindSegmentIndex(segment, offset, removeLength);
            if (overwriteStartIndex < 0)
            {
                throw new ArgumentOutOfRangeException("segment");
            }

            // By default the replacement goes right after the edited segment; the Start case below
            // moves it to the segment's own slot.
            var insertIndex = overwriteStartIndex + 1;

            var existingSegment = this._segments[overwriteStartIndex];
            if (existingSegment != segment)
            {
                throw new InvalidOperationException();
            }

            // Example: segment Offset 100, Length 50, offset 120, removeLength 10 gives removeEnd
            // 130; if 120 falls in the Middle case the slot becomes the head up to 120, the tail
            // from 130 is inserted after it, and the replacement lands between them.
            var removeEnd = offset + removeLength;

            OffsetLocation startLocation = existingSegment.LocationOfOffset(offset);
            switch (startLocation)
            {
                case OffsetLocation.Start:
                    // Cutting from the first byte: the replacement is inserted before whatever
                    // remains of the segment, keeping byte order.
                    insertIndex = overwriteStartIndex;
                    OffsetLocation endLocation = existingSegment.LocationOfOffset(removeEnd);
                    switch (endLocation)
                    {
                        case OffsetLocation.Start:
                            break;
                        case OffsetLocation.Middle:
                            var endSegmentAfterCut = existingSegment.TailFromOffset(removeEnd);
                            this._segments[overwriteStartIndex] = endSegmentAfterCut;
                            break;
                        case OffsetLocation.End:
                            // The whole segment was removed; the replacement, if any, takes over
                            // its index.
                            this._segments.RemoveAt(overwriteStartIndex);
                            break;
                        default:
                            throw new InvalidOperationException();
                    }
                    break;
                case OffsetLocation.Middle:
                    var headOfStartSegment = existingSegment.HeadUpToOffset(offset);
                    this._segments[overwriteStartIndex] = headOfStartSegment;

                    var tailOfStartSegment = existingSegment.TailFromOffset(offset);
                    var endSegmentLocation = tailOfStartSegment.LocationOfOffset(removeEnd);
                    switch (endSegmentLocation)
                    {
                        case OffsetLocation.Start:
                            // With removeEnd equal to offset nothing is cut, so the whole tail is
                            // put back; this is the pure insert path.
                            this._segments.Insert(insertIndex, tailOfStartSegment);
                            break;
                        case OffsetLocation.Middle:
                            var endSegmentAfterCut = tailOfStartSegment.TailFromOffset(removeEnd);
                            this._segments.Insert(insertIndex, endSegmentAfterCut);
                            break;
                        case OffsetLocation.End:
                            // Nothing to do
                            break;
                        default:
                            throw new InvalidOperationException();
                    }
                    break;
                case OffsetLocation.End:
                    // Nothing to do
                    break;
                default:
                    throw new InvalidOperationException();
            }

            // A null replacement or a zero length adds nothing, leaving a plain removal.
            if (replacementSegment != null && replacementLength > 0)
            {
                var insertSeg = replacementSegment;
                // Only when the requested range differs from the whole replacement is a
                // sub-segment created; otherwise the same object is inserted.
                if (replacementOffset != replacementSegment.Offset || replacementLength != replacementSegment.Length)
                {
                    insertSeg = replacementSegment.CreateSubSegment(replacementOffset, replacementLength);
                }

                this._segments.Insert(insertIndex, insertSeg);
            }
        }


        private int FindSegmentIndex(Segment segment, int offset, int length)
        {
            Validate.ParamNotNull(segment, "segment");

            var overwriteStartIndex = -1;
            // Both bounds are checked before the search, so a bad range throws even when the
            // segment is not in the list.
            if (offset < segment.Offset)
            {
                throw new ArgumentOutOfRangeException("offset");
            }

            if (offset + length > segment.Offset + segment.Length)
            {
                throw new ArgumentOutOfRangeException("offset");
            }

            for (var i = 0; i < this._segments.Count; i++)
            {
                if (this._segments[i] == segment)
                {
                    overwriteStartIndex = i;
                    break;
                }
            }

            // -1 when the segment is not listed; ReplaceSegment turns that into
            // ArgumentOutOfRangeException.
            return overwriteStartIndex;
        }

       
        public void CopyTo(Stream output, byte[] buffer)
        {
            Validate.NotDisposed(this);

            foreach (var seg in this._segments)
            {
                // Cancellation is checked before each segment; a cancelled copy returns without
                // the final FileWrite event.
                if (_cancelCopyTo)
                {
                    seg.SegmentWriteProgress -= RaiseCopyEvents;
                    return;
                }
                // Subscribed only while this segment is written, so its progress reports reach
                // StreamBuilderCopyProgress just during its own write.
                seg.SegmentWriteProgress += RaiseCopyEvents;
                _currentSegment = seg;
                seg.WriteTo(output, buffer);
                // The caller's buffer is zeroed after each segment, so its contents are not
                // meaningful once CopyTo returns.
                Array.Clear(buffer, 0, buffer.Length);
                RaiseCopyEvents(this,
                    CreateCopyEventArgs(CopyEventArgs.CopyType.SegmentWrite, seg.Length));
                seg.SegmentWriteProgress -= RaiseCopyEvents;
            }
            // output.Length is only read from a seekable output stream; otherwise the total
            // segment length is reported.
            RaiseCopyEvents(this, CreateCopyEventArgs(CopyEventArgs.CopyType.FileWrite, output.CanSeek ? output.Length : TotalLength));
        }

        public void CopyTo(Stream output)
        {
            Validate.NotDisposed(this);

            // The buffer is allocated per call; callers copying repeatedly can pass their own to
            // the other overload.
            var buffer = new byte[1024*1024]; // 1 MB
            CopyTo(output, buffer);
        }

        public bool CancelCopyTo()
        {
            // Setting the flag stops CopyTo before the next segment, and CancelWriteTo interrupts
            // the segment being written now.
            _cancelCopyTo = true;
            if (_currentSegment != null)
            { 
               _currentSegment.CancelWriteTo();
            }
            return _cancelCopyTo = true;
        }

       

        public void ClearSegments()
        {
            Validate.NotDisposed(this);
            _segments.Clear();
        }

        public Stream ToStream()
        {
            Validate.NotDisposed(this);

            // Each call returns a new wrapper over this builder.
            var stream = new StreamWrapper(this);

            return stream;
        }

        private CopyEventArgs CreateCopyEventArgs(CopyEventArgs.CopyType copyType, long fileSize)
        {
            return new CopyEventArgs
            {
                CopyState = copyType,
                TotalLength = fileSize
            };
        }

        private void RaiseCopyEvents(object e, CopyEventArgs copyEventArgs)
        {
            // Every event, including forwarded segment progress, is stamped with FriendlyName
            // before it is raised.
            copyEventArgs.FilePath = FriendlyName;
            this.Raise(StreamBuilderCopyProgress, copyEventArgs);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Temporary files are deleted after the segments that read them are disposed;
                // TryDelete leaves failures unreported.
                foreach (var seg in _segments)
                {
                    seg.Dispose();
                }
                foreach (var tempFile in _temporaryFilePaths)
                {
                    tempFile.TryDelete();
                }
            }

            base.Dispose(disposing);
        }
    }
}
