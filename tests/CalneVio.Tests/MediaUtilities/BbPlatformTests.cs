/*
 * Round-trips data through the TLE tagged stream format, parses a URL with no parameters, and
 * drives the discovery agent over real loopback sockets. RegisterAsdpTypes must run before any
 * ASDP object is written or read, so the class factory knows the envelope and message types. In
 * the agent test, a UDP scan to port 4481 names a local TCP listener as the client's connection
 * point. The agent answers by connecting to that listener, and it later sends a notification there
 * when a service registers.
 */
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using net.torrora.bb.platform.asds.asdp.elements;
using net.torrora.bb.platform.asds.network;
using net.torrora.bb.platform.utility;
using net.torrora.bb.platform.utility.tle;
using Torrora.Common.Utilities;
using Xunit;

namespace CalneVio.Tests.MediaUtilities
{
    public class BbPlatformTests
    {
        /// <summary>
        /// Called at the start of each test that writes or reads ASDPEnvelope, ScanMessage,
        /// ScanMessageResponse or ConnectionPoint.
        /// </summary>
        private static void RegisterAsdpTypes()
        {
            TLEManager.register();
            TLEClassFactory.registerClass(typeof(ASDPEnvelope));
            TLEClassFactory.registerClass(typeof(ScanMessage));
            TLEClassFactory.registerClass(typeof(ScanMessageResponse));
            TLEClassFactory.registerClass(typeof(ConnectionPoint));
        }

        [Fact]
        public void TleWriterOutputReadsBackAsTheSameObjectGraph()
        {
            RegisterAsdpTypes();
            var client = new ConnectionPoint("10.0.0.7", 4711, ConnectionPoint.PROTOCOL_TYPE_TCP, "uid-1", null);
            var envelope = new ASDPEnvelope(client, null);
            envelope.addMessage(new ScanMessage(client, null));
            var stream = new MemoryStream();
            var writer = new TLEWriter(new BinaryWriter(stream));
            // Each value goes under its own tag (1 to 6), and the reader must take each tag and
            // then its value in this same order.
            writer.writeObject(1, envelope);
            // -2 and 70000 cover a negative entry and one beyond 16 bits.
            writer.writeObject(2, new[] { 1, -2, 70000 });
            writer.writeObject(3, new Hashtable { { "name", "media" }, { "count", 3 } });
            // 0x100000001L is 4294967297, which has a bit above the low 32, so a long cut to 32
            // bits would read back as 1.
            writer.writeLong(4, 0x100000001L);
            writer.writeObject(5, 2.75f);
            writer.writeObject(6, "media".ToCharArray());
            // Tag 0 closes the stream; it is read back at the end as the last check.
            writer.writeTag(0);

            stream.Position = 0;
            var reader = new TLEReader(new BinaryReader(stream));
            Assert.Equal(1, reader.readTag());
            var back = (ASDPEnvelope)reader.readObject();
            var scan = (ScanMessage)back.getMessageAt(0);
            // A connection point prints as host:port/protocol/uid followed by brackets.
            Assert.Equal("10.0.0.7:4711/TCP/uid-1[]", scan.getConnectionPoint().ToString());
            // After reading, the scan's connection point and the envelope's source must be the
            // very same object, not two equal copies.
            Assert.Same(scan.getConnectionPoint(), back.getSrcAddress());
            Assert.Null(back.getDstAddress());
            Assert.True(scan.getIsRequest());
            Assert.Equal(2, reader.readTag());
            Assert.Equal(new[] { 1, -2, 70000 }, (int[])reader.readObject());
            Assert.Equal(3, reader.readTag());
            var table = (Hashtable)reader.readObject();
            Assert.Equal("media", table["name"]);
            Assert.Equal(3, table["count"]);
            Assert.Equal(4, reader.readTag());
            Assert.Equal(0x100000001L, reader.readLong());
            Assert.Equal(5, reader.readTag());
            Assert.Equal(2.75f, reader.readObject());
            Assert.Equal(6, reader.readTag());
            Assert.Equal("media".ToCharArray(), (char[])reader.readObject());
            Assert.Equal(0, reader.readTag());
        }

