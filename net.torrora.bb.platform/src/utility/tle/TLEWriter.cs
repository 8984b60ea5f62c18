using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using net.torrora.bb.platform.utility;

namespace net.torrora.bb.platform.utility.tle
{
	/// <summary>
	/// TLEWriter implements the encoding of a java object according to the TLE Format as defined by the TLE specification.
	/// TLEWriter maintains a mapping of the serial identifications of objects, which can include Object References to avoid infinite loops for cyclic references in the object graph,
	/// as well as to allow for optimization such that the TLE format supports a lesser number of bytes required to emit a data type for subsequent data fields.
	/// The optimizations currently supported by the TLE format are integers, shorts, and longs must be minimally encoded. The use of TLEWriter will keep the resulting TLE format minimal per this requirement.
	/// </summary>
	public class TLEWriter 
	{
		/// <summary>
		/// Identity map of objects already written in this stream; a later write of the same object
		/// becomes an ObjectRef carrying its id.
		/// </summary>
		private TLEContext _context;
		private BinaryWriter _dout;
		//
		// === Constructors === //
		//
		public static TLEWriter toTLEWriter(BinaryWriter dataOutput) 
		{
			return new TLEWriter(dataOutput);
		}
		
		public TLEWriter(BinaryWriter dout) : this(dout, null)
		{ }

		/// <summary>
		/// A null context starts a fresh map; pass a shared context so references resolve across
		/// several writers on one stream.
		/// </summary>
		public TLEWriter(BinaryWriter dout, TLEContext context) 
		{
			_dout = dout;
			if (context == null) {
				_context = new TLEContext();
			} else {
				_context = context;
			}
		}
		
		//
		// === Methods === //
		//
		public virtual bool isTLESerializable(object anObject)
		{
			return TLEConstants.IsObjectTLESerializable(anObject);
		}
	
		public virtual void addObjectToContext(Object anObject) 
		{
			_context.addObject(anObject);
		}

		/// <summary>
		/// Writes only the tag number as a variable-length value, with no type or payload after it.
		/// </summary>
		public virtual void writeTag(int tag) 
		{
			writeTag(_dout, tag);
		}

		/// <summary>
		/// The public primitive writers always emit tag and primitive type code and never add the
		/// value to the context, so repeated primitives are never written as references.
		/// </summary>
		public virtual void writeBoolean(int tag, bool v) 
		{
			writePrimitiveBoolean(_dout, tag, v, true, true);
		}

		public virtual void writeByte(int tag, int v) 
		{
			writePrimitiveByte(_dout, tag, (byte) v, true, true);
		}

		public virtual void writeChar(int tag, int v) 
		{
			writePrimitiveChar(_dout, tag, (char) v, true, true);
		}

		public virtual void writeDouble(int tag, double v) 
		{
			writePrimitiveDouble(_dout, tag, v, true, true);
		}

		public virtual void writeFloat(int tag, float v) 
		{
			writePrimitiveFloat(_dout, tag, v, true, true);
		}

		public virtual void writeInt(int tag, int v) 
		{
			writePrimitiveInt(_dout, tag, v, true, true);
		}

		public virtual void writeLong(int tag, long v) 
		{
			writePrimitiveLong(_dout, tag, v, true, true);
		}

		public virtual void writeShort(int tag, short v) 
		{
			writePrimitiveShort(_dout, tag, v, true, true);
		}

		/// <summary>
		/// Boxed or reference values go through the context, so an object already written is
		/// emitted as a reference instead of again.
		/// </summary>
		public virtual void writeObject(int tag, Object anObject) 
		{
			writeObject(_dout, tag, anObject);
		}

		private void writeBoolean(BinaryWriter dout, int tag, bool v, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// write Boolean
			VariableValueEncoding.write(dout, TLEConstants.BooleanType);
		
			// Write 0/1
			writePrimitiveValue(dout, v ? 1 : 0);
		
			// Add this object in the context.
			addObjectToContext(v);
		}
	
		private void writeBooleanArray(BinaryWriter dout, int tag, Array v, int offset, int length, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// write Boolean
			VariableValueEncoding.write(dout, TLEConstants.BooleanArrayType);
			
			// Write the complete Boolean array
			writePrimitiveArrayValue(dout, v, offset, length);
		
			// Add this object in the context.
			addObjectToContext(v);
		}

