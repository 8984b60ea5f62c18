/*
 * Throttles nothing: Touch, WaitToStabilize and Dispose all return at once, so a caller waiting to
 * stabilize never blocks here.
 */
using System;

namespace CalneVio.Services.Tasks.Runner
{
    public class NullThrottler : IThrottler, IDisposable
    {
        #region IThrottler Members

        public void Touch()
        {
        }

        public void WaitToStabilize()
        {
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}
