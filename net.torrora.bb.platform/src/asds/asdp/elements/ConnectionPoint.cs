using System;
using net.torrora.bb.platform.utility.tle;

namespace net.torrora.bb.platform.asds.asdp.elements
{
	/// <summary>
	/// This utility object encapsulates the endpoint connection object and the
	/// packet exchange mechanism (TCP/IP UDP) to enable this agent (as a server) to
	/// manipulate the server connections
	/// </summary>
	public class ConnectionPoint:TLEObject
	{
		/// <summary>
		/// Identifies this type in the stream; changing it breaks the exchange with peers that use
		/// the current value.
		/// </summary>
		private const long TLE_SERIALIZATION_UID = -2473319190692226308L;

		/// <summary>
		/// Identifies the TCP protocol 
		/// </summary>
		public const int PROTOCOL_TYPE_TCP = 1;

		/// <summary>
		/// Identifies the UDP protocol
		/// </summary>
		public const int PROTOCOL_TYPE_UDP = 2;
		private String serverUID;
		private String host;
		private int port;
		private int protocol;
		/// <summary>
		/// Local only: it is never serialized, so an endpoint read from the stream always has a
		/// null connection.
		/// </summary>
		private object connection;

		/// <summary>
		/// Default constructor required for TLEOBject interface
		/// </summary>
		public ConnectionPoint()
		{
		}

		/// <summary>
		/// Creates a connection endpoint object using the specified parameters.
		/// The endpointObject is an object for the SDN server to connect to the client(can be null
		/// except in the case of the BB client)
		/// </summary>
		/// <param name="host">
		/// The IP host address (not used by the GallaVia client)
		/// </param>
		/// <param name="port">
		/// The port to connect to
		/// </param>
		/// <param name="protocol">
		/// The protocol to implement when contacting the server
		/// </param> 
		/// <param name="serverUID">
		/// The unique ID of ASDS server
		/// </param>
		/// <param name="connection">
		/// A GallaVia connection object, used only by the BB client since it does not use sockets.
		/// </param>
		public ConnectionPoint(String host, int port, int protocol, String serverUID, object connection)
		{
			this.serverUID = serverUID;
			this.host = host;
			this.port = port;
			this.protocol=protocol;
			this.connection = connection;
		}

		/// <summary>
		/// Gets the port of this client agent
		/// </summary>
		/// <returns>
		/// The port (two bytes USHORT) that this listener object will rely on
		/// </returns>
        public virtual int getPort()
        {
            return this.port;
        }

        /// <summary>
        /// Gets the unique ID of this well-known ASDS server
        /// </summary>
        /// <returns>
        /// The server UID String
        /// </returns>
        public String getServerUID()
        {
            return this.serverUID;
        }

        /// <summary>
        /// Sets the unique ID of this well-known ASDS server
        /// </summary>
        /// <param name="serverUID">
        /// The server UID String
        /// </param>
        public void setServerUID(String serverUID)
        {
            this.serverUID = serverUID;
        }

		/// <summary>
		/// Get the client IP address
		/// </summary>
		/// <returns>
		/// The IP address
		/// </returns>
        public virtual String getHost()
        {
            return this.host;
        }

		/// <summary>
		/// Access the conn object
		/// </summary>
		/// <returns>
		/// The conn object
		/// </returns>
        public virtual object getConnection()
        {
            return this.connection;
        }

		/// <summary>
		/// Get the client protocol
		/// </summary>
		/// <returns>
		/// The protocol enumeration value
		/// </returns>
        public virtual int getProtocol()
        {
            return this.protocol;
        }

		/// <summary>
		/// Gets the unique class ID of the TLE-formattable object to be received
		/// </summary>
		/// <returns>
		/// The unique class ID of this object
		/// </returns>
		public virtual long getTLESerialUID()
		{
			return ConnectionPoint.TLE_SERIALIZATION_UID;
		}

		/// <summary>
		/// Reinflates the object from the TLE reader
		/// </summary>
		/// <param name="tleReader">
		/// The TLE reader object to deserialize messages
		/// </param>
		/// <exception cref="TLEFormatException">
		/// which is a subclass of IOException
		/// </exception>
		/// <exception cref="IOException">
		/// which is a subclass of IOException
		/// </exception>
		public virtual void readFrom(TLEReader tleReader)
		{
			bool complete=false;
			while (complete==false)
			{
				switch (tleReader.readTag())
				{
					case TLEBase.END:
						complete=true;
						break;
					case 1:
						this.host=(String)tleReader.readObject();
						break;
					case 2:
						this.port=tleReader.readInt();
						break;
					case 3:
						this.protocol=tleReader.readInt();
						break;
					case 4:
						this.serverUID=(String)tleReader.readObject();
						break;
					default:
						//discard(read) all tags and data that weare not prepared to interpret
						tleReader.skip();
						break;
				}
			}
		}

		/// <summary>
		/// Serializes this object into the tleWriter stream
		/// </summary>
		/// <param name="tleWriter">
		/// The buffer into which this object will serialize itself
		/// </param>
		/// <exception cref="IOException">
		/// which is subclassed with TLE Format Exceptions
		/// </exception>
		public virtual void writeTo(TLEWriter tleWriter)
		{
			tleWriter.writeObject(1,this.host);
			// The protocol is written as a plain int, so values other than TCP (1) and UDP (2)
			// still round-trip and print as "Unknown".
			tleWriter.writeInt(2,this.port);
			tleWriter.writeInt(3,this.protocol);
			tleWriter.writeObject(4,this.serverUID);
			tleWriter.writeTag(TLEBase.END);
		}

		/// <summary>
		/// For convenience and debugging
		/// </summary>
		private string protocolName()
		{
			switch (this.protocol)
			{
				case PROTOCOL_TYPE_TCP:
					return "TCP";
				case PROTOCOL_TYPE_UDP:
					return "UDP";
				default:
					return "Unknown";
			}
		}

		/// <summary>
		/// This object is useful to log.
		/// </summary>
		public override String ToString()
		{
			return getHost() + ':' + getPort() + '/' + protocolName() + '/' +  getServerUID() + '[' + getConnection() + ']';
		}
	}
}
