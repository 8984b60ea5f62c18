/*
 * Wraps a byte array that serializes as a 4-byte length followed by the bytes. It uses a CRC-based
 * hash and element-by-element equality, so two arrays with the same contents match as DiskMap
 * keys.
 */
namespace Torrora.Common.Filesystem.Diskmap.Helpers
{
    public class SerializableByteArray : ISerializable
    {
        /// <summary>
        /// Each instance builds its own 256-entry Crc32 table.
        /// </summary>
        private readonly Crc32 crc32;
        private byte[] _value;

        public SerializableByteArray(byte[] value)
        {
            this.crc32 = new Crc32();
            this._value = value;
        }

        #region Implementation of ISerializable

        /// <summary>
        /// Allocates a new array from the stored length, replacing the one held before, and reads
        /// into it.
        /// </summary>
        public void deSerialize(BoundedDataInputStream dis)
        {
            int intLength = dis.ReadInt();
            _value = new byte[intLength];
            dis.Read(_value);
        }

        public void serialize(JavaBinaryWriter dos)
        {
            dos.WriteInt32(_value.Length);
            dos.Write(_value);
        }

        #endregion

        public override int GetHashCode()
        {
            // The array is held by reference, so changing its contents after it serves as a key
            // changes this hash.
            return (int) crc32.ComputeChecksum(_value);
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            if (obj is SerializableByteArray)
            {
                var serializableObj = (SerializableByteArray) obj;
                if (serializableObj._value.Length != _value.Length)
                {
                    return false;
                }
                for (int i = 0; i < (_value).Length; i++)
                {
                    if (serializableObj._value[i] != (_value)[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public byte[] getValue()
        {
            return _value;
        }
    }
}