		private void writeByte(BinaryWriter dout, int tag, byte v, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// write Byte
			VariableValueEncoding.write(dout, TLEConstants.ByteType);
		
			// 
			// Set v prior to calling minimumNumberOfBytesToWrite()
			long l = 0;
			// Widening through uint keeps the byte non-negative, so 0xFF is written as 255 in one
			// byte rather than as a sign-extended -1.
			l |= (uint) v;
			// Write v
			writePrimitiveValue(dout, l);
		
			// Add this object in the context.
			addObjectToContext(v);
		}
		
		private void writeByteArray(BinaryWriter dout, int tag, Array v, int offset, int length, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// write Byte array
			VariableValueEncoding.write(dout, TLEConstants.ByteArrayType);
			
			// Write the complete Byte array
			writePrimitiveArrayValue(dout, v, offset, length);
			
			// Add this object in the context.
			addObjectToContext(v);
		}

		/// <summary>
		/// A length of -1 means "from offset to the array's end is the whole array": it takes the
		/// full array length, not Length - offset. Element types not listed write nothing.
		/// </summary>
		private void writePrimitiveArrayValue(BinaryWriter dout, Object v, int offset, int length)
		{
			if (v is byte[]) 
			{
				byte[] bv = (byte[]) v;
				if (length == -1) {
					length = bv.Length;
				}

				// Write the array length
				VariableValueEncoding.write(dout, length);

				// Byte arrays are written raw; the prefix is the element count, which equals the
				// byte count.
				dout.Write(bv, offset, length);
				return;
			}
			if (v is bool[]) {
				bool[] ba = (bool[]) v;
				if (length == -1) {
					length = ba.Length;
				}
				// Write the array length
				VariableValueEncoding.write(dout, length);
				int index = offset;
				while (length-- > 0) 
				{
					// Each bool is one byte from BinaryWriter, so the prefix (element count)
					// equals the byte count.
					dout.Write(ba[index++]);
				}
				return;
			}
			if (v is short[]) 
			{
				short[] sv = (short[]) v;
				if (length == -1) 
				{
					length = sv.Length;
				}
				// Write the array length
				VariableValueEncoding.write(dout, 2 * length);
				int index = offset;
				while (length-- > 0) 
				{
					dout.Write(sv[index++]);
				}
				return;
			}
			if (v is char[]) 
			{
				char[] cv = (char[]) v;
				if (length == -1) 
				{
					length = cv.Length;
				}
				// Write the array length
				VariableValueEncoding.write(dout, 2 * length);
				int index = offset;
				while (length-- > 0) 
				{
					dout.Write((short) cv[index++]);
				}
				return;
			}
			if (v is int[]) 
			{
				int[] iv = (int[]) v;
				if (length == -1) {
					length = iv.Length;
				}

				// Write the array length
				VariableValueEncoding.write(dout, 4 * length);

				int index = offset;
				while (length-- > 0) 
				{
					dout.Write(iv[index++]);
				}
				return;
			}
			if (v is long[]) 
			{
				long[] lv = (long[]) v;
				if (length == -1) 
				{
					length = lv.Length;
				}

				// Write the array length
				VariableValueEncoding.write(dout, 8 * length);

				int index = offset;
				while (length-- > 0) 
				{
					dout.Write(lv[index++]);
				}
				return;
			}
			if (v is float[])
			{
				float[] fv = (float[]) v;
				if (length == -1) 
				{
					length = fv.Length;
				}

				// Write the array length
				VariableValueEncoding.write(dout, 4 * length);

				int index = offset;
				while (length-- > 0) 
				{
					dout.Write(fv[index++]);
				}
				return;
			}
			if (v is double[])
			{
				double[] dv = (double[]) v;
				if (length == -1) 
				{
					length = dv.Length;
				}

				// Write the array length
				VariableValueEncoding.write(dout, 8 * length);

				int index = offset;
				while (length-- > 0) 
				{
					dout.Write(dv[index++]);
				}
				return;
			}
		}
	
