/*
 * Wraps a long that serializes as 8 bytes and hashes by folding its two halves together.
 */
namespace Torrora.Common.Filesystem.Diskmap.Helpers
{
    public class SerializableLong : ISerializable
    {
        private long _value;

        public SerializableLong(long value)
        {
            this._value = value;
        }

        #region Implementation of ISerializable

        public void deSerialize(BoundedDataInputStream dis)
        {
            _value = dis.ReadLong();
        }

        public void serialize(JavaBinaryWriter dos)
        {
            dos.WriteInt64(_value);
        }

        #endregion

        public override int GetHashCode()
        {
            // The int cast keeps the low 32 bits of value XOR value>>32; for 4294967296 (1 << 32)
            // that gives 0 XOR 1 = 1.
            return (int) (_value ^ (_value >> 32));
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            return obj is SerializableLong && ((SerializableLong) obj)._value == _value;
        }

        public long getValue()
        {
            return _value;
        }
    }
}
