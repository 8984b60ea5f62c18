using System;
using System.IO;
using System.Collections;
using net.torrora.bb.platform.utility.tle;
using net.torrora.bb.platform.asds.asdp;

namespace net.torrora.bb.platform.asds.asdp.elements
{
	/// <summary>
	/// This object is the top level envelope for encapsulating one or more control (IMessage objects) sent back
	/// and forth from the client and server.  Note that the information about the 'direction' of the message is
	/// patterned to add the security of a cookie onboard the two agents.
	/// </summary>
	public class ASDPEnvelope:TLEObject
	{
		/// <summary>
		/// The constant object identifier for the TLE object this represents
		/// </summary>
		private const long TLE_SERIALIZATION_UID = -8931897802275285880L;

		/// <summary>
		/// Tag numbers 1 to 3 belong to this envelope alone and never clash with message tags,
		/// because each object's block ends with its own END.
		/// </summary>
		private ConnectionPoint srcAddress;
		private ConnectionPoint dstAddress;
		private ArrayList messages;

		/// <summary>
		/// Default constructor that is needed for reinflating
		/// </summary>
		public ASDPEnvelope()
		{
			this.messages=new ArrayList();
		}

		/// <summary>
		/// Constructs an envelope given the buffer of serialized data starting offset bytes into
		/// the incoming buffer.
		/// </summary>
		/// <param name="buffer">
		/// The serialized data
		/// </param>
		public ASDPEnvelope(byte[] buffer): this(buffer, 0, buffer.Length)
		{
		}

		/// <summary>
		/// Constructs an envelope given the buffer of serialized data starting offset bytes into
		/// the incoming buffer.
		/// </summary>
		/// <param name="buffer">
		/// The serialized data
		/// </param>
		/// <param name="off">
		/// The offset from the beginning of the data into which to being reading
		/// </param>
		/// <param name="len">
		/// The length of the bufffer
		/// </param>
		public ASDPEnvelope(byte[] buffer, int off, int len): this() 
		{
			// The stream covers only buffer[off .. off+len); data past that range is never read.
			TLEReader tleReader = new TLEReader(new BinaryReader(new MemoryStream(buffer, off, len)));
			try
			{
				readFrom(tleReader);
			}
			catch(IOException e)
			{
				// I/O and format failures are rethrown as ArgumentException, so callers see bad
				// input as an argument error. The original exception is kept only as text.
				throw new ArgumentException(e.ToString());
			}
		}
		/// <summary>
		/// Constructs an envelope given the serialized source and destination addresses
		/// </summary>
		/// <param name="srcAddress">
		/// The address of the created of this envelope from network address
		/// </param>
		/// <param name="dstAddress">
		/// Where this envelope is intended to be sent to
		/// </param>
		public ASDPEnvelope(ConnectionPoint srcAddress, ConnectionPoint dstAddress):this()
		{
			this.srcAddress=srcAddress;
			this.dstAddress=dstAddress;
		}

		/// <summary>
		/// Adds a message to this envelope.
		/// </summary>
		/// <param name="message">
		/// The message to be added
		/// </param>
		public virtual void addMessage(IMessage message)
		{
			// The list accepts any object, so adding null or a non-message is not stopped here;
			// getMessageAt's cast fails later.
			messages.Add(message);
		}

		/// <summary>
		/// Gets the number of messages embedded in this envelope
		/// </summary>
		public virtual int getNumberOfMessages()
		{
			return messages.Count;
		}

		/// <summary>
		/// Gets an explicit message by index.  Normally only one message will be embedded in each
		/// envelope.
		/// </summary>
		public virtual IMessage getMessageAt(int index)
		{
			// Throws ArgumentOutOfRangeException when index is outside 0 to Count-1.
			return (IMessage)messages[index];
		}

		/// <summary>
		/// Gets the unique class ID of the TLE-formattable object to be received
		/// </summary>
		/// <returns>
		/// The unique class ID of this object
		/// </returns>
		public virtual long getTLESerialUID()
		{
			return ASDPEnvelope.TLE_SERIALIZATION_UID;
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
						// Replaces the list created by the constructor. If the stream carries a
						// null in this slot, later calls to addMessage and getNumberOfMessages
						// fail.
						messages=(ArrayList)tleReader.readObject();
						break;
					case 2:
						srcAddress=(ConnectionPoint)tleReader.readObject();
						break;
					case 3:
						dstAddress=(ConnectionPoint)tleReader.readObject();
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
			// Messages are written before the addresses, but readFrom goes by tag, so the read
			// order does not depend on the write order.
			tleWriter.writeObject(1, messages);
			tleWriter.writeObject(2, this.srcAddress);
			tleWriter.writeObject(3, this.dstAddress);
			tleWriter.writeTag(TLEBase.END);
		}

		/// <summary>
		/// Gets the original sender of the envelope
		/// </summary>
		/// <returns></returns>
		public virtual ConnectionPoint getSrcAddress()
		{
			return this.srcAddress;
		}

		/// <summary>
		/// Gets the original recipient of the envelope, normally the specific client to which it is targeted
		/// </summary>
		/// <returns></returns>
		public virtual ConnectionPoint getDstAddress()
		{
			return this.dstAddress;
		}

		/// <summary>
		/// This object is obsolete but the nested object defintion makes a difference in the transferred
		/// serializations.
		/// </summary>
		public class Header:TLEObject
		{
			/// <summary>
			/// Document type definition
			/// </summary>
			public const int VERSION = 1;

			/// <summary>
			/// Indicates that the serialized object(s) are using TLE
			/// </summary>
			public const int ENCODING_TYPE_TLE = 1;

			/// <summary>
			/// Indicates that the serialized object(s) are using XML
			/// </summary>
			public const int ENCODING_TYPE_XML = 2;

			public virtual void readFrom(TLEReader reader)
			{
			}
        
			public virtual void writeTo(TLEWriter tleWriter)
			{
			}
        
			public virtual long getTLESerialUID()
			{
				return 0;
			}
		}
	}
}
