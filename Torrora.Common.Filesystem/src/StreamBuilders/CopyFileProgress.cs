using System;
using System.Diagnostics;

namespace Torrora.Common.Filesystem.StreamBuilders
{
    /// <summary>
    /// Progress and cancellation of one file copy (Win32FileSystem.CopyFileEx); the media transport's
    /// CopyCommandEx listens to CopyProgress and cancels through Cancel.
    /// </summary>
    public class CopyFileProgress
    {
        private readonly Stopwatch _watch = new Stopwatch();

        public CopyFileProgress(string friendlyName)
        {
            FriendlyName = friendlyName;
        }

        public event EventHandler<CopyEventArgs> CopyProgress;

        public string FriendlyName { get; private set; }

        public bool IsCancelled { get; private set; }

        public void Cancel()
        {
            IsCancelled = true;
        }

        /// <summary>
        /// Records that bytesWritten more bytes were written (for the write time estimate) and
        /// raises CopyProgress.
        /// </summary>
        internal void Report(long currentPosition, long totalLength, long bytesWritten)
        {
            CopyEventArgs.RecentWriteTimes.Record(bytesWritten, _watch.Elapsed);
            _watch.Restart();
            var handler = CopyProgress;
            if (handler != null)
            {
                handler(this, new CopyEventArgs
                {
                    CurrentPosition = currentPosition,
                    TotalLength = totalLength,
                    CopyState = CopyEventArgs.CopyType.FileWrite,
                    FilePath = FriendlyName,
                    EstimatedRemainingWriteTime = CopyEventArgs.RecentWriteTimes.GetRemainingFileWriteTime(currentPosition, totalLength)
                });
            }
        }

        internal void Start()
        {
            _watch.Restart();
        }
    }

    /// <summary>
    /// The recent write speed over all copies, from which the time left for a copy is estimated.
    /// </summary>
    public class WriteTimes
    {
        private readonly object _lock = new object();
        private double _bytesPerMillisecond;

        public void Record(long bytes, TimeSpan elapsed)
        {
            if (bytes <= 0 || elapsed.TotalMilliseconds <= 0)
            {
                return;
            }
            lock (_lock)
            {
                double rate = bytes / elapsed.TotalMilliseconds;
                // Recent writes count most: each new rate moves the estimate half way.
                _bytesPerMillisecond = _bytesPerMillisecond == 0 ? rate : (_bytesPerMillisecond + rate) / 2;
            }
        }

        /// <summary>
        /// Milliseconds left to write the rest of the file at the recent speed; 0 while no speed is known.
        /// </summary>
        public long GetRemainingFileWriteTime(long currentPosition, long totalLength)
        {
            lock (_lock)
            {
                if (_bytesPerMillisecond <= 0 || totalLength <= currentPosition)
                {
                    return 0;
                }
                return (long)((totalLength - currentPosition) / _bytesPerMillisecond);
            }
        }
    }
}
