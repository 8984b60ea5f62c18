using System.Collections;
using net.torrora.bb.platform.utility.tle;
using System;

namespace net.torrora.bb.platform.asds.asdp.elements
{
	/// <summary>
	/// This message flows from the service (such as the CDS or messaging server) to the SDN
	/// to register itself as a provider of service(s).  It also flows from the BB client when
	/// describing its services.
	/// </summary>
	public class RegisterServiceMessage:AbstractMessage
	{
		/// <summary>
		/// The type ID for this message; the reader relies on it to pick the class to rebuild.
		/// </summary>
		private const long TLE_SERIALIZATION_UID = -4648089958912865527L;

		/// <summary>
		/// The immutable name field used to uniquely identify this service class
		/// </summary>
		private String serviceClassName;

		/// <summary>
		/// The mutable portion of the name used to identify a specific instance of an application
		/// service class.  This is optional and when used disambiguates client requests to identify
		/// specific service providers that may be offering an identical service to other providers.
		/// </summary>
		private String serviceInstanceName;

		/// <summary>
		/// The mutable portion of this message object which makes it more descriptive of the
		/// services provided.
		/// </summary>
		private Hashtable serviceProperties;

		/// <summary>
		/// Default constructor required for TLEOBject interface
		/// </summary>
		public RegisterServiceMessage()
		{
		}

		/// <summary>
		/// Default constructor which creates an ASDP message for client server communication
		/// </summary>
		/// <param name="messageListener">
		/// An object implementing the MessageListener interface to receive a report when an ASDP
		/// message response has been received.  Set to null if no response is expected or wanted.
		/// </param>
		public RegisterServiceMessage(IMessageListener messageListener): base(AbstractMessage.TRANSACTION_AUTO_GENERATE, messageListener, true)
		{
		}

		/// <summary>
		/// Retrieves the immutable service class name of the service to register
		/// </summary>
		/// <returns>
		/// The service class name as a String
		/// </returns>
		public virtual String getServiceClassName()
		{
			return this.serviceClassName;
		}

		/// <summary>
		/// Retrieves the immutable service instance name of the service to register
		/// </summary>
		/// <returns>
		/// The service instance name as a String, or null if the object has not
		/// been initiliazed with a specific instance name
		/// </returns>
		public virtual String getServiceInstanceName()
		{
			return this.serviceInstanceName;
		}

		/// <summary>
		/// Retrieves the mutable service properties object as a HashTable of service properties
		/// </summary>
		/// <returns>
		/// A HashTable of serviceProperties
		/// </returns>
		public virtual Hashtable getServiceProperties()
		{
			return this.serviceProperties;
		}

		/// <summary>
		/// Sets the immutable service class name of the service to register
		/// </summary>
		/// <param name="serviceClassName">
		/// The serive class name as a String, or null if the object has not
		/// </param>
		public virtual void setServiceClassName(String serviceClassName)
		{
			this.serviceClassName = serviceClassName;
		}

		/// <summary>
		/// Sets the immutable service instance name of the service to register
		/// </summary>
		/// <param name="serviceInstanceName">
		/// The service instance name as a String, or null if the object has not
		/// been initiliazed with a specific instancename
		/// </param>
		public virtual void setServiceInstanceName(String serviceInstanceName)
		{
			this.serviceInstanceName = serviceInstanceName;
		}

		/// <summary>
		/// Sets the mutable service properties object as a HashTable of service properties
		/// </summary>
		/// <param name="serviceProperties">
		/// The HashTable of service properties
		/// </param>
		public virtual void setServiceProperties(Hashtable serviceProperties)
		{
			this.serviceProperties = serviceProperties;
		}

		/// <summary>
		/// Sets the value for the properties specified by the key
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// If the name is null
		/// </exception>
		/// <param name="name">
		/// Either the class or instance name, depending on what granularity will be used to represent
		/// the service
		/// </param>
		/// <param name="value">
		/// Attribute-value pair of the service to register
		/// </param>
		public virtual void setServiceProperty(String name, object value)
		{
			// The table is created on first use, so a message with no properties serializes a null
			// table instead of an empty one.
			if (this.serviceProperties == null) 
			{
				this.serviceProperties=new Hashtable();
			}
			// Uses the indexer, so setting a name twice overwrites the value instead of throwing.
			// A null name throws ArgumentNullException.
			this.serviceProperties[name] = value;
		}

		/// <summary>
		/// Retrieves the value for the named property
		/// </summary>
		/// <param name="name">
		/// Name of the service that is method to be regsitered or unregistered
		/// </param>
		public virtual object getServiceProperty(String name)
		{
			// A missing table and a missing key both return null, so callers cannot tell the two
			// apart.
			if(this.serviceProperties == null)
			{
				return null;
			}
			return this.serviceProperties[name];
		}
        
		/// <summary>
		/// Gets the unique class ID of the TLE-formattable object to be received
		/// </summary>
		/// <returns>
		/// The unique class ID of this object
		/// </returns>
		public override long getTLESerialUID()
		{
			return RegisterServiceMessage.TLE_SERIALIZATION_UID;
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
			// The base block has to be read first, because the stream holds the base fields and
			// their END before this class's tags.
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
						this.serviceClassName=(String)tleReader.readObject();
						break;
					case 2:
						this.serviceInstanceName=(String)tleReader.readObject();
						break;
					case 3:
						// This replaces any table built up earlier with setServiceProperty; the
						// fields are not merged.
						this.serviceProperties=(Hashtable)tleReader.readObject();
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
			tleWriter.writeObject(1, this.serviceClassName);
			tleWriter.writeObject(2, this.serviceInstanceName);
			tleWriter.writeObject(3, this.serviceProperties);
			tleWriter.writeTag(TLEBase.END);
		}
	}
}
