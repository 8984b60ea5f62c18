/*
 * Decodes values from a BinaryReader, where each value starts with a type code read through
 * VariableValueEncoding and is followed by a length-prefixed payload. readObject is the central
 * dispatcher. Primitive type codes return bare values, while boxed values, strings, arrays,
 * collections, exceptions and TLEObject instances are also added to a shared TLEContext in the
 * order they are read; a reference code asks that context for an earlier one by id. TLEObject and
 * ITLEArray implementations read their own tagged fields by calling back into the public readTag,
 * scalar read methods, readObject and skip with this reader, so nested objects share the same
 * stream and context.
 */
using System;
using System.IO;
using System.Collections;

namespace net.torrora.bb.platform.utility.tle {
	public class TLEReader {
		/// <summary>
		/// Shared by every nested readFrom call; passing one into the constructor lets several
		/// readers register into and resolve from the same context.
		/// </summary>
		private TLEContext _context;

		private BinaryReader _din;

		public static TLEReader toTLEReader(BinaryReader din) {
			return new TLEReader(din);
		}

		public TLEReader(BinaryReader din) : this(din, null) {}

		/// <summary>
		/// A null context gets a new TLEContext owned by this reader alone.
		/// </summary>
		public TLEReader(BinaryReader din, TLEContext context) {
			_din = din;

			if (context == null) {
				_context = new TLEContext();
			} else {
				_context = context;
			}
		}

		/// <summary>
		/// Public so that readFrom implementations can register objects they build themselves, as
		/// TLEObjectArray does with its array.
		/// </summary>
		public virtual void addObjectToContext(object anObject) {
			_context.addObject(anObject);
		}

		//This readTag should to used to read the tag at the start of any object
		public virtual int readTag() {
			return readTag(_din);
		}
		/// <summary>
		/// The public scalar readers expect the stream to hold the matching primitive type code
		/// first and throw IOException on a mismatch. Unlike the boxed readers used by readObject,
		/// they do not add the value to the context.
		/// </summary>
		public virtual bool readBoolean() {
			return readPrimitiveBoolean(_din);
		}
		public virtual byte readByte() {
			return readPrimitiveByte(_din);
		}
		public virtual char readChar() {
			return readPrimitiveChar(_din);
		}
		public virtual double readDouble() {
			return readPrimitiveDouble(_din);
		}
		public virtual float readFloat() {
			return readPrimitiveFloat(_din);
		}
		public virtual int readInt() {
			return readPrimitiveInt(_din);
		}
		public virtual long readLong() {
			return readPrimitiveLong(_din);
		}
		public virtual short readShort() {
			return readPrimitiveShort(_din);
		}
		public virtual int readUnsignedByte() {
			return readPrimitiveInt(_din);
		}
		public virtual int readUnsignedShort() {
			return readPrimitiveInt(_din);
		}
		public virtual object readObject() {
			return readObject(_din);
		}
		//This skip is used when reading
		// and this tag and value are not the ones expected  
		public virtual void skip() {
			// Consumes one complete typed value through readObject, so an unrecognised tag must
			// still be followed by a value written with a type code for the stream to stay
			// aligned.
			skip(_din);
		}

