/*
 * Defines the integer codes for each type the TLE format can carry, a second set of names with the
 * same values, and static helpers built on those codes. ObjectType maps a runtime object to one
 * code through ordered type checks, and IsObjectTLESerializable turns that mapping into a yes or
 * no answer by catching its exception. TypeToString goes the other way, from a code to a display
 * label. MinimumNumberOfBytes counts how many low-order bytes of an int or long carry information.
 * The class holds no state and cannot be instantiated.
 */
using System;
using System.Collections;

namespace net.torrora.bb.platform.utility.tle {
    /// <summary>
    /// Wire type codes for the TLE format. Boxed codes are the primitive code plus 18, so Integer
    /// is 3 + 18 = 21.
    /// </summary>
    internal sealed class TLEConstants {
        /// <summary>
        /// Primitive codes run 1 to 8, and every boxed code below is computed from one of them, so
        /// changing a primitive code also moves its boxed counterpart.
        /// </summary>
        internal const int PRIMITIV_TYPE_BYTE = 1;
        internal const int PRIMITIV_TYPE_SHORT = 2;
        internal const int PRIMITIV_TYPE_INT = 3;
        internal const int PRIMITIV_TYPE_LONG = 4;
        internal const int PRIMITIV_TYPE_FLOAT = 5;
        internal const int PRIMITIV_TYPE_DOUBLE = 6;
        internal const int PRIMITIV_TYPE_BOOLEAN = 7;
        internal const int PRIMITIV_TYPE_CHAR = 8;

        /// <summary>
        /// The reference and null codes sit between the primitive and boxed ranges, so the boxed
        /// byte code is 1 + 18 = 19.
        /// </summary>
        internal const int OBJECT_TYPE_REFERENCE = 17;
        internal const int OBJECT_TYPE_NULL = 18;
        internal const int OBJECT_TYPE_BYTE = PRIMITIV_TYPE_BYTE + 18;
        internal const int OBJECT_TYPE_SHORT = PRIMITIV_TYPE_SHORT + 18;
        internal const int OBJECT_TYPE_INTEGER = PRIMITIV_TYPE_INT + 18;
        internal const int OBJECT_TYPE_LONG = PRIMITIV_TYPE_LONG + 18;
        internal const int OBJECT_TYPE_FLOAT = PRIMITIV_TYPE_FLOAT + 18;
        internal const int OBJECT_TYPE_DOUBLE = PRIMITIV_TYPE_DOUBLE + 18;
        internal const int OBJECT_TYPE_BOOLEAN = PRIMITIV_TYPE_BOOLEAN + 18;
        /// <summary>
        /// The character code is 8 + 24 = 32, not 8 + 18, which makes String 33 and TLE object 34.
        /// </summary>
        internal const int OBJECT_TYPE_CHARCTER = PRIMITIV_TYPE_CHAR + 24;

        // IMPORTANT: OBJECT_TYPE_STRING, OBJECT_TYPE_TLE_OBJECT MUST BE PAIR
        // due to the evolved enums v4 compatibility.
        // alternative: check the package name during the Type resolution in the ObjectType evaluation
        internal const int OBJECT_TYPE_STRING = OBJECT_TYPE_CHARCTER + 1;
        /// <summary>
        /// This follows the string code, so it is 32 + 1 + 1 = 34, and a change to the character
        /// code moves both of them.
        /// </summary>
        internal const int OBJECT_TYPE_TLE_OBJECT = OBJECT_TYPE_STRING + 1;

        /// <summary>
        /// Arrays of primitives take 35 to 41 in order, while char[] is fixed at 48.
        /// </summary>
        internal const int OBJECT_TYPE_BYTE_ARRAY = 35;
        internal const int OBJECT_TYPE_SHORT_ARRAY = OBJECT_TYPE_BYTE_ARRAY + 1;
        internal const int OBJECT_TYPE_INT_ARRAY = OBJECT_TYPE_SHORT_ARRAY + 1;
        internal const int OBJECT_TYPE_LONG_ARRAY = OBJECT_TYPE_INT_ARRAY + 1;
        internal const int OBJECT_TYPE_FLOAT_ARRAY = OBJECT_TYPE_LONG_ARRAY + 1;
        internal const int OBJECT_TYPE_DOUBLE_ARRAY = OBJECT_TYPE_FLOAT_ARRAY + 1;
        internal const int OBJECT_TYPE_BOOLEAN_ARRAY = OBJECT_TYPE_DOUBLE_ARRAY + 1;
        /// <summary>
        /// This is set directly rather than following boolean[] at 41, so no constant here uses 42
        /// to 47.
        /// </summary>
        internal const int OBJECT_TYPE_CHAR_ARRAY = 48;

