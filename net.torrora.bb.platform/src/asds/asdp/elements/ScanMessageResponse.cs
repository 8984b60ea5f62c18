using System;
using net.torrora.bb.platform.utility.tle;

namespace net.torrora.bb.platform.asds.asdp.elements
{
    public class ScanMessageResponse : AbstractMessage
    {
		private const long TLE_SERIALIZATION_UID = -2317488417270687002L;
        private ConnectionPoint connectionPoint;
		
		/// <summary>
		/// Default constructor required for TLEObject interface
		/// </summary>
		public ScanMessageResponse()
		{
		}

		/// <summary>
		/// A response message: it reuses the caller's transaction ID and has no listener.
		/// </summary>
		public ScanMessageResponse(int transactionId, ConnectionPoint connectionPoint): base(transactionId, null, false)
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
			return ScanMessageResponse.TLE_SERIALIZATION_UID;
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
			tleWriter.writeTag(TLEBase.END);
		}
    }
}