		/// <summary>
		/// Boxed booleans count as true only when the encoded value is exactly 1, whereas
		/// readPrimitiveBoolean accepts any non-zero value.
		/// </summary>
		private bool readBoolean(BinaryReader din) {
			long encodedValue = readPrimitiveValue(din);
			bool result = encodedValue == 1;

			addObjectToContext(result);
			return result;
		}
		private bool[] readBooleanArray(BinaryReader din) {
			object ar = readPrimitiveArrayValue(din, TLEConstants.OBJECT_TYPE_BOOLEAN_ARRAY);

			addObjectToContext(ar);
			return (bool[])ar;
		}
		/// <summary>
		/// The cast keeps the low eight bits of the decoded value, e.g. 0x1FF becomes 255, and the
		/// boxed result is then registered in the context.
		/// </summary>
		private byte readByte(BinaryReader din) {
			byte result = (byte)readPrimitiveValue(din);

			addObjectToContext(result);
			return result;
		}
		private byte[] readByteArray(BinaryReader din) {
			object ar = readPrimitiveArrayValue(din, TLEConstants.OBJECT_TYPE_BYTE_ARRAY);

			addObjectToContext(ar);
			return (byte[])ar;
		}
		private char readCharacter(BinaryReader din) {
			char result = (char)readPrimitiveValue(din);

			addObjectToContext(result);
			return result;
		}
		private char[] readCharArray(BinaryReader din) {
			object ar = readPrimitiveArrayValue(din, TLEConstants.OBJECT_TYPE_CHAR_ARRAY);

			addObjectToContext(ar);
			return (char[])ar;
		}
		private double readDouble(BinaryReader din) {
			double result = BitConverter.Int64BitsToDouble(readPrimitiveValue(din));

			addObjectToContext(result);
			return result;
		}
		private double[] readDoubleArray(BinaryReader din) {
			object ar = readPrimitiveArrayValue(din, TLEConstants.OBJECT_TYPE_DOUBLE_ARRAY);

			addObjectToContext(ar);
			return (double[])ar;
		}
		private float readFloat(BinaryReader din) {
			// The low 32 bits of the decoded value hold the float's IEEE bit pattern. GetBytes and
			// ToSingle use the same byte order, so the bits carry over unchanged, e.g. 0x3F800000
			// gives 1.0f.
			float result = BitConverter.ToSingle(BitConverter.GetBytes((int)readPrimitiveValue(din)), 0);

			addObjectToContext(result);
			return result; 
		}
		private float[] readFloatArray(BinaryReader din) {
			object ar = readPrimitiveArrayValue(din, TLEConstants.OBJECT_TYPE_FLOAT_ARRAY);

			addObjectToContext(ar);
			return (float[])ar;
		}
		/// <summary>
		/// The table is registered before its entries, so its place in the context comes before any
		/// key or value. A repeated key keeps the last value read, and a null key makes the
		/// Hashtable indexer throw ArgumentNullException.
		/// </summary>
		private Hashtable readHashtableObject(BinaryReader din) { 
			long size = readLength(din);
			Hashtable hashtable = new Hashtable();
			addObjectToContext(hashtable);
			
			for (int i=0; i < size; i++) {
				object key = readObject(din);
				object value = readObject(din);
				hashtable[key] = value;
			}
			
			return hashtable;
		}
		private int[] readIntArray(BinaryReader din) {
			object ar = readPrimitiveArrayValue(din, TLEConstants.OBJECT_TYPE_INT_ARRAY);

			addObjectToContext(ar);
			return (int[])ar;
		}
		private int readInteger(BinaryReader din) {
			int result = (int)readPrimitiveValue(din);

			addObjectToContext(result);
			return result;
		}
		private long readLong(BinaryReader din) {
			long result = readPrimitiveValue(din);

			addObjectToContext(result);
			return result;
		}
		private long[] readLongArray(BinaryReader din) {
			object ar = readPrimitiveArrayValue(din, TLEConstants.OBJECT_TYPE_LONG_ARRAY);

			addObjectToContext(ar);
			return (long[])ar;
		}
		/// <summary>
		/// Any type code without a case below returns null without reading further, which leaves
		/// the stream right after the code.
		/// </summary>
		private object readObject(BinaryReader din) {
			object anObject = null;

			long classType = VariableValueEncoding.read(din);

