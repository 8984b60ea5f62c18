/*
 * Gives one service raw access to a device's desktop channel and wraps the packets it receives.
 * DesktopChannelImpl borrows the native channel connection from its device, registering itself as
 * both the owning service and the notification handler. The device then forwards data and
 * disconnect notifications to it, and it passes them on to its event handler. Each send or receive
 * call validates the service before using the native connection. Received packets are wrapped in
 * IDesktopChannelPacketImpl, which owns the native packet and reads, seeks and reports progress
 * through it.
 */
using System;
using desktop_device_connection;
using NativeDevice;

namespace CalneVio.Services.Device.DesktopChannel
{
    /// <summary>
    /// The raw desktop channel over the device's shared desktop-channel connection
    /// (IDesktopChannelConnection); the device's data and disconnect calls reach the event handler.
    /// </summary>
    internal unsafe partial class DesktopChannelImpl : IDesktopChannelNotify.Calls
    {
        internal void Connect()
        {
            // Validation runs before the device is asked, so an invalid service fails before any
            // native connection is opened.
            ValidateService();

            if (m_connection == null)
            {
                // Asking only when no connection is held makes Connect repeatable. The device
                // throws when another service already holds the channel.
                m_connection = m_device.RequestDesktopChannelInterface(this, this);
            }
        }

        public virtual void Disconnect()
        {
            if (m_connection != null)
            {
                // The field is cleared before the device gets the channel back, so IsConnected
                // reads false from then on.
                m_connection = null;
                m_device.ReleaseDesktopChannelInterface(this);
            }
        }

        public virtual bool IsConnected
        {
            // With no borrowed connection the answer is false without a native call.
            get { return m_connection != null && m_connection->IsConnected(); }
        }

        private desktop_device_connection.IDesktopChannelConnection* Connection
        {
            get
            {
                ValidateService();
                return GetRawChannelConnection();
            }
        }

        public virtual uint GetProtocolId(string protocol, ref byte id)
        {
            // The native call writes into a local byte, which is then copied to id. id is set even
            // when result reports a failure.
            byte value = 0;
            uint result = Connection->GetProtocolId(protocol, &value);
            id = value;
            return result;
        }

        public virtual uint Send(byte protocol, byte[] data)
        {
            return Connection->Send(protocol, data);
        }

        public virtual uint Receive(ref IDesktopChannelPacket packet)
        {
            desktop_device_connection.IDesktopChannelPacket* nativePacket = null;
            uint result = Connection->Receive(&nativePacket);
            // Only a zero result produces a wrapper, which takes ownership of the native packet;
            // any other result leaves packet null.
            packet = result == 0 ? new IDesktopChannelPacketImpl(nativePacket) : null;
            return result;
        }

        public virtual uint SendReply(ushort reply)
        {
            return Connection->SendReply(reply);
        }

        public virtual uint CoreApplicationVersion(ref ushort version)
        {
            version = Connection->GetCoreApplicationVersion();
            // Always reports success; the version comes straight from the native connection.
            return 0;
        }

        void IDesktopChannelNotify.Calls.HandleDeviceData()
        {
            // Notifications arriving while no event handler is set are dropped.
            if (m_eventHandler != null)
            {
                m_eventHandler.OnData();
            }
        }

        void IDesktopChannelNotify.Calls.HandleDeviceDisconnected()
        {
            if (m_eventHandler != null)
            {
                m_eventHandler.OnDisconnected();
            }
        }
    }

    /// <summary>A received packet; the wrapper owns the native packet.</summary>
    internal unsafe partial class IDesktopChannelPacketImpl
    {
        internal IDesktopChannelPacketImpl(desktop_device_connection.IDesktopChannelPacket* packet)
        {
            m_packet = packet;
        }

        private void Free()
        {
            if (m_packet != null)
            {
                desktop_device_connection.IDesktopChannelPacket.Release(m_packet);
                m_packet = null;
            }
        }

        public virtual PacketType Type { get { return m_packet->IsReply() ? PacketType.Reply : PacketType.Data; } }
        public virtual uint Length { get { return m_packet->GetLength(); } }
        public virtual byte[] Data { get { return m_packet->GetData(); } }
        public virtual ushort Reply { get { return m_packet->GetReply(); } }
        /// <summary>
        /// The packet is complete once the read offset reaches its length; with a length of 100, an
        /// offset of 100 gives true.
        /// </summary>
        public virtual bool IsComplete { get { return m_packet->GetOffset() >= m_packet->GetLength(); } }
        public virtual uint Offset { get { return m_packet->GetOffset(); } }

        public virtual uint ReadData(ref byte[] data, uint length)
        {
            // A null or too-short buffer is replaced: with a 16-byte array and a length of 64, the
            // caller's reference now points at a new 64-byte array. A longer buffer is reused as
            // it is.
            if (data == null || data.Length < length)
            {
                data = new byte[length];
            }
            return m_packet->Read(data, length);
        }

        public virtual uint Seek(uint position, bool from_beginning)
        {
            return m_packet->Seek(position, from_beginning);
        }

        public virtual void Reset()
        {
            // Resetting is a seek to offset 0 from the beginning, with the native result
            // discarded.
            m_packet->Seek(0, true);
        }
    }
}
