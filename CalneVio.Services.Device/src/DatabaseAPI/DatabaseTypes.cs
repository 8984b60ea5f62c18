/*
 * Small value wrappers that give database identifiers, tags, header fields, flags, handles and
 * versions their own types, so one kind cannot be passed where another is expected. Each wraps one
 * primitive set by its constructor, == and != compare only that primitive, and a default instance
 * wraps zero.
 */
namespace CalneVio.Services.Device.DatabaseAPI
{
    using System;

	// Used for unique IDs within databases
	public struct UniqueId
    {
        public UniqueId(uint value)
        {
            _value = value;
        }

        // The native record keeps the uid as a signed int (CalneVio.ManagedCertSyncLib DbAccessHelper).
        public UniqueId(int value) : this((uint)value) { }

		public static bool operator==(UniqueId v1, UniqueId v2)
		{
			return (v1._value == v2._value);
		}
		
		public static bool operator!=(UniqueId v1, UniqueId v2)
		{
			return (v1._value != v2._value);
		}
		/// <summary>
		/// Returns the stored uint unchanged. A UniqueId built from int -1 reads back as
		/// 4294967295, because the int constructor casts without a range check in the default
		/// unchecked context, so it equals new UniqueId(uint.MaxValue).
		/// </summary>
		public UInt32 GetValueAsLong()
        {
            return _value;
        }
        uint _value;
    }

    /// <summary>
    /// FieldTag and DatabaseVersion each wrap a single byte, so their values run from 0 to 255 and
    /// are read back through GetValueAsByte.
    /// </summary>
    public struct FieldTag
    {
        public FieldTag(byte value)
        {
            _value = value;
        }

		public static bool operator==(FieldTag v1, FieldTag v2)
		{
			return (v1._value == v2._value);
		}
		
		public static bool operator!=(FieldTag v1, FieldTag v2)
		{
			return (v1._value != v2._value);
		}
		public byte GetValueAsByte()
        {
            return _value;
        }
        byte _value;
    }

    /// <summary>
    /// HeaderVersion, HeaderLength and BitFlags expose no getter, so their wrapped value can only
    /// be compared with another instance of the same type.
    /// </summary>
    public struct HeaderVersion
    {
        public HeaderVersion(byte value)
        {
            _value = value;
        }

		public static bool operator==(HeaderVersion v1, HeaderVersion v2)
		{
			return (v1._value == v2._value);
		}
		
		public static bool operator!=(HeaderVersion v1, HeaderVersion v2)
		{
			return (v1._value != v2._value);
		}

        byte _value;
    }

    public struct HeaderLength
    {
        public HeaderLength(short value)
        {
            _value = value;
        }

		public static bool operator==(HeaderLength v1, HeaderLength v2)
		{
			return (v1._value == v2._value);
		}
		
		public static bool operator!=(HeaderLength v1, HeaderLength v2)
		{
			return (v1._value != v2._value);
		}
		
        short _value;
    }

    public struct BitFlags
    {
        public BitFlags(ushort value)
        {
            _value = value;
        }

		public static bool operator==(BitFlags v1, BitFlags v2)
		{
			return (v1._value == v2._value);
		}
		
		public static bool operator!=(BitFlags v1, BitFlags v2)
		{
			return (v1._value != v2._value);
		}

        ushort _value;
    }

    /// <summary>
    /// Wraps a 16-bit unsigned value, so handles range from 0 to 65535.
    /// </summary>
    public struct DatabaseHandle
    {
        public DatabaseHandle(ushort value)
        {
            _value = value;
        }

		public static bool operator==(DatabaseHandle v1, DatabaseHandle v2)
		{
			return (v1._value == v2._value);
		}
		
		public static bool operator!=(DatabaseHandle v1, DatabaseHandle v2)
		{
			return (v1._value != v2._value);
		}
        public ushort GetValueAsShort()
        {
            return _value;
        }

        ushort _value;
    }

    /// <summary>
    /// Same shape as DatabaseHandle, but also converts implicitly to int; the ushort widens without
    /// loss, so a handle of 65535 becomes the int 65535 and never goes negative.
    /// </summary>
    public struct RecordHandle
    {
        public RecordHandle(ushort value)
        {
            _value = value;
        }

		public static bool operator==(RecordHandle v1, RecordHandle v2)
		{
			return (v1._value == v2._value);
		}
		
		public static bool operator!=(RecordHandle v1, RecordHandle v2)
		{
			return (v1._value != v2._value);
		}
		
		public ushort GetValueAsShort()
        {
            return _value;
        }

        // CalneVio.CertSync keeps record handles in int locals.
        public static implicit operator int(RecordHandle handle) { return handle._value; }

        ushort _value;
    }

    public struct DatabaseVersion
    {
        public DatabaseVersion(byte value)
        {
            _value = value;
        }

		public static bool operator==(DatabaseVersion v1, DatabaseVersion v2)
		{
			return (v1._value == v2._value);
		}
		
		public static bool operator!=(DatabaseVersion v1, DatabaseVersion v2)
		{
			return (v1._value != v2._value);
		}
        public byte GetValueAsByte()
        {
            return _value;
        }

        byte _value;
    }
}