			switch ((int)classType) {	
				// Primitive codes pass false because the type code has just been consumed here,
				// and their values are not registered in the context.
				case TLEConstants.PRIMITIV_TYPE_BYTE:
					anObject = readPrimitiveByte(din, false);
					break;
				case TLEConstants.PRIMITIV_TYPE_SHORT:
					anObject = readPrimitiveShort(din, false);
					break;
				case TLEConstants.PRIMITIV_TYPE_INT:
					anObject = readPrimitiveInt(din, false);
					break;
				case TLEConstants.PRIMITIV_TYPE_LONG:
					anObject = readPrimitiveLong(din, false);
					break;
				case TLEConstants.PRIMITIV_TYPE_FLOAT:
					anObject = readPrimitiveFloat(din, false);
					break;
				case TLEConstants.PRIMITIV_TYPE_DOUBLE:
					anObject = readPrimitiveDouble(din, false);
					break;
				case TLEConstants.PRIMITIV_TYPE_BOOLEAN:
					anObject = readPrimitiveBoolean(din, false);
					break;
				case TLEConstants.PRIMITIV_TYPE_CHAR:
					anObject = readPrimitiveChar(din, false);
					break;
				case TLEConstants.OBJECT_TYPE_BYTE:
					anObject = readByte(din);
					break;
				case TLEConstants.OBJECT_TYPE_SHORT:
					anObject = readShort(din);
					break;
				case TLEConstants.OBJECT_TYPE_INTEGER:
					anObject = readInteger(din);
					break;
				case TLEConstants.OBJECT_TYPE_LONG:
					anObject = readLong(din);
					break;
				case TLEConstants.OBJECT_TYPE_FLOAT:
					anObject = readFloat(din);
					break;
				case TLEConstants.OBJECT_TYPE_DOUBLE:
					anObject = readDouble(din);
					break;
				case TLEConstants.OBJECT_TYPE_BOOLEAN:
					anObject = readBoolean(din);
					break;
				case TLEConstants.OBJECT_TYPE_CHARCTER:
					anObject = readCharacter(din);
					break;
				case TLEConstants.OBJECT_TYPE_STRING:
					anObject = readString(din);
					break;
				case TLEConstants.OBJECT_TYPE_TLE_OBJECT:
					anObject = readTLEObject(din);
					break;
				case TLEConstants.OBJECT_TYPE_THROWABLE:
					anObject = readThrowableObject(din);
					break;
				// Returns whatever the context resolves for an id read from the stream; nothing
				// new is registered.
				case TLEConstants.OBJECT_TYPE_REFERENCE:
					anObject = resolveObjectRef(din);
					break;
				case TLEConstants.OBJECT_TYPE_BYTE_ARRAY:
					anObject = readByteArray(din);
					break;
				case TLEConstants.OBJECT_TYPE_SHORT_ARRAY:
					anObject = readShortArray(din);
					break;
				case TLEConstants.OBJECT_TYPE_INT_ARRAY:
					anObject = readIntArray(din);
					break;
				case TLEConstants.OBJECT_TYPE_LONG_ARRAY:
					anObject = readLongArray(din);
					break;
				case TLEConstants.OBJECT_TYPE_FLOAT_ARRAY:
					anObject = readFloatArray(din);
					break;
				case TLEConstants.OBJECT_TYPE_DOUBLE_ARRAY:
					anObject = readDoubleArray(din);
					break;
				case TLEConstants.OBJECT_TYPE_BOOLEAN_ARRAY:
					anObject = readBooleanArray(din);
					break;
				case TLEConstants.OBJECT_TYPE_CHAR_ARRAY:
					anObject = readCharArray(din);
					break;
				// Unlike its neighbours, readArray reads through the _din field, which is the same
				// stream as din.
				case TLEConstants.OBJECT_TYPE_ARRAY:
					anObject = readArray();
					break;
				case TLEConstants.OBJECT_TYPE_VECTOR:
					anObject = readVectorObject(din);
					break;
				case TLEConstants.OBJECT_TYPE_HASHTABLE:
					anObject = readHashtableObject(din);
					break;
			}			

			return anObject;
		}
		/// <summary>
		/// Reads the dimension and the component type name, obtains an ITLEArray from
		/// TLEArrayFactory, and then lets that array read its own tags from this reader. Factory
		/// exceptions are rethrown as IOException, as are an unregistered type and a dimension
		/// outside 1 to getMaxSupportedDimention; for TLEObjectArray that limit is 3.
		/// </summary>
		private object readArray() { 
			int dimension = (int)VariableValueEncoding.read(_din);
			// The name must arrive as a string value; any other value type makes this cast throw
			// InvalidCastException.
			string componentType = (string)readObject();
						
			ITLEArray tleArray = null;
			try {
				tleArray = TLEArrayFactory.forComponentType(componentType);
			} catch (Exception e) {
				throw new IOException(e.ToString());
			}
			
			if (tleArray == null) 
				throw new IOException("ComponentType:[" + componentType +
						"] is not registred with TLEArrayFactory");
			
			if (dimension < 1 || dimension > tleArray.getMaxSupportedDimention()) 
				throw new IOException("ComponentType:[" + componentType + 
						"] does not suport Arrays of " + dimension + " dimention");
			