		private void writeCharacter(BinaryWriter dout, int tag, char v, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// write Character
			VariableValueEncoding.write(dout, TLEConstants.CharType);
			// Write v
			// 
			// Set v prior to calling minimumNumberOfBytesToWrite()
			long l = 0;
			l |= (uint) v;
			// Write v
			writePrimitiveValue(dout, l);
		
			// Add this object in the context.
			addObjectToContext(v);
		}
		
		private void writeCharArray(BinaryWriter dout, int tag, Array v, int offset, int length, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// write Char array
			VariableValueEncoding.write(dout, TLEConstants.CharArrayType);
			
			// Write the complete Char array
			writePrimitiveArrayValue(dout, v, offset, length);
			
			// Add this object in the context.
			addObjectToContext(v);
		}
		
		private void writeDouble(BinaryWriter dout, int tag, double v, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// write Double
			VariableValueEncoding.write(dout, TLEConstants.DoubleType);
			
			// Boxed doubles are written as 8 raw bytes with no length prefix, unlike the primitive
			// double path.
			dout.Write(v);
			// Add this object in the context.
			addObjectToContext(v);
		}
		
		private void writeDoubleArray(BinaryWriter dout, int tag, Array v, int offset, int length, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// write Double array
			VariableValueEncoding.write(dout, TLEConstants.DoubleArrayType);
			
			// Write the complete Double array
			writePrimitiveArrayValue(dout, v, offset, length);
			
			// Add this object in the context.
			addObjectToContext(v);
		}
		
		private void writeFloat(BinaryWriter dout, int tag, float v, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// write Float
			VariableValueEncoding.write(dout, TLEConstants.FloatType);

			// Write v
			writePrimitiveValue(dout, BitConverter.ToInt32(BitConverter.GetBytes(v), 0));
			// Add this object in the context.
			addObjectToContext(v);
		}
		
		private void writeFloatArray(BinaryWriter dout, int tag, Array v, int offset, int length, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// write Float array
			VariableValueEncoding.write(dout, TLEConstants.FloatArrayType);
			
			// Write the complete Float array
			writePrimitiveArrayValue(dout, v, offset, length);
			
			// Add this object in the context.
			addObjectToContext(v);
		}
		
		private void writeHashtableObject(BinaryWriter dout, int tag, Hashtable aMap, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// write Map
			VariableValueEncoding.write(dout, TLEConstants.HashtableType);
			// write Map length
			int len = aMap.Count;
			// The entry count comes before the entries; a reader expects exactly this many
			// key/value pairs.
			VariableValueEncoding.write(dout, len);
			// Add map in the context.
			addObjectToContext(aMap);
			// write each mapped object
			IEnumerator it = aMap.Keys.GetEnumerator();
			while (it.MoveNext()) {
				Object key = it.Current;
				Object value = aMap[key];
				// Keys and values are untagged; each is a full typed value and can itself be a
				// reference.
				writeObject(dout, 0, key, 0, -1, false);
				writeObject(dout, 0, value, 0, -1, false);
			}
		}
		
		private void writeIntArray(BinaryWriter dout, int tag, Array v, int offset, int length, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// write Integer array
			VariableValueEncoding.write(dout, TLEConstants.IntArrayType);
			
			// Write the complete Integer array
			writePrimitiveArrayValue(dout, v, offset, length);
			
			// Add this object in the context.
			addObjectToContext(v);
		}
		
		private void writeInteger(BinaryWriter dout, int tag, int v, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// write Integer
			VariableValueEncoding.write(dout, TLEConstants.IntType);
			
			// Write v
			writePrimitiveValue(dout, v);

			// Add this object in the context.
			addObjectToContext(v);
		}
	
		private void writeNullObject(BinaryWriter dout, int tag, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// Also the fallback for any value whose type has no case below, so such values read
			// back as null.
			VariableValueEncoding.write(dout, TLEConstants.NullType);
		}
		
		private void writeLong(BinaryWriter dout, int tag, long v, bool doWriteTag) 
		{	
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// write Long
			VariableValueEncoding.write(dout, TLEConstants.LongType);
		
			// Write v
			writePrimitiveValue(dout, v);
		
			// Add this object in the context.
			addObjectToContext(v);
		}
	
		private void writeLongArray(BinaryWriter dout, int tag, Array v, int offset, int length, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// write Long array
			VariableValueEncoding.write(dout, TLEConstants.LongArrayType);
		
			// Write the complete Long array
			writePrimitiveArrayValue(dout, v, offset, length);
		
			// Add this object in the context.
			addObjectToContext(v);
		}
	
