using System;
using System.Collections;
using net.torrora.bb.platform.utility.tle;

namespace net.torrora.bb.platform.asds.asdp.elements
{
	/// <summary>
	/// The reply to a service lookup, flagged as a response and tied to the request by the
	/// transaction ID given here.
	/// </summary>
	public class ServicesListMessage:AbstractMessage
	{
		private const long TLE_SERIALIZATION_UID = -7100435953406784838L;

		/// <summary>
		/// The mutable portion of this message object is used to boolean filter the database.
		/// </summary>
		private Hashtable properties;

		/// <summary>
		/// Default constructor required for TLEOBject interface
		/// </summary>
		public ServicesListMessage()
		{
		}

		/// <summary>
		/// Initializes a services list message with a hash of strings describing the services
		/// </summary>
		public ServicesListMessage(System.Int32 transactionId, Hashtable properties): base(transactionId, null, false)
		{
			this.properties = properties;
		}

		/// <summary>
		/// Returns null both when there is no table and when the key is absent.
		/// </summary>
		public virtual object getServiceProperty(String name)
		{
			Object value = null;
			if (this.properties!=null)
			{
				value = this.properties[name];
			}
			return value;
		}
		public virtual Hashtable getAllServiceProperties()
		{
			return this.properties;
		}

		/// <summary>
		/// Gets the unique class ID of the TLE-formattable object to be received
		/// </summary>
		/// <returns>
		/// The unique class ID of this object
		/// </returns>
		public override long getTLESerialUID()
		{
			return ServicesListMessage.TLE_SERIALIZATION_UID;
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
						this.properties=(Hashtable)tleReader.readObject();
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
			tleWriter.writeObject(1, this.properties);
			tleWriter.writeTag(TLEBase.END);
		}
	}
}