			tleArray.setDimention(dimension);
			
			tleArray.readFrom(this);
			// Returns the raw array, not the ITLEArray wrapper; TLEObjectArray.readFrom has
			// already registered that array in the context.
			return tleArray.getArrayImpl();
		}
		private object resolveObjectRef(BinaryReader din) { 
			int refID = (int)VariableValueEncoding.read(din);  
			
			return _context.resolveRefId(refID);
		}
		private bool readPrimitiveBoolean(BinaryReader din) {
			return readPrimitiveBoolean(din, true);
		}
		/// <summary>
		/// doVerifyType is false when readObject has already consumed the type code, and true for
		/// the public readers, which read and check the code here.
		/// </summary>
		private bool readPrimitiveBoolean(BinaryReader din, bool doVerifyType) {
			if (doVerifyType) {
				verifyType(din, TLEConstants.PRIMITIV_TYPE_BOOLEAN);
			}

			long encodedValue = readPrimitiveValue(din);
			
			// Any non-zero encoded value is true, e.g. 2 reads as true.
			return !(encodedValue == 0);
		}
		private byte readPrimitiveByte(BinaryReader din) {
			return readPrimitiveByte(din, true);
		}
		private byte readPrimitiveByte(BinaryReader din, bool doVerifyType) {
			if (doVerifyType) {
				verifyType(din, TLEConstants.PRIMITIV_TYPE_BYTE);
			}

			byte result = (byte)readPrimitiveValue(din);
			
			return result;
		}
		private char readPrimitiveChar(BinaryReader din) {
			return readPrimitiveChar(din, true);
		}
		private char readPrimitiveChar(BinaryReader din, bool doVerifyType) {
			if (doVerifyType) {
				verifyType(din, TLEConstants.PRIMITIV_TYPE_CHAR);
			}

			char result = (char)readPrimitiveValue(din);
			
			return result;
		}
		private double readPrimitiveDouble(BinaryReader din) {
			return readPrimitiveDouble(din, true);
		}
		private double readPrimitiveDouble(BinaryReader din, bool doVerifyType) {
			if (doVerifyType) {
				verifyType(din, TLEConstants.PRIMITIV_TYPE_DOUBLE);
			}

			double result = BitConverter.Int64BitsToDouble(readPrimitiveValue(din));
			
			return result;
		}
		private float readPrimitiveFloat(BinaryReader din) {
			return readPrimitiveFloat(din, true);
		}
		private float readPrimitiveFloat(BinaryReader din, bool doVerifyType) {
			if (doVerifyType) {
				verifyType(din, TLEConstants.PRIMITIV_TYPE_FLOAT);
			}

			// Casting to int keeps the low 32 bits, which hold the float's bit pattern.
			int encodedValue = (int)readPrimitiveValue(din);
			float result = BitConverter.ToSingle(BitConverter.GetBytes(encodedValue), 0);

			return result;
		}
		private int readPrimitiveInt(BinaryReader din) {
			return readPrimitiveInt(din, true);
		}
		private int readPrimitiveInt(BinaryReader din, bool doVerifyType) {
			if (doVerifyType) {
				verifyType(din, TLEConstants.PRIMITIV_TYPE_INT);
			}

			int result = (int)readPrimitiveValue(din);
			
			return result;
		}
		private long readPrimitiveLong(BinaryReader din) {
			return readPrimitiveLong(din, true);
		}
		private long readPrimitiveLong(BinaryReader din, bool doVerifyType) {
			if (doVerifyType) {
				verifyType(din, TLEConstants.PRIMITIV_TYPE_LONG);
			}

			long result = readPrimitiveValue(din);
			
			return result;
		}
		private short readPrimitiveShort(BinaryReader din) {
			return readPrimitiveShort(din, true);
		}
		private short readPrimitiveShort(BinaryReader din, bool doVerifyType) {
			if (doVerifyType) {
				verifyType(din, TLEConstants.PRIMITIV_TYPE_SHORT);
			}

			short result = (short)readPrimitiveValue(din);
			
			return result;
		}
		/// <summary>
		/// Reads the next type code and, when it differs from the expected one, throws IOException
		/// naming both codes through TLEConstants.TypeToString.
		/// </summary>
		private void verifyType(BinaryReader din, int expectedType) {
			int actualType = (int)VariableValueEncoding.read(din);

			if (actualType != expectedType) {
				string typeFound = TLEConstants.TypeToString(actualType);
				string expected = TLEConstants.TypeToString(expectedType);
				throw new IOException("Type mismatch: found=" + typeFound
						+ " expected=" + expected);
			}
		}
		//Assumes that all of the tag data has already been read in
		private long readPrimitiveValue(BinaryReader din) {
			// The value is a byte count followed by that many bytes, most significant first. Size
			// 2 with bytes 0x01 0x02 yields (0x01 << 8) | 0x02 = 258, and a count of zero throws
			// IOException.
			int size = (int)VariableValueEncoding.read(din);
			
			
			if (size == 0)
				throw new IOException();
			
			long result = 0;
			
			do {
				// Decrementing before the shift places the first byte at bit 8 * (size - 1) and
				// the last byte at bit 0.
				size--;
				// BinaryReader.ReadByte throws EndOfStreamException when the stream ends before
				// all size bytes are read.
				long currValue = din.ReadByte();
				
				currValue <<= (8 * size);
				result |= currValue;
			}while (size > 0);
			
			return result;
		}
		//Assumes that all of the tag data has already been read in
		private object readPrimitiveArrayValue(BinaryReader din, int type) {
			// size is a byte count checked against the remaining data, and the element counts
			// below divide it by the element width, e.g. size 12 gives three ints or one long.
			int size = readLength(din);

