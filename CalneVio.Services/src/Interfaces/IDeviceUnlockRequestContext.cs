namespace CalneVio.Services.Interfaces
{
    /**
     * Indicates the context for device unlock request
     */
    public interface IDeviceUnlockRequestContext : IDevicePasswordRequestContext
    {
        /**
         * This function may be called to cancel the on device unlock password request.
         */
        void Cancel();
    }
}
