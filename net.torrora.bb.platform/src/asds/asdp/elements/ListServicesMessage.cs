using System;
using System.Collections;
using net.torrora.bb.platform.utility.tle;

namespace net.torrora.bb.platform.asds.asdp.elements
{
	/// <summary>
	/// A request for services matching the given properties. With no properties set, the table
	/// stays null, which means a lookup for all.
	/// </summary>
	public class ListServicesMessage:AbstractMessage
	{
		private const long TLE_SERIALIZATION_UID = -2379975216409955811L;

		/// <summary>
		/// The mutable portion of this message object is used to search the database for services.
		/// A null value indicates the lookup is for all.
		/// </summary>
		private Hashtable properties;

		/// <summary>
		/// Default constructor required for TLEOBject interface
		/// </summary>
		public ListServicesMessage()
		{
		}

		public ListServicesMessage(IMessageListener messageListener): base(AbstractMessage.TRANSACTION_AUTO_GENERATE, messageListener, true)
		{
		}

		/// <summary>
		/// Sets the properties in the database properties object as a HashTable of properties
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// If the name is null
		/// </exception>
		/// <param name="name">
		/// The name of the database property to set.
		/// </param> 
		/// <param name="value">
		/// The value of the database property to set.
		/// </param>
		public virtual void setProperty(String name, object value)
		{
			if (this.properties == null) 
			{
				this.properties=new Hashtable();
			}
			this.properties[name] = value;
		}

		/// <summary>
		/// Takes any key, unlike setProperty, which takes a string. A null key still throws inside
		/// Hashtable.
		/// </summary>
		public virtual object getProperty(object key)
		{
			Object value = null;
			if (this.properties!=null)
			{
				value = this.properties[key];
			}
			return value;
		}

		/// <summary>
		/// Gets the unique class ID of the TLE-formattable object to be received
		/// </summary>
		/// <returns>
		/// The unique class ID of this object
		/// </returns>
		public override long getTLESerialUID()
		{
			return ListServicesMessage.TLE_SERIALIZATION_UID;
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
			// Reads the base block, then this class's block, in the same order writeTo produced
			// them.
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
						properties=(Hashtable)tleReader.readObject();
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
