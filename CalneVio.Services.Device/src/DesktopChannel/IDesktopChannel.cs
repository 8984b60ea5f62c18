namespace CalneVio.Services.Device.DesktopChannel
{
    /// <summary>
    /// The interface for the DesktopChannel.
    /// Provides access to services over an communications channel.
    /// </summary>
    public interface IDesktopChannel
    {
        /// <summary>
        /// Gets a value indicating whether the desktop channel is connected.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Gets the protocol id.
        /// </summary>
        /// <param name="protocol">the protocol</param>
        /// <param name="id">the id</param>
        /// <returns>a service result code indicating success or the type of failure</returns>
        uint GetProtocolId(string protocol, ref byte id);

        /// <summary>
        /// Sends the specified protocol.
        /// </summary>
        /// <param name="protocol">the protocol</param>
        /// <param name="data">the data</param>
        /// <returns>a service result code indicating success or the type of failure</returns>
        uint Send(byte protocol, byte[] data);

        /// <summary>
        /// Receives the specified packet.
        /// </summary>
        /// <param name="packet">the packet</param>
        /// <returns>a service result code indicating success or the type of failure</returns>
        uint Receive(ref IDesktopChannelPacket packet);

        /// <summary>
        /// Sends the reply.
        /// </summary>
        /// <param name="reply">the reply</param>
        /// <returns>a service result code indicating success or the type of failure</returns>
        uint SendReply(ushort reply);

        /// <summary>
        /// Core application version.
        /// </summary>
        /// <param name="version">the version</param>
        /// <returns>a service result code indicating success or the type of failure</returns>
        uint CoreApplicationVersion(ref ushort version);
    }
}
