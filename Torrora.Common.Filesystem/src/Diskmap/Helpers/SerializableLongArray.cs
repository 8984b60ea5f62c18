/*
 * Wraps a long array that serializes as a 4-byte count followed by each element as 8 bytes. It
 * uses an order-sensitive hash and element-wise equality, so arrays with equal contents match as
 * DiskMap keys.
 */
namespace Torrora.Common.Filesystem.Diskmap.Helpers
{
    public class SerializableLongArray : ISerializable
    {
        private long[] _data;

        public SerializableLongArray(long[] data)
        {
            this._data = data;
        }

        #region Implementation of ISerializable

        public void deSerialize(BoundedDataInputStream dis)
        {
            // A new array sized from the stored count replaces the one held before.
            int intLength = dis.ReadInt();
            _data = new long[intLength];
            for (int i = 0; i < _data.Length; i++)
            {
                _data[i] = dis.ReadLong();
            }
        }

        public void serialize(JavaBinaryWriter dos)
        {
            dos.WriteInt32(_data.Length);
            for (int i = 0; i < _data.Length; i++)
            {
                dos.WriteInt64(_data[i]);
            }
        }

        #endregion

        /// <summary>
        /// Starts at 1 and multiplies by 31 before adding each element, in 64-bit arithmetic
        /// truncated to int at the end. [2, 3] gives 31*1+2 = 33, then 31*33+3 = 1026; an empty
        /// array gives 1.
        /// </summary>
        public override int GetHashCode()
        {
            long value = 1;
            for (int i = 0; i < _data.Length; i++)
            {
                value = 31*value + _data[i];
            }
            return (int) value;
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            if (obj is SerializableLongArray)
            {
                var serializableObj = (SerializableLongArray) obj;
                if (serializableObj._data.Length != _data.Length)
                {
                    return false;
                }
                for (int i = 0; i < getValue().Length; i++)
                {
                    if (serializableObj._data[i] != _data[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public long[] getValue()
        {
            return _data;
        }
    }
}
