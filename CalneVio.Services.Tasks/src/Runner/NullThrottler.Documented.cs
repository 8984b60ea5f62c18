namespace CalneVio.Services.Tasks.Runner
{
    /// <summary>
    /// A non-functional <see cref="IThrottler"/>.
    /// </summary>
    public class NullThrottler : IThrottler
    {
        /// <summary>
        /// Required by interface, doesn't do anything.
        /// </summary>
        public void Touch()
        {
        }

        /// <summary>
        /// Always returns immediately.
        /// </summary>
        public void WaitToStabilize()
        {
        }

        /// <summary>
        /// Required by interface.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
