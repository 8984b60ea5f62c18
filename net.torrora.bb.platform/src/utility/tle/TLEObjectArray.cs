/*
 * Converts jagged arrays of up to three dimensions to and from the tag stream used by TLEReader
 * and TLEWriter. TLEReader.readArray sets the dimension through setDimention and then calls
 * readFrom. readFrom allocates the outer array with newInstance when tag 1 brings the length,
 * fills it one slot per tag 2, and stops at tag 0; writeTo emits that same tag sequence. The
 * nested subclasses differ only in their serial id and in the element type newInstance allocates.
 * The two static helpers parse a type name that carries leading '[' markers.
 */
using System;
using System.IO;

namespace net.torrora.bb.platform.utility.tle 
{
	public class TLEObjectArray : ITLEArray, TLEObject
	{
		/// <summary>
		/// Returned by getTLESerialUID; each nested subclass declares its own distinct value, so
		/// the id tells the element types apart.
		/// </summary>
		private const long TLE_SERIALIZATION_UID = -7238756064268276439L; 
		/// <summary>
		/// TLEReader.readArray reads this limit through getMaxSupportedDimention and rejects any
		/// dimension outside 1 to this value before readFrom runs.
		/// </summary>
		private const int MAX_SUPPORTED_DIMENTION = 3; 
		/// <summary>
		/// Null until setArrayImpl or a length tag in readFrom assigns it; writeTo requires it to
		/// be set.
		/// </summary>
		private Array _array; //A 3 dim array of the proper type   
		private int _dimention; // 0 for undefined and 1,2,or 3 for array with that many dimentions  
		public TLEObjectArray ()
		{
		}
		public virtual int getMaxSupportedDimention() 
		{   
			return MAX_SUPPORTED_DIMENTION;   
		}   
		
		public virtual void setDimention(int dimention) 
		{   
			this._dimention = dimention;   
		}   
		
		public virtual object getArrayImpl() 
		{   
			return this._array;   
		} 
		/// <summary>
		/// The cast throws InvalidCastException for a non-array argument, while null passes through
		/// and leaves the instance with no array.
		/// </summary>
		public virtual void setArrayImpl(object anObject) 
		{   
			this._array = (Array)anObject;   
		}  
		
		public virtual long getTLESerialUID() 
		{
			return TLE_SERIALIZATION_UID;
		}   
		
		/// <summary>
		/// Tag 0 ends the loop, tag 1 carries the length and allocates, tag 2 carries the next
		/// element, and skip consumes the value of any other tag. Elements fill slots 0, 1, 2 in
		/// order, so a length of 3 followed by two element tags leaves the last slot at its
		/// default.
		/// </summary>
		public virtual void readFrom(TLEReader tleReader) 
		{  
			bool finished = false;   
			// Starts at -1 so that the first element tag writes slot 0.
			int index = -1;   
			while (!finished) 
			{    
				switch (tleReader.readTag()) 
				{     
					case 0:   
						finished = true;   
						break;     
					case 1:       //length   
						int length = tleReader.readInt();   
						if (length < 0)
							throw new IOException("Invalid array length: " + length);
						// With _dimention outside 1 to 3, newInstance returns null, so any later
						// element tag throws the out-of-range IOException.
						_array = (Array)this.newInstance(length, this._dimention);   
						// Registered before any element is read, matching writeTo, which adds the
						// array to the writer's context before writing its elements.
						tleReader.addObjectToContext(_array);   
						break;     
					case 2:       //element   
						// Rejects an element that arrives before any length tag, and any element
						// beyond the declared length; index + 1 is checked before the increment,
						// so index never points past the array.
						if (_array == null || index + 1 >= _array.Length)
							throw new IOException("Array element index out of range");
						index++;   
						// For dimension 2 or 3 each element is itself an inner array read through
						// readObject, e.g. an int[] row placed into an int[][] slot; SetValue
						// throws if the element's type does not fit the slot.
						_array.SetValue(tleReader.readObject(), index);   
						break;     
					default:   
						tleReader.skip();   
						break;    
				}   
			}  
			
		}  
		