			switch (type) {
				case TLEConstants.OBJECT_TYPE_BYTE_ARRAY:
					byte[] byteArray = new byte[size];
					int offset = 0;
					// Read may return fewer bytes than requested, so the loop continues until the
					// array is full and treats a zero return as a truncated stream.
					while (offset < size) {
						int count = din.Read(byteArray, offset, size - offset);
						if (count <= 0)
							throw new EndOfStreamException();
						offset += count;
					}
					return byteArray;
				case TLEConstants.OBJECT_TYPE_SHORT_ARRAY:
					short[] shortArray = new short[size / 2];

					for (int i=0; i < shortArray.Length; i++) {
						// BinaryReader reads multi-byte elements in little-endian order, unlike
						// the most-significant-first order of readPrimitiveValue.
						shortArray[i] = din.ReadInt16();
					}

					return shortArray;
				case TLEConstants.OBJECT_TYPE_INT_ARRAY:
					int[] intArray = new int[size / 4];

					for (int i=0; i < intArray.Length; i++) {
						intArray[i] = din.ReadInt32();
					}

					return intArray;
				case TLEConstants.OBJECT_TYPE_LONG_ARRAY:
					long[] longArray = new long[size / 8];

					for (int i=0; i < longArray.Length; i++) {
						longArray[i] = din.ReadInt64();
					}

					return longArray;
				case TLEConstants.OBJECT_TYPE_FLOAT_ARRAY:
					float[] floatArray = new float[size / 4];

					for (int i=0; i < floatArray.Length; i++) {
						floatArray[i] = din.ReadSingle();
					}

					return floatArray;
				case TLEConstants.OBJECT_TYPE_DOUBLE_ARRAY:
					double[] doubleArray = new double[size / 8];

					for (int i=0; i < doubleArray.Length; i++) {
						doubleArray[i] = din.ReadDouble();
					}

					return doubleArray;
				case TLEConstants.OBJECT_TYPE_BOOLEAN_ARRAY:
					bool[] booleanArray = new bool[size];

					for (int i=0; i < booleanArray.Length; i++) {
						// Each boolean takes one byte, and BinaryReader.ReadBoolean treats any
						// non-zero byte as true.
						booleanArray[i] = din.ReadBoolean();
					}

					return booleanArray;
				case TLEConstants.OBJECT_TYPE_CHAR_ARRAY:
					char[] charArray = new char[size / 2];

					for (int i=0; i < charArray.Length; i++) {
						// Each char takes two bytes, read as a signed short and reinterpreted as a
						// UTF-16 code unit.
						charArray[i] = (char)din.ReadInt16();
					}

					return charArray;
			}

