using System.Diagnostics;
using System.Threading;

namespace Videos
{
    /// <summary>
    /// Paces VideoTranscoder.Transcode's progress polling and estimates the seconds left from the time spent so
    /// far and the share of the duration done.
    /// </summary>
    internal class TranscodeProgressHelper
    {
        private const int PollIntervalInMilliseconds = 500;
        private readonly Stopwatch _elapsed = new Stopwatch();
        private long _durationInMilliseconds;

        public void Initialize(long durationInMilliseconds)
        {
            _durationInMilliseconds = durationInMilliseconds;
            _elapsed.Restart();
        }

        public int GetSecondsRemaining(long currentPositionInMilliseconds)
        {
            if (currentPositionInMilliseconds <= 0 || _durationInMilliseconds <= 0)
            {
                return -1;
            }

            long left = _durationInMilliseconds - currentPositionInMilliseconds;
            if (left <= 0)
            {
                return 0;
            }

            return (int)(_elapsed.Elapsed.TotalSeconds * left / currentPositionInMilliseconds);
        }

        public void Sleep()
        {
            Thread.Sleep(PollIntervalInMilliseconds);
        }
    }
}