		/// <summary>
		/// Shared dispatcher. off and len only apply to primitive arrays; the other types ignore
		/// them.
		/// </summary>
		private void writeObject(BinaryWriter dout, int tag, Object anObject, int off, int len, bool doWriteTag) 
		{
			// The reference check runs before the type switch, so repeated strings and boxed
			// values are also written as references.
			int refId = _context.refId(anObject);
			if (refId != TLEConstants.NotDefined) 
			{
				writeObjectRef(dout, tag, refId, doWriteTag);
				return;
			}

			int typeVal = TLEConstants.ObjectType(anObject);
			// The writeXXX methods below take care of adding objects into the context
			switch (typeVal) 
			{
				case TLEConstants.BooleanType:
					writeBoolean(dout, tag, (bool)anObject, doWriteTag);
					break;
				case TLEConstants.ByteType:
					writeByte(dout, tag, (byte)anObject, doWriteTag);
					break;
				case TLEConstants.ShortType:
					writeShort(dout, tag, (short)anObject, doWriteTag);
					break;
				case TLEConstants.CharType:
					writeCharacter(dout, tag, (char)anObject, doWriteTag);
					break;
				case TLEConstants.IntType:
					writeInteger(dout, tag, (int)anObject, doWriteTag);
					break;
				case TLEConstants.LongType:
					writeLong(dout, tag, (long)anObject, doWriteTag);
					break;
				case TLEConstants.FloatType:
					writeFloat(dout, tag, (float)anObject, doWriteTag);
					break;
				case TLEConstants.DoubleType:
					writeDouble(dout, tag, (double)anObject, doWriteTag);
					break;
				case TLEConstants.StringType:
					writeString(dout, tag, (string)anObject, doWriteTag);
					break;
				case TLEConstants.TLEObjectType:
					writeTLEObject(dout, tag, (TLEObject)anObject, doWriteTag);
					break;
				case TLEConstants.ThrowableType:
					writeThrowableObject(dout, tag, (Exception)anObject, doWriteTag);
					break;
				case TLEConstants.ByteArrayType:
					writeByteArray(dout, tag, (Array)anObject, off, len, doWriteTag);
					break;
				case TLEConstants.ShortArrayType:
					writeShortArray(dout, tag, (Array)anObject, off, len, doWriteTag);
					break;
				case TLEConstants.IntArrayType:
					writeIntArray(dout, tag, (Array)anObject, off, len, doWriteTag);
					break;
				case TLEConstants.LongArrayType:
					writeLongArray(dout, tag, (Array)anObject, off, len, doWriteTag);
					break;
				case TLEConstants.FloatArrayType:
					writeFloatArray(dout, tag, (Array)anObject, off, len, doWriteTag);
					break;
				case TLEConstants.DoubleArrayType:
					writeDoubleArray(dout, tag, (Array)anObject, off, len, doWriteTag);
					break;
				case TLEConstants.BooleanArrayType:
					writeBooleanArray(dout, tag, (Array)anObject, off, len, doWriteTag);
					break;
				case TLEConstants.CharArrayType:
					writeCharArray(dout, tag, (Array)anObject, off, len, doWriteTag);
					break;
				case TLEConstants.ArrayType:
					writeArray(dout, tag, anObject, doWriteTag);
					break;
				case TLEConstants.VectorType:
					writeVectorObject(dout, tag, (ArrayList)anObject, doWriteTag);
					break;
				case TLEConstants.HashtableType:
					writeHashtableObject(dout, tag, (Hashtable)anObject, doWriteTag);
					break;
				default:
					writeNullObject(dout, tag, doWriteTag);
				break;
			}
		}

		private void writeObject(BinaryWriter dout, int tag, Object anObject) 
		{
			writeObject(dout, tag, anObject, 0, -1, true);
		}

		private void writeObject(BinaryWriter dout, int tag, Object anObject, bool doWriteTag) 
		{
			writeObject(dout, tag, anObject, 0, -1, doWriteTag);
		}
		
