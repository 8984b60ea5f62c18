using System;

namespace CalneVio.Services.Tasks.Runner
{
    /// <summary>
    /// Provides a generic interface for waiting until activity stabilizes or stops.
    /// </summary>
    public interface IThrottler : IDisposable
    {
        /// <summary>
        /// Starts or continues the stabilization period.
        /// </summary>
        void Touch();

        /// <summary>
        /// Waits until a stabilization event is signaled.
        /// </summary>
        void WaitToStabilize();
    }
}
