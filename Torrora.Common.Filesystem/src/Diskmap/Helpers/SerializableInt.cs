/*
 * Wraps an int that serializes as 4 bytes and hashes to the value itself.
 */
namespace Torrora.Common.Filesystem.Diskmap.Helpers
{
    public class SerializableInt : ISerializable
    {
        private int _value;

        public SerializableInt(int value)
        {
            this._value = value;
        }

        #region Implementation of ISerializable

        public void deSerialize(BoundedDataInputStream dis)
        {
            _value = dis.ReadInt();
        }

        public void serialize(JavaBinaryWriter dos)
        {
            dos.WriteInt32(_value);
        }

        #endregion

        public override int GetHashCode()
        {
            // DiskMap masks this to unsigned before taking the modulo: -1 becomes 4294967295,
            // which falls in bucket 0 of 17 slots.
            return _value;
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            return obj is SerializableInt && ((SerializableInt) obj)._value == _value;
        }

        public int getValue()
        {
            return _value;
        }
    }
}