		/// <summary>
		/// Layout: ArrayType, dimension, component type name as an untagged string, then whatever
		/// the registered ITLEArray writes.
		/// </summary>
		private void writeArray(BinaryWriter dout, int tag, Object anArrayObject, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}

			String TLEArrayImplClassName = anArrayObject.GetType().Name;
			VariableValueEncoding.write(dout, TLEConstants.ArrayType);
			// Array dimention
			int dim = TLEObjectArray.getDimension(TLEArrayImplClassName);
			VariableValueEncoding.write(dout, dim);
			// Array ComponentType
			String dataType = TLEObjectArray.getComponentType(TLEArrayImplClassName);

			ITLEArray tleArray = null;
			try {
				// Failures in the factory are rethrown as IOException, so callers only need to
				// handle I/O errors.
				tleArray = TLEArrayFactory.forComponentType(dataType);
			} catch (Exception e) {
				throw new IOException(e.ToString());
			}
			if (tleArray == null) {
				throw new IOException("ComponentType:[" + dataType + "] is not registred with TLEArrayFactory");
			}
			// Dimensions above what the handler declares are rejected before anything after the
			// dimension is written.
			if (dim > tleArray.getMaxSupportedDimention()) {
				throw new IOException("ComponentType:[" + dataType + "] does not suport Arrays of " + dim + " dimention");
			}
			writeObject(dout, 0, dataType, false);
		
			tleArray.setDimention(dim);
			tleArray.setArrayImpl(anArrayObject);
			tleArray.writeTo(this);
		}
		
		private void writeObjectRef(BinaryWriter dout, int tag, int refId, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			VariableValueEncoding.write(dout, TLEConstants.ObjectRefType);
			VariableValueEncoding.write(dout, refId);
		}

		private void writePrimitiveBoolean(BinaryWriter dout, int tag, bool v, bool doWriteTag, bool writeType) 
		{
			long l = 0;
			// Set v prior to calling minimumNumberOfBytesToWrite()
			l |= (uint) (v ? 1 : 0);
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			if (writeType) 
			{
				VariableValueEncoding.write(dout, TLEConstants.BooleanPrimitiveType);
			}
			// Write value
			writePrimitiveValue(dout, l);
		}
		
		private void writePrimitiveByte(BinaryWriter dout, int tag, byte v, bool doWriteTag, bool writeType) 
		{
			long l = 0;
			// Set v prior to calling minimumNumberOfBytesToWrite()
			l |= (uint) v;
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			if (writeType) 
			{
				VariableValueEncoding.write(dout, TLEConstants.BytePrimitiveType);
			}
			// Write value
			writePrimitiveValue(dout, l);
		}
		
		private void writePrimitiveChar(BinaryWriter dout, int tag, char v, bool doWriteTag, bool writeType) 
		{
			long l = 0;
			// Set v prior to calling minimumNumberOfBytesToWrite()
			l |= (uint) v;
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			if (writeType) 
			{
				VariableValueEncoding.write(dout, TLEConstants.CharPrimitiveType);
			}
			// Write v
			writePrimitiveValue(dout, l);
		}
		
		private void writePrimitiveDouble(BinaryWriter dout, int tag, double v, bool doWriteTag, bool writeType) 
		{
			// The IEEE bit pattern is written through the minimal-length path, so 0.0 takes one
			// byte and negative doubles take eight.
			long l = BitConverter.DoubleToInt64Bits(v);
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			if (writeType) 
			{
				VariableValueEncoding.write(dout, TLEConstants.DoublePrimitiveType);
			}
			// Write v
			writePrimitiveValue(dout, l);
		}
		
		private void writePrimitiveFloat(BinaryWriter dout, int tag, float v, bool doWriteTag, bool writeType) 
		{
			// The result of this call is discarded; the value written below is the 4 raw bytes
			// from BinaryWriter with no length prefix.
			Utility.floatToIntBits(v);
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			if (writeType) 
			{
				VariableValueEncoding.write(dout, TLEConstants.FloatPrimitiveType);
			}
			dout.Write(v);
		}
		
		private void writePrimitiveInt(BinaryWriter dout, int tag, int v, bool doWriteTag, bool writeType) 
		{
			long l = v;
			
			// write integer type
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			if (writeType) 
			{
				VariableValueEncoding.write(dout, TLEConstants.IntPrimitiveType);
			}
			writePrimitiveValue(dout, l);
		}
	
