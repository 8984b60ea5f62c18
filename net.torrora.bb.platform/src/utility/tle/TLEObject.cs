namespace net.torrora.bb.platform.utility.tle
{
	/// <summary>
	/// Specifies a contract for objects capable of performing TLE native serialization. 
	/// When an object is read from the TLE stream using {@link TLEReader#readObject() }
	/// or {@link TLEReader#readObject(int tag)} the resulting object will be an instance
	/// of the TLEObject. This interface is removed after TLE serialization.
	/// </summary>
	public interface TLEObject 
	{
		/// <returns>the globally unique ID of this object type.</returns>
		long getTLESerialUID();

		/// <summary>
		/// @param tleReader of the TLEContext that contains this object.
		/// </summary>
		void readFrom(TLEReader tleReader);

		/// <summary>
		/// @param tleWriter of the TLEContext that contains this object.
		/// </summary>
		void writeTo(TLEWriter tleWriter);
	}
}