		/// <summary>
		/// Requires _array to be set. Writes tag 1 with the length, one tag 2 per element in index
		/// order, and then tag 0, which is the exact sequence readFrom expects.
		/// </summary>
		public virtual void writeTo(TLEWriter tleWriter) 
		{   
			tleWriter.addObjectToContext(_array);   
			int length = _array.Length;   
			
			tleWriter.writeInt(1, length);
			
			for (int index=0; index < length; index++) 
			{    
				// GetValue(int) works because every array this class builds has rank 1; deeper
				// dimensions are reached through the nested element arrays.
				object anObject = _array.GetValue(index);    
				tleWriter.writeObject(2, anObject);   
			}   
			tleWriter.writeTag(0);   
		}  
		
		/// <summary>
		/// Creates only the outer level of a jagged array of the given length, and inner levels
		/// stay null until elements are read. Any dimension other than 1, 2 or 3 yields null.
		/// </summary>
		protected virtual Object newInstance(int length, int dimension) 
		{    
			Object tmp = null;    
			switch (dimension) 
			{     
				case 3:      
					tmp = new Object[length][][]; break;     
				case 2:      
					tmp = new Object[length][]; break;     
				case 1:      
					tmp = new Object[length]; break;    
			}    
			return tmp;   
		}  
		
		/// <summary>
		/// Like every nested class below, this one overrides only the serial id and the element
		/// type of the outer array, so readFrom and writeTo are inherited unchanged.
		/// </summary>
		public class TLEbyteArray : TLEObjectArray 
		{   
			private const long TLE_SERIALIZATION_UID = -7875525334341576655L; 
			
			public TLEbyteArray() 
			{
			}
			
			public override long getTLESerialUID() 
			{    
				return TLE_SERIALIZATION_UID;   
			}     
			
			/// <summary>
			/// For dimension 3, byte[length][][] gives an outer array whose slots accept byte[][]
			/// values read as elements.
			/// </summary>
			protected override Object newInstance(int length, int dimension) 
			{    
				Object tmp = null;    
				switch (dimension) 
				{     
					case 3:      
						tmp = new byte[length][][]; break;     
					case 2:      
						tmp = new byte[length][]; break;     
					case 1:      
						tmp = new byte[length]; break;    
				}    
				return tmp;   
			}  
		}   
		
		public class TLEbooleanArray : TLEObjectArray 
		{   
			private const long TLE_SERIALIZATION_UID = -3455382763848078064L;
			
			public TLEbooleanArray() 
			{
			}
			
			public override long getTLESerialUID() 
			{    
				return TLE_SERIALIZATION_UID;   
			}     
			
			protected override Object newInstance(int length, int dimension) 
			{    
				Object tmp = null;    
				switch (dimension) 
				{     
					case 3:      
						tmp = new bool[length][][]; break;     
					case 2:      
						tmp = new bool[length][]; break;     
					case 1:      
						tmp = new bool[length]; break;    
				}    
				return tmp;   
			}  
		}   
		
		public class TLEshortArray : TLEObjectArray 
		{   
			private const long TLE_SERIALIZATION_UID = 8120299921264453181L; 
			
			public TLEshortArray() 
			{
			}
			
			public override long getTLESerialUID() 
			{    
				return TLE_SERIALIZATION_UID;   
			}     
			
			protected override Object newInstance(int length, int dimension) 
			{    
				Object tmp = null;    
				switch (dimension) 
				{     
					case 3:      
						tmp = new short[length][][]; break;     
					case 2:      
						tmp = new short[length][]; break;     
					case 1:      
						tmp = new short[length]; break;    
				}    
				return tmp;   
			}  
		}   
		
		public class TLEcharArray : TLEObjectArray 
		{  
			private const long TLE_SERIALIZATION_UID = 3825166777387776260L; 
			
			public TLEcharArray() 
			{
			}
			
			public override long getTLESerialUID() 
			{    
				return TLE_SERIALIZATION_UID;   
			}     
			
			protected override Object newInstance(int length, int dimension) 
			{    
				Object tmp = null;    
				switch (dimension) 
				{     
					case 3:      
						tmp = new char[length][][]; break;     
					case 2:      
						tmp = new char[length][]; break;     
					case 1:      
						tmp = new char[length]; break;    
				}    
				return tmp;   
			}  
		}   
		