		private void writePrimitiveLong(BinaryWriter dout, int tag, long v, bool doWriteTag, bool writeType) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			if (writeType) 
			{
				VariableValueEncoding.write(dout, TLEConstants.LongPrimitiveType);
			}
			// write v
			writePrimitiveValue(dout, v);
		}
		
		private void writePrimitiveShort(BinaryWriter dout, int tag, short v, bool doWriteTag, bool writeType) 
		{
			long l = v;
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			if (writeType) 
			{
				VariableValueEncoding.write(dout, TLEConstants.ShortPrimitiveType);
			}
			// Write value
			writePrimitiveValue(dout, l);
		}
		
		/// <summary>
		/// Writes a length byte count and then that many bytes, most significant first. Example:
		/// 0x1234 becomes length 2, then 0x12 0x34.
		/// </summary>
		private void writePrimitiveValue(BinaryWriter dout, long v) 
		{
			int len = TLEConstants.MinimumNumberOfBytes(v);
			VariableValueEncoding.write(dout, len);

			// The do/while writes at least one byte, so a length of 0 still emits a byte.
			do 
			{
				len--;
				int intVal = (int) (v >> (8 * len)) & 0xFF;
				dout.Write((byte) intVal);
			} while (len > 0);		
		}

		private void writeShort(BinaryWriter dout, int tag, short v, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// write short
			VariableValueEncoding.write(dout, TLEConstants.ShortType);
		
			// Write v
			long l = v;
			writePrimitiveValue(dout, l);

			// Add this object in the context.
			addObjectToContext(v);
		}
	
		private void writeShortArray(BinaryWriter dout, int tag, Array v, int offset, int length, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// write Short array
			VariableValueEncoding.write(dout, TLEConstants.ShortArrayType);
		
			// Write the complete Short array
			writePrimitiveArrayValue(dout, v, offset, length);
		
			// Add this object in the context.
			addObjectToContext(v);
		}
	
		private void writeString(BinaryWriter dout, int tag, string v, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// write String
			VariableValueEncoding.write(dout, TLEConstants.StringType);


			byte[] charBuf = new UTF8Encoding().GetBytes(v);

			writePrimitiveArrayValue(dout, charBuf, 0, -1);

			// Add this object in the context.
			addObjectToContext(v);
		}
	
		private void writeTag(BinaryWriter dout, int tag) 
		{
			VariableValueEncoding.write(dout, tag);
		}
	
		private void writeTLEObject(BinaryWriter dout, int tag, TLEObject aTLEObject, bool doWriteTag) 
		{
			long serialID = aTLEObject.getTLESerialUID();
		
			// A serial UID of 0 is rejected before any byte is written, so a failed call leaves
			// nothing half written.
			if (serialID == 0) 
			{
				throw new ArgumentException("Invalid TLE serial ID");
			}
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// write the type
			VariableValueEncoding.write(dout, TLEConstants.TLEObjectType);
		
			// write the serialId.
			writePrimitiveLong(dout, 0, serialID, false, true);
		
			// Add this object in the context.
			addObjectToContext(aTLEObject);
			// The object is already in the context here, so self references inside writeTo become
			// references.
			aTLEObject.writeTo(this);
		}
	
		private void writeThrowableObject(BinaryWriter dout, int tag, Exception aThrowable, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			VariableValueEncoding.write(dout, TLEConstants.ThrowableType);
			// Only the type's short name is written; message and stack trace are not.
			writeObject(dout, 0, aThrowable.GetType().Name, false);
			addObjectToContext(aThrowable);
		}
		
		private void writeVectorObject(BinaryWriter dout, int tag, ArrayList aVector, bool doWriteTag) 
		{
			if (doWriteTag) 
			{
				writeTag(dout, tag);
			}
			// write Vector
			VariableValueEncoding.write(dout, TLEConstants.VectorType);
			// write vector length
			int len = aVector.Count;
			VariableValueEncoding.write(dout, len);
	
			// Add vector to the context
			addObjectToContext(aVector);
	
			// write each object in the vector
			int count = 0;
			while (len-- > 0) 
			{
				Object o = aVector[count++];
				writeObject(dout, 0, o, 0, -1, false);
			}
		}
	}
}
