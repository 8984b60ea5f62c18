namespace CalneVio.Services.Device.DesktopChannel
{
    /// <summary>
    /// The interface for the DesktopChannelEventHandler.
    /// </summary>
    public interface IDesktopChannelEventHandler
    {
        /// <summary>
        /// Called when data is received.
        /// </summary>
        void OnData();

        /// <summary>
        /// Called when the desktop is disconnected.
        /// </summary>
        void OnDisconnected();
    }
}