		public class TLEintArray : TLEObjectArray 
		{   private const long TLE_SERIALIZATION_UID = 1985057502855707099L; 
			
			public TLEintArray() 
			{
			}
			
			public override long getTLESerialUID() 
			{    
				return TLE_SERIALIZATION_UID;   
			}     
			
			protected override Object newInstance(int length, int dimension) 
			{    
				Object tmp = null;    
				switch (dimension) 
				{     
					case 3:      
						tmp = new int[length][][]; break;     
					case 2:      
						tmp = new int[length][]; break;     
					case 1:      
						tmp = new int[length]; break;    
				}    
				return tmp;   
			}  
		}   
		
		public class TLEfloatArray : TLEObjectArray 
		{	
			private const long TLE_SERIALIZATION_UID = -6380654690375185030L;
			
			public TLEfloatArray() 
			{
			}
			
			public override long getTLESerialUID() 
			{    
				return TLE_SERIALIZATION_UID;   
			}     
			
			protected override Object newInstance(int length, int dimension) 
			{    
				Object tmp = null;    
				switch (dimension) 
				{     
					case 3:      
						tmp = new float[length][][]; break;     
					case 2:      
						tmp = new float[length][]; break;     
					case 1:      
						tmp = new float[length]; break;    
				}    
				return tmp;   
			}  
		}   
		
		public class TLElongArray : TLEObjectArray 
		{   
			private const long TLE_SERIALIZATION_UID = -8184153163380669754L; 
			
			public TLElongArray() 
			{
			}
			
			public override long getTLESerialUID() 
			{    
				return TLE_SERIALIZATION_UID;   
			}     
			
			protected override Object newInstance(int length, int dimension) 
			{    
				Object tmp = null;    
				switch (dimension) 
				{     
					case 3:      
						tmp = new long[length][][]; break;     
					case 2:      
						tmp = new long[length][]; break;     
					case 1:      
						tmp = new long[length]; break;    
				}    
				return tmp;   
			}  
		}   
		
		public class TLEdoubleArray : TLEObjectArray 
		{   
			private const long TLE_SERIALIZATION_UID = -9106370948370634660L; 
			
			public TLEdoubleArray() 
			{
			}
			
			public override long getTLESerialUID() 
			{    
				return TLE_SERIALIZATION_UID;   
			}     
			
			protected override Object newInstance(int length, int dimension) 
			{   
				Object tmp = null;   
				switch (dimension) 
				{     
					case 3:      
						tmp = new double[length][][]; break;     
					case 2:      
						tmp = new double[length][]; break;     
					case 1:      
						tmp = new double[length]; break;    
				}    
				return tmp;   
			}  
		}   
		
		/// <summary>
		/// The element type here is a reference type, so in dimension 1 each slot holds a string
		/// read by readObject, and slots without an element tag stay null.
		/// </summary>
		public class TLEStringArray : TLEObjectArray 
		{   
			private const long TLE_SERIALIZATION_UID = -6468879753046641467L; 
			
			public TLEStringArray() 
			{
			}
			
			public override long getTLESerialUID() 
			{    
				return TLE_SERIALIZATION_UID;   
			}     
			
			protected override Object newInstance(int length, int dimension) 
			{   
				Object tmp = null;   
				switch (dimension) 
				{     
					case 3:      
						tmp = new String[length][][]; break;     
					case 2:      
						tmp = new String[length][]; break;     
					case 1:      
						tmp = new String[length]; break;    
				}    
				return tmp;   
			}  
		}   
		
		/// <summary>
		/// Takes everything after the last '['. For example, "[[Foo" gives "Foo", and a name with
		/// no '[' comes back whole because LastIndexOf returns -1.
		/// </summary>
		public static string getComponentType(string className) 
		{    
			int f = className.LastIndexOf('[');
			return className.Substring(f + 1);
		}
		/// <summary>
		/// Counts the span from the first '[' to the last one inclusive, treating the markers as
		/// contiguous. "[[Foo" gives 1 - 0 + 1 = 2, and a name with no '[' gives -1 - (-1) + 1 = 1.
		/// </summary>
		public static int getDimension(string className) 
		{    
			int f = className.IndexOf('[');    
			int l = className.LastIndexOf('[');    
			return l - f + 1;   
		}
	}
}
