/*
 * Wraps a float that serializes as 4 bytes, whose hash is its raw 32-bit pattern.
 */
using System;

namespace Torrora.Common.Filesystem.Diskmap.Helpers
{
    public class SerializableFloat : ISerializable
    {
        private float _value;

        public SerializableFloat(float value)
        {
            this._value = value;
        }

        #region Implementation of ISerializable

        public void deSerialize(BoundedDataInputStream dis)
        {
            _value = dis.ReadFloat();
        }

        public void serialize(JavaBinaryWriter dos)
        {
            dos.WriteFloat(_value);
        }

        #endregion

        public override int GetHashCode()
        {
            // Converting to bytes and back uses the same machine byte order, so this yields the
            // bit pattern itself; 1.0f gives 0x3F800000 = 1065353216.
            return BitConverter.ToInt32(BitConverter.GetBytes(_value), 0);
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            return obj is SerializableFloat && ((SerializableFloat) obj)._value == _value;
        }

        public float getValue()
        {
            return _value;
        }
    }
}
