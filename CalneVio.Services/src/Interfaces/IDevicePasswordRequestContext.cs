namespace CalneVio.Services.Interfaces
{
    /**
     * Indicates the context for a device password request
     */
    public interface IDevicePasswordRequestContext
    {
        /// <summary>
        /// Check this before acting on a request; a request can become invalid, for example after
        /// Cancel on an unlock request.
        /// </summary>
        bool RequestValid { get; }
    }
}
