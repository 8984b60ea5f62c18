using System;
using net.torrora.bb.platform.utility.tle;

namespace net.torrora.bb.platform.asds.asdp.elements
{
	public class StatusMessage:AbstractMessage
	{
		private const long TLE_SERIALIZATION_UID = -8586554694688974080L;

		/// <summary>
		/// The status code for the commanded operation had no error
		/// </summary>
		public const int OK = 1;
        /// <summary>
        /// A status code returned for an operation that is not implemented.
        /// </summary>
        public const int NOT_IMPLEMENTED = 2;
        
		/// <summary>
		/// This field is a one byte bit encoded status code
		/// </summary>
		private int statusCode;

		/// <summary>
		/// This field is filled in with additional information about the exception, if known
		/// </summary>
		private String statusMessage;

		/// <summary>
		/// Default constructor required for TLE implmentation
		/// </summary>
		public StatusMessage()
		{
		}

		public StatusMessage(int transactionId, int statusCode): this(transactionId, statusCode, null)
		{
		}

		/// <summary>
		/// A response message: it echoes the request's transaction ID and has no listener.
		/// </summary>
		public StatusMessage(int transactionId, int statusCode, String statusMessage): base(transactionId, null, false)
		{
			this.statusCode = statusCode;
			this.statusMessage = statusMessage;
		}

		/// <summary>
		/// Gets the unique class ID of the TLE-formattable object to be received
		/// </summary>
		/// <returns>
		/// The unique class ID of this object
		/// </returns>
		public override long getTLESerialUID()
		{
			return StatusMessage.TLE_SERIALIZATION_UID;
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
			while (!complete)
			{
				switch (tleReader.readTag())
				{
					case TLEBase.END:
						complete=true;
						break;
					case 1:
						this.statusCode=tleReader.readInt();
						break;
					case 2:
						this.statusMessage=(String)tleReader.readObject();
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
			base.writeTo(tleWriter);
			tleWriter.writeInt(1, this.statusCode);
			// Tag 2 is left out when the message is null, and readFrom then leaves statusMessage
			// null. The stream therefore gives the same result as writing a null.
			if (this.statusMessage != null)
			{
				tleWriter.writeObject(2,this.statusMessage);
			}
			tleWriter.writeTag(TLEBase.END);
		}
	}
}