        /// <summary>
        /// ObjectType returns 49 for any array not matched by an exact primitive array check, for
        /// example string[], object[] or int[][].
        /// </summary>
        internal const int OBJECT_TYPE_ARRAY = 49;
        internal const int OBJECT_TYPE_VECTOR = 50;
        internal const int OBJECT_TYPE_HASHTABLE = 51;
        internal const int OBJECT_TYPE_THROWABLE = 52;

        // The names TLEWriter uses for the codes above.
        internal const int BytePrimitiveType = PRIMITIV_TYPE_BYTE;
        internal const int ShortPrimitiveType = PRIMITIV_TYPE_SHORT;
        internal const int IntPrimitiveType = PRIMITIV_TYPE_INT;
        internal const int LongPrimitiveType = PRIMITIV_TYPE_LONG;
        internal const int FloatPrimitiveType = PRIMITIV_TYPE_FLOAT;
        internal const int DoublePrimitiveType = PRIMITIV_TYPE_DOUBLE;
        internal const int BooleanPrimitiveType = PRIMITIV_TYPE_BOOLEAN;
        internal const int CharPrimitiveType = PRIMITIV_TYPE_CHAR;
        internal const int ObjectRefType = OBJECT_TYPE_REFERENCE;
        internal const int NullType = OBJECT_TYPE_NULL;
        internal const int ByteType = OBJECT_TYPE_BYTE;
        internal const int ShortType = OBJECT_TYPE_SHORT;
        internal const int IntType = OBJECT_TYPE_INTEGER;
        internal const int LongType = OBJECT_TYPE_LONG;
        internal const int FloatType = OBJECT_TYPE_FLOAT;
        internal const int DoubleType = OBJECT_TYPE_DOUBLE;
        internal const int BooleanType = OBJECT_TYPE_BOOLEAN;
        internal const int CharType = OBJECT_TYPE_CHARCTER;
        internal const int StringType = OBJECT_TYPE_STRING;
        internal const int TLEObjectType = OBJECT_TYPE_TLE_OBJECT;
        internal const int ByteArrayType = OBJECT_TYPE_BYTE_ARRAY;
        internal const int ShortArrayType = OBJECT_TYPE_SHORT_ARRAY;
        internal const int IntArrayType = OBJECT_TYPE_INT_ARRAY;
        internal const int LongArrayType = OBJECT_TYPE_LONG_ARRAY;
        internal const int FloatArrayType = OBJECT_TYPE_FLOAT_ARRAY;
        internal const int DoubleArrayType = OBJECT_TYPE_DOUBLE_ARRAY;
        internal const int BooleanArrayType = OBJECT_TYPE_BOOLEAN_ARRAY;
        internal const int CharArrayType = OBJECT_TYPE_CHAR_ARRAY;
        internal const int ArrayType = OBJECT_TYPE_ARRAY;
        internal const int VectorType = OBJECT_TYPE_VECTOR;
        internal const int HashtableType = OBJECT_TYPE_HASHTABLE;
        internal const int ThrowableType = OBJECT_TYPE_THROWABLE;
        /// <summary>TLEContext.refId's answer for an object not yet in the context.</summary>
        internal const int NotDefined = -1;

        /// <summary>
        /// The private constructor stops the class from being created, since it only exposes
        /// constants and static methods.
        /// </summary>
        private TLEConstants() {
        }