			// Reached only for a type without a case above.
			return null;
		}
		private short readShort(BinaryReader din) {
			short result = (short)readPrimitiveValue(din);

			addObjectToContext(result);
			return result;
		}
		private short[] readShortArray(BinaryReader din) {
			object ar = readPrimitiveArrayValue(din, TLEConstants.OBJECT_TYPE_SHORT_ARRAY);

			addObjectToContext(ar);
			return (short[])ar;
		}
		private string readString(BinaryReader din) { 
			// The bytes are read directly rather than through readByteArray, so only the decoded
			// string is registered, not the byte array.
			byte[] utf8Bytes = (byte[])readPrimitiveArrayValue(din, TLEConstants.OBJECT_TYPE_BYTE_ARRAY);
			string result = System.Text.Encoding.UTF8.GetString(utf8Bytes);
                		
			addObjectToContext(result);
 
			return result;
		}
		private int readTag(BinaryReader din) {
			return (int)VariableValueEncoding.read(din);
		}
		/// <summary>
		/// The id is read with type verification, so it must be encoded as a primitive long. The
		/// new object is registered before readFrom fills it, so its place in the context comes
		/// ahead of anything it contains. Every exception, including an IOException from the nested
		/// read, is rethrown as an IOException whose message is the original's ToString.
		/// </summary>
		private TLEObject readTLEObject(BinaryReader din) {
			try {
				long uid = readPrimitiveLong(din);

				//Get an instance of the TLEObject
				TLEObject dataObject = (TLEObject)TLEClassFactory.newInstanceFor(uid);
				addObjectToContext(dataObject);
                
				dataObject.readFrom(this);

				return dataObject;
			} catch (Exception e) {
				throw new IOException(e.ToString());
			}
		}
		private Exception readThrowableObject(BinaryReader din) { 
			try { 
				// Only the type name is read; no message or other fields follow, so the rebuilt
				// exception carries default state.
				string className = (string)readObject(din);

				Exception ex;
				//Create a Throwable object of the type read in 
				//If the type can't be loaded use Throwable
				Type objectType = null;
				try {
					// Type.GetType returns null for a name it cannot find; CreateInstance then
					// throws on the null, and the fallback below produces a plain Exception.
					objectType = Type.GetType(className);
				} catch (TypeLoadException) {
					objectType = typeof(Exception);
				} 
				
				// A resolvable type that is not an Exception is replaced by Exception, so the cast
				// below cannot fail on type grounds.
				if (objectType != null && !typeof(Exception).IsAssignableFrom(objectType)) {
					objectType = typeof(Exception);
				}
				
				try {
					// Types without a public parameterless constructor, or whose constructor
					// throws, also fall back to a plain Exception.
					ex = (Exception)Activator.CreateInstance(objectType);
				} catch (Exception) {
					ex = new Exception();
				}
				
				addObjectToContext(ex);
				return ex;
			} catch (Exception e) { 
				throw new IOException(e.ToString());
			}
		}
		private ArrayList readVectorObject(BinaryReader din) { 
			// size is an element count, but readLength compares it with the bytes remaining, so on
			// a seekable stream it cannot exceed that byte count.
			int size = readLength(din);
			ArrayList vector = new ArrayList(size);
			// The list is registered before its elements are read, the same order the hashtable
			// uses.
			addObjectToContext(vector);
			
			for (int i=0; i < size; i++) {
				Object obj = readObject(din);
				vector.Add(obj);
			}
			
			return vector;
		}

		//Reads a size or count and checks it against the data left in the stream
		private int readLength(BinaryReader din) {
			long size = VariableValueEncoding.read(din);

			// Rejects negative values and values beyond int.MaxValue before the cast to int below.
			if (size < 0 || size > int.MaxValue)
				throw new IOException("Invalid length: " + size);

			Stream stream = din.BaseStream;
			// Only seekable streams get this check. For example, with Length 100 and Position 90,
			// a size of 20 throws, while a non-seekable stream gets only the range check above.
			if (stream.CanSeek && size > stream.Length - stream.Position)
				throw new IOException("Length exceeds remaining data: " + size);

			return (int)size;
		}

		//Assumes that all of the tag data has already been read in
		private void skip(BinaryReader din) {
			//Reads the value and discards it
			readObject(din);
		}
	}
}