        [Fact]
        public void UrlWithAResourcePathAndNoSemicolonHasNoParameters()
        {
            var parameters = new URLParameters("/services/media");
            // Without a semicolon the whole string is the resource path, so it is neither a
            // parameter name nor printed.
            Assert.Null(parameters.getParameter("/services/media"));
            Assert.Equal("", parameters.ToString());
        }

        [Fact]
        public void DiscoveryAgentAnswersAUdpScanWithItsConnectionPointOverTcp()
        {
            RegisterAsdpTypes();
            // Port 0 lets the system pick a free port; that port goes into the client connection
            // point so the agent's answer reaches this listener.
            var answerListener = new TcpListener(IPAddress.Loopback, 0);
            answerListener.Start();
            var answerPort = ((IPEndPoint)answerListener.LocalEndpoint).Port;
            // "server-1" is the uid that the agent's ScanMessageResponse must carry.
            SDNAgentImpl.register("server-1");
            try
            {
                var client = new ConnectionPoint("127.0.0.1", answerPort, ConnectionPoint.PROTOCOL_TYPE_TCP, null, null);
                var probe = new ASDPEnvelope(client, null);
                probe.addMessage(new ScanMessage(client, null));
                var packet = new MemoryStream();
                var writer = new TLEWriter(new BinaryWriter(packet));
                writer.writeObject(1, probe);
                writer.writeTag(0);
                using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    udp.Send(packet.ToArray(), (int)packet.Length, new IPEndPoint(IPAddress.Loopback, 4481));
                }

                // Poll waits up to 10,000,000 microseconds (10 seconds) for the agent's incoming
                // connection.
                Assert.True(answerListener.Server.Poll(10000000, SelectMode.SelectRead));
                using (var answer = answerListener.AcceptTcpClient())
                {
                    var reader = new TLEReader(new BinaryReader(answer.GetStream()));
                    Assert.Equal(1, reader.readTag());
                    var envelope = (ASDPEnvelope)reader.readObject();
                    var response = (ScanMessageResponse)envelope.getMessageAt(0);
                    IPAddress host;
                    // The agent names its host by the first IPv4 address, not by loopback, so the
                    // expected string is built from that address.
                    SystemEnvironment.Instance.TryGetFirstIPv4Address(out host);
                    Assert.Equal(host + ":4481/TCP/server-1[]", response.getConnectionPoint().ToString());
                    Assert.Equal(-2, response.getTransactionId());
                    // The answer's destination is the port the client put in its scan.
                    Assert.Equal(answerPort, envelope.getDstAddress().getPort());
                }

                // A service registered after the scan is notified to the client that scanned.
                UIDGenerator.register();
                // The registration comes from the same client connection point that scanned, on
                // the same UDP port 4481.
                var register = new ASDPEnvelope(client, null);
                var registration = new RegisterServiceMessage(null);
                registration.setServiceClassName("media");
                registration.setServiceProperty("port", "4711");
                register.addMessage(registration);
                packet = new MemoryStream();
                writer = new TLEWriter(new BinaryWriter(packet));
                writer.writeObject(1, register);
                writer.writeTag(0);
                using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    udp.Send(packet.ToArray(), (int)packet.Length, new IPEndPoint(IPAddress.Loopback, 4481));
                }
                NotificationMessage notification = null;
                // Up to two incoming connections are accepted, each polled for 10 seconds. A
                // connection whose first message is not a NotificationMessage yields null through
                // the as cast, and the loop then goes on.
                for (int i = 0; i < 2 && notification == null && answerListener.Server.Poll(10000000, SelectMode.SelectRead); i++)
                {
                    using (var answer = answerListener.AcceptTcpClient())
                    {
                        var reader = new TLEReader(new BinaryReader(answer.GetStream()));
                        Assert.Equal(1, reader.readTag());
                        notification = ((ASDPEnvelope)reader.readObject()).getMessageAt(0) as NotificationMessage;
                    }
                }
                Assert.NotNull(notification);
                // The notification's parameters carry the registered service class name.
                Assert.Equal("media", notification.getParameters());
            }
            finally
            {
                // Runs even when an assertion fails, so the agent and the listener are always shut
                // down.
                SDNAgentImpl.stop();
                answerListener.Stop();
            }
        }
    }
}
