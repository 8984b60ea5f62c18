using net.torrora.bb.platform.utility.tle;

namespace net.torrora.bb.platform.asds.asdp.elements
{
	/// <summary>
	/// A one-way event message. It is still flagged as a request with a fresh transaction ID, but
	/// no reply is needed.
	/// </summary>
	public class NotificationMessage:AbstractMessage
	{
		private const long TLE_SERIALIZATION_UID = 5311188848175433709L;

		/// <summary>
		/// Indicates that the asynchronous event is that the user has modified the service class registry
		/// </summary>
		public const int SERVICE_CLASS_UPDATED = 1;

		/// <summary>
		/// Identifies the specific asynchronous event being detected by the client or server
		/// </summary>
		private int eventId;

		/// <summary>
		/// This field specifies optional parameters that may
		/// be accompany a notification message
		/// </summary>
		private object parameters;

		/// <summary>
		/// Default constructor required for TLEOBject interface
		/// </summary>
		public NotificationMessage()
		{
		}

		/// <summary>
		/// Default constructor which creates a notification ASDP message for client-server or server-client 
		/// communication.  Notifications are uni-directional
		/// </summary>
		/// <param name="messageListener">
		/// An object implementing the MessageListener interface to receive a report when an ASDP
		/// message response has been received.  Set to null if no response is expected or wanted.
		/// </param>
		/// <param name="eventId">
		/// The identifier for the event being described by this message.  Example SERVICE_CLASS_UPDATED 
		/// is to be assigned to those messages to be used to indicate that the SDN database has changed,
		/// hence new query results are now available.
		/// </param>
		public NotificationMessage(IMessageListener messageListener, int eventId, object parameters): base (AbstractMessage.TRANSACTION_AUTO_GENERATE, messageListener, true)
		{
			this.eventId = eventId;
			this.parameters = parameters;
		}

		/// <summary>
		/// Gets the identifier of the asynchronous event being describe by this message
		/// </summary> 
		/// <returns>
		/// The user-assigned event ID
		/// </returns>
		public virtual int getEventId()
		{
			return this.eventId;
		}

		/// <summary>
		/// Gets any object parameters for the notification event being used
		/// </summary>
		public virtual object getParameters()
		{
			return this.parameters;
		}

		/// <summary>
		/// Gets the unique class ID of the TLE-formattable object to be received
		/// </summary>
		/// <returns>
		/// The unique class ID of this object
		/// </returns>
		public override long getTLESerialUID()
		{
			return NotificationMessage.TLE_SERIALIZATION_UID;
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
		public override void readFrom(TLEReader tleReader)
		{
			base.readFrom(tleReader);
			bool complete=false;
			while (complete==false)
			{
				switch (tleReader.readTag())
				{
					case TLEBase.END:
						complete=true;
						break;
					case 1:
						this.eventId=tleReader.readInt();
						break;
					case 2:
						// Parameters are read as any object, so a receiver has to know from
						// eventId what type to expect.
						this.parameters=tleReader.readObject();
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
		public override void writeTo(TLEWriter tleWriter)
		{
			// The base fields come first, so the event ID and the parameters sit in the second
			// END-terminated block.
			base.writeTo(tleWriter);
			tleWriter.writeInt(1,this.eventId);
			tleWriter.writeObject(2,this.parameters);
			tleWriter.writeTag(TLEBase.END);
		}
	}
}
