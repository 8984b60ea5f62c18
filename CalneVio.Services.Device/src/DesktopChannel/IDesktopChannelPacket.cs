namespace CalneVio.Services.Device.DesktopChannel
{
    /// <summary>
    /// The interface for the IDesktopChannelPacket. Represents a packet of data from the GallaVia device.
    /// </summary>
    public interface IDesktopChannelPacket
    {
        /// <summary>
        /// Gets the type of the packet.
        /// </summary>
        PacketType Type { get; }

        /// <summary>
        /// Gets the length of the packet.
        /// </summary>
        uint Length { get; }

        /// <summary>
        /// Gets the data of the packet.
        /// </summary>
        byte[] Data { get; }

        /// <summary>
        /// Gets the packet reply.
        /// </summary>
        ushort Reply { get; }

        /// <summary>
        /// Gets a value indicating whether the packet is complete.
        /// </summary>
        bool IsComplete { get; }

        /// <summary>
        /// Gets the offset.
        /// </summary>
        uint Offset { get; }

        /// <summary>
        /// Copies the packet contents into the data buffer passed as a parameter.
        /// </summary>
        /// <param name="data">the data buffer to copy the packet into</param>
        /// <param name="length">the number of bytes to copy</param>
        /// <returns>a desktop channel result code</returns>
        uint ReadData(ref byte[] data, uint length);

        /// <summary>
        /// Seek through the packet.
        /// </summary>
        /// <param name="position">the number of bytes to seek from the position determined by from_beginning</param>
        /// <param name="from_beginning">whether the seek should start from the beginning of the packet or from the offset</param>
        /// <returns>a desktop channel result code</returns>
        uint Seek(uint position, bool from_beginning);

        /// <summary>
        /// Resets the packet.
        /// </summary>
        void Reset();
    }

    /// <summary>
    /// Packet types.
    /// </summary>
    public enum PacketType
    {
        /// <summary>
        /// The numbers are explicit here because a packet type is compared by value. Data is zero,
        /// so an uninitialised PacketType reads as Data.
        /// </summary>
        Data = 0,
        /// <summary>
        /// A Reply packet carries its answer in IDesktopChannelPacket.Reply, which is a ushort, the
        /// same type that IDesktopChannel.SendReply sends.
        /// </summary>
        Reply = 1,
        // Names the callers use.
        eApplication = Data
    }
}
