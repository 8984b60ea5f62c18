using System;
using net.torrora.bb.platform.utility.tle;

namespace net.torrora.bb.platform.asds.asdp.elements
{
	/// <summary>
	/// A request that carries a connection point and an optional source name. Only the connection
	/// point has an accessor.
	/// </summary>
	public class ScanMessage:AbstractMessage
	{
		private const long TLE_SERIALIZATION_UID = -345476006541313607L;
		private ConnectionPoint connectionPoint;
		/// <summary>
		/// Filled only by readFrom; messages built locally serialize it as null.
		/// </summary>
		private String srcName;

		/// <summary>
		/// Default constructor required for TLEObject interface
		/// </summary>
		public ScanMessage()
		{
		}

		/// <summary>
		/// -2 is not TRANSACTION_AUTO_GENERATE, so every ScanMessage built here carries the fixed
		/// transaction ID -2 and no fresh ID.
		/// </summary>
		public ScanMessage(ConnectionPoint connectionPoint, IMessageListener messageListener): base(-2, messageListener, true)
		{
			this.connectionPoint = connectionPoint;
		}

		/// <summary>
		/// Gets the connection point
		/// </summary>
		/// <returns>
		/// The connction point as a Connection Point Object
		/// </returns>
		public virtual ConnectionPoint getConnectionPoint()
		{
			return this.connectionPoint;
		}
        
		/// <summary>
		/// Gets the unique class ID of the TLE-formattable object to be received
		/// </summary>
		/// <returns>
		/// The unique class ID of this object
		/// </returns>
		public override long getTLESerialUID()
		{
			return ScanMessage.TLE_SERIALIZATION_UID;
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
						this.connectionPoint=(ConnectionPoint)tleReader.readObject();
						break;
					case 2:
						this.srcName=(String)tleReader.readObject();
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
			tleWriter.writeObject(1,this.connectionPoint);
			tleWriter.writeObject(2,this.srcName);
			tleWriter.writeTag(TLEBase.END);
		}
	}
}