        /// <summary>
        /// Counts significant bytes from the highest nonzero byte. Example: 0x1234 gives 2, and any
        /// negative value gives 4.
        /// </summary>
        public static int MinimumNumberOfBytes(int value) {
            // Without this early return a zero value would never stop the loop below, because no
            // mask can match a zero value; zero still needs one byte.
            if (value == 0) {
                return 1;
            }
            // Shifting a negative mask right is arithmetic, so the high bits stay set; this still
            // ends because value is nonzero.
            int mask = unchecked((int)0xFF000000);
            int minNumberOfBytes = 4; // ie sizeof(int)
            // The mask gains high bits as it shifts, so each test covers the whole upper part of
            // the value. Trace for 0x1234: 0xFF000000 misses, count 3; 0xFFFF0000 misses, count 2;
            // 0xFFFFFF00 hits 0x1200, so the result is 2.
            while ((mask & value) == 0) {
                mask >>= 8;
                minNumberOfBytes--;
            }
            return minNumberOfBytes;
        }

        /// <summary>
        /// Example: 0x1_00000000 has high = 1, so the result is 1 + 4 = 5: below a nonzero high
        /// part the low part takes all four bytes.
        /// </summary>
        public static int MinimumNumberOfBytes(long value) {
            // The arithmetic shift makes high equal to -1 for any negative long, so such values
            // take 4 + 4 = 8 bytes.
            int high = (int)(value >> 32);
            // The cast keeps only the bit pattern, so 0xFFFFFFFF becomes low = -1 with high = 0,
            // and the result is 4.
            int low = (int)(value & 0xFFFFFFFF);
            int totalBytes = 0;
            if (high != 0) {
                return MinimumNumberOfBytes(high) + 4;
            }
            // This is reached only when high is zero, so the result lies between 1 and 4.
            totalBytes += MinimumNumberOfBytes(low);
            return totalBytes;
        }

        /// <summary>
        /// Checks run in order: exact primitive and array types come first, then any other array,
        /// then the exact ArrayList and Hashtable types, and only then subclass matches. An
        /// ArrayList subclass is therefore not treated as a Vector.
        /// </summary>
        public static int ObjectType(object anObject) {
            // Null is checked first, so it gets code 18 and GetType is never called on it.
            if (anObject == null)
                return OBJECT_TYPE_NULL;

            Type aClass = anObject.GetType();
            // These are exact type comparisons, so an enum value, whose runtime type is the enum
            // itself, does not match its underlying integer type. The same holds for sbyte,
            // ushort, uint, ulong and decimal. All of these fall through to the exception.
            if (aClass.Equals(typeof(Byte)))
                return OBJECT_TYPE_BYTE;
            if (aClass.Equals(typeof(Int16)))
                return OBJECT_TYPE_SHORT;
            if (aClass.Equals(typeof(Int32)))
                return OBJECT_TYPE_INTEGER;
            if (aClass.Equals(typeof(Int64)))
                return OBJECT_TYPE_LONG;
            if (aClass.Equals(typeof(float)))
                return OBJECT_TYPE_FLOAT;
            if (aClass.Equals(typeof(double)))
                return OBJECT_TYPE_DOUBLE;
            if (aClass.Equals(typeof(bool)))
                return OBJECT_TYPE_BOOLEAN;
            if (aClass.Equals(typeof(char)))
                return OBJECT_TYPE_CHARCTER;
            if (aClass.Equals(typeof(String)))
                return OBJECT_TYPE_STRING;
            if (aClass.Equals(typeof(byte[])))
                return OBJECT_TYPE_BYTE_ARRAY;
            if (aClass.Equals(typeof(Int16[])))
                return OBJECT_TYPE_SHORT_ARRAY;
            if (aClass.Equals(typeof(int[])))
                return OBJECT_TYPE_INT_ARRAY;
            if (aClass.Equals(typeof(Int64[])))
                return OBJECT_TYPE_LONG_ARRAY;
            if (aClass.Equals(typeof(float[])))
                return OBJECT_TYPE_FLOAT_ARRAY;
            if (aClass.Equals(typeof(double[])))
                return OBJECT_TYPE_DOUBLE_ARRAY;
            if (aClass.Equals(typeof(bool[])))
                return OBJECT_TYPE_BOOLEAN_ARRAY;
            if (aClass.Equals(typeof(char[])))
                return OBJECT_TYPE_CHAR_ARRAY;
            // IsArray catches every array left over, including multi-dimensional arrays.
            if (aClass.IsArray)
                return OBJECT_TYPE_ARRAY;
            if (aClass.Equals(typeof(ArrayList)))
                return OBJECT_TYPE_VECTOR;
            // A Hashtable subclass is not given this code. It reaches the TLEObject and Exception
            // tests below and throws if it matches neither.
            if (aClass.Equals(typeof(Hashtable)))
                return OBJECT_TYPE_HASHTABLE;
            // These use is, so subclasses match. An object that is both a TLEObject and an
            // Exception gets 34, because this test comes first.
            if (anObject is TLEObject)
                return OBJECT_TYPE_TLE_OBJECT;
            if (anObject is Exception)
                return OBJECT_TYPE_THROWABLE;
            // Any type not matched above is rejected with an exception.
            throw new ArgumentException("Class=" + aClass + " isn't TLE serializable");
        }

