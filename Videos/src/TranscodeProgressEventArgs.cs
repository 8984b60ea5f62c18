using System;

namespace Videos
{
    /// <summary>
    /// Progress of a running transcode, raised by VideoTranscoder.Transcode: the position and the duration in
    /// milliseconds and the seconds left.
    /// </summary>
    public class TranscodeProgressEventArgs : EventArgs
    {
        public TranscodeProgressEventArgs(long current, long total, int timeRemaining)
        {
            Current = current;
            Total = total;
            TimeRemaining = timeRemaining;
        }

        public long Current { get; private set; }

        public long Total { get; private set; }

        public int TimeRemaining { get; private set; }
    }
}
