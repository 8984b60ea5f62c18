/*
 * Copies a StreamBuilder or a plain Stream into an output stream through one buffer supplied at
 * construction. A lock serializes buffer use, so concurrent copies on one instance run one at a
 * time. Cancel sets a flag checked between chunks and forwards to the current StreamBuilder's
 * CancelCopyTo; the flag stays set until ClearCancel. Disposing also disposes the last
 * StreamBuilder used as input.
 */
using System;
using System.IO;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem.StreamBuilders
{
    public sealed class StreamCopier : DisposableBase
    {
        private bool _isCanceled;
        private readonly byte[] _buffer;
        /// <summary>
        /// The last builder copied from; Cancel interrupts it and Dispose disposes it.
        /// </summary>
        private IStreamBuilder _currentInputStream;
        readonly object _bufferLock = new object();

        public StreamCopier(byte[] buffer)
        {
            Validate.ParamNotNull(buffer, "buffer");
            // A zero-length buffer is rejected because CopyStream would then read nothing and stop
            // at once.
            Validate.ParamNotZero(buffer.Length, "buffer.Length");

            this._buffer = buffer;
        }

        /// <summary>
        /// A copier that is cancelled together with the token source (Torrora.Media.Transport CopyCommandEx).
        /// </summary>
        public StreamCopier(byte[] buffer, System.Threading.CancellationTokenSource cancelTokenSource)
            : this(buffer)
        {
            // CancellationToken.Register also runs Cancel immediately if the token is already
            // cancelled.
            cancelTokenSource.Token.Register(Cancel);
        }

        public void Copy(IStreamBuilder input, Stream output)
        {
            Validate.NotDisposed(this);

            // A cancelled copier returns silently here, whereas CopyStream throws
            // ThreadCancelledException.
            if (_isCanceled)
            {
                return;
            }

            lock (_bufferLock)
            {
                _currentInputStream = input;
                input.CopyTo(output, this._buffer);
            }
        }

        public void CopyStream(Stream input, Stream output)
        {
            SetCurrentInputStream(input);
            // -1 as start position means reading continues from the input's current position.
            CopyStream(input, output, -1L, long.MaxValue);
        }

        public void CopyStream(Stream input, Stream output, long startPosition)
        {
            SetCurrentInputStream(input);
            CopyStream(input, output, startPosition, long.MaxValue);
        }

        public void CopyStream(Stream input, Stream output, long startPosition, long maxLength)
        {
            Validate.NotDisposed(this);
            SetCurrentInputStream(input);
            long bytesLeft = maxLength;
            if (_isCanceled)
            {
                throw new ThreadCancelledException();
            }

            // Only a non-negative start that differs from the current position causes a seek.
            if (startPosition >= 0 && startPosition != input.Position)
            {
                input.Seek(startPosition, SeekOrigin.Begin);
            }

            var eof = false;
            while (eof == false)
            {
                if (_isCanceled || this.IsDisposed)
                {
                    // Normally, a break would happen, but a cancellation has been requested,
                    // so its safe to throw an exception here without corrupting the output data.
                    throw new ThreadCancelledException();
                }

                // Cancel does not take this lock, so it can set the flag while a chunk is being
                // copied; the flag is seen before the next chunk.
                lock (this._bufferLock)
                {
                    // Read just enough to fill the buffer or read the remaining 
                    // bytes that need to be written

                    var bytesToRead =
                        (int) Math.Min(bytesLeft, this._buffer.Length);
                    // Example: buffer 4096, maxLength 10000 reads 4096, 4096 and 1808 bytes; then
                    // bytesToRead is 0, numberRead stays 0 and the loop ends.
                    var numberRead = 0;
                    if (bytesToRead > 0)
                    {
                        numberRead = input.Read(this._buffer, 0, bytesToRead);
                    }

                    if (numberRead > 0)
                    {
                        output.Write(this._buffer, 0, numberRead);
                        bytesLeft -= numberRead;
                    }
                    else
                    {
                        eof = true;
                    }
                }
            }
        }

        public void SetCurrentInputStream(Stream input)
        {
            if (typeof(IStreamBuilder).IsAssignableFrom(input.GetType()))
            {
                _currentInputStream = (IStreamBuilder)input;
            }
        }

        public void ClearCancel()
        {
            // Needed before reusing a cancelled copier; otherwise Copy returns and CopyStream
            // throws on every call.
            _isCanceled = false;
        }

        public void Cancel()
        {
            _isCanceled = true;
            if (_currentInputStream != null)
            {
                _currentInputStream.CancelCopyTo();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Ownership of the last input builder passes to the copier, which disposes it.
                if (_currentInputStream != null)
                {
                    _currentInputStream.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
