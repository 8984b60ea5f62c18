/*
 * Wraps a double that serializes as 8 bytes and hashes its bit pattern, so a value gives the same
 * hash in every process.
 */
using System;

namespace Torrora.Common.Filesystem.Diskmap.Helpers
{
    public class SerializableDouble : ISerializable
    {
        private double _value;

        public SerializableDouble(double value)
        {
            this._value = value;
        }

        #region Implementation of ISerializable

        public void deSerialize(BoundedDataInputStream dis)
        {
            _value = dis.ReadDouble();
        }

        public void serialize(JavaBinaryWriter dos)
        {
            dos.WriteDouble(_value);
        }

        #endregion

        /// <summary>
        /// Folds 64 bits into 32 by XORing the high half into the low half; 1.0 has bits
        /// 0x3FF0000000000000, giving 0x3FF00000 = 1072693248.
        /// </summary>
        public override int GetHashCode()
        {
            long value = BitConverter.DoubleToInt64Bits(_value);
            return (int) (value ^ (value >> 32));
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            return obj is SerializableDouble && ((SerializableDouble) obj)._value == _value;
        }

        public double getValue()
        {
            return _value;
        }
    }
}
