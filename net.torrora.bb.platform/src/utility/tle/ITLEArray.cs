using System;

namespace net.torrora.bb.platform.utility.tle
{
	/// <summary>
	/// Declares interface for an array objet read from or written to a tleWriter.</br>
	/// To use the fuction to read and write array objects:</br>
	/// Create a java class that extends this interface.</br>
	/// For example:</br>
	///		public abstract class IntegerObjectArray implements TLEArray{</br>
	///			... implementing getMaxSupportedDimention(), setDimention(), getArrayImpl() and setArrayImpl());</br>
	///		}</br>
	///	Register this array class with TLEArrayFactory with its name and its data type:</br>
	///		TLEArrayFactory.register("java.lang.Integer", IntegerObjectArray.class);</br></br>
	/// Once registration is done, the TLEWriter will be able to write any arrays of type Integer Arrays (its children classes).</br>
	/// To read, TLEReader must register TLEArray with TLEArrayFactory as mentioned previously
	/// before reading containing objects or arrays.
	///</summary>
	public interface ITLEArray : TLEObject
	{
		/// <returns>the maximum supported array dimension by this TLEArray.</returns>
		int getMaxSupportedDimention();

		/// <summary>
		/// @param the dimension of this array to be set to.
		/// </summary>
		void setDimention(int dimention);

		/// <returns> the element object in the native form which this TLEWriter writes into tle format.</returns>
		Object getArrayImpl();

		/// <summary>
		/// @param anObject the element object in the native form which this TLEReader reads from tle format.
		/// </summary>
		void setArrayImpl(Object anObject);
	}
}