        /// <summary>
        /// Null counts as serializable, because ObjectType returns the null code for it rather than
        /// throwing.
        /// </summary>
        public static bool IsObjectTLESerializable(object anObject) {
            try {
                // Serializability is tested by attempting the classification and catching the
                // exception.
                ObjectType(anObject);
                return true;
            } catch {
                return false;
            }
        }

        public static String TypeToString(int type) {
            int which = type;
            // Only the original codes appear as case labels. The alias constants share their
            // values, so a case for an alias would duplicate a label and fail to compile.
            switch (which) {
            case PRIMITIV_TYPE_BYTE:
                return "byte";
            case PRIMITIV_TYPE_SHORT:
                return "short";
            case PRIMITIV_TYPE_INT:
                return "int";
            case PRIMITIV_TYPE_LONG:
                return "long";
            case PRIMITIV_TYPE_FLOAT:
                return "float";
            case PRIMITIV_TYPE_DOUBLE:
                return "double";
            case PRIMITIV_TYPE_BOOLEAN:
                return "boolean";
            case PRIMITIV_TYPE_CHAR:
                return "char";
            case OBJECT_TYPE_REFERENCE:
                return "reference";
            case OBJECT_TYPE_NULL:
                // The null code is shown as Void.
                return "Void";
            case OBJECT_TYPE_BYTE:
                return "Byte";
            case OBJECT_TYPE_SHORT:
                return "Short";
            case OBJECT_TYPE_INTEGER:
                // The labels are not .NET type names: code 21 gives Integer rather than Int32, and
                // code 51 gives HashMap for a Hashtable.
                return "Integer";
            case OBJECT_TYPE_LONG:
                return "Long";
            case OBJECT_TYPE_FLOAT:
                return "Float";
            case OBJECT_TYPE_DOUBLE:
                return "Double";
            case OBJECT_TYPE_BOOLEAN:
                return "Boolean";
            case OBJECT_TYPE_CHARCTER:
                return "CHARCTER";
            case OBJECT_TYPE_STRING:
                return "String";
            case OBJECT_TYPE_TLE_OBJECT:
                return "Object";
            case OBJECT_TYPE_BYTE_ARRAY:
                return "byte[]";
            case OBJECT_TYPE_SHORT_ARRAY:
                return "short[]";
            case OBJECT_TYPE_INT_ARRAY:
                return "int[]";
            case OBJECT_TYPE_LONG_ARRAY:
                return "long[]";
            case OBJECT_TYPE_FLOAT_ARRAY:
                return "float[]";
            case OBJECT_TYPE_DOUBLE_ARRAY:
                return "double[]";
            case OBJECT_TYPE_BOOLEAN_ARRAY:
                return "boolean[]";
            case OBJECT_TYPE_CHAR_ARRAY:
                return "char[]";
            case OBJECT_TYPE_ARRAY:
                return "Array";
            case OBJECT_TYPE_VECTOR:
                return "Vector";
            case OBJECT_TYPE_HASHTABLE:
                return "HashMap";
            case OBJECT_TYPE_THROWABLE:
                return "Throwable";
            default:
                // Any value without a constant, such as 0, 9 to 16, or 42 to 47, gets this
                // fallback label instead of an exception.
                return "Unknowen";
            }
        }
    }
}
