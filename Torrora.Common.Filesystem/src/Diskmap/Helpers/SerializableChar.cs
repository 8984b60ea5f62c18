/*
 * Wraps one char so DiskMap can store it as a key or value: serialize writes its code as a 16-bit
 * integer and deSerialize reads it back, while GetHashCode and Equals both use only that code, so
 * equal chars reach the same bucket and match.
 */
namespace Torrora.Common.Filesystem.Diskmap.Helpers
{
    public class SerializableChar : ISerializable
    {
        private char _value;

        public SerializableChar(char value)
        {
            this._value = value;
        }

        #region Implementation of ISerializable

        public void deSerialize(BoundedDataInputStream dis)
        {
            _value = dis.ReadChar();
        }

        public void serialize(JavaBinaryWriter dos)
        {
            // The cast keeps the char code, e.g. 'A' is written as 65.
            dos.WriteInt16((short) _value);
        }

        #endregion

        public override int GetHashCode()
        {
            // The char code itself is the hash, e.g. 'A' gives 65.
            uint intValue = _value;
            return (int) intValue;
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            return obj is SerializableChar && ((SerializableChar) obj)._value == _value;
        }

        public char getValue()
        {
            return _value;
        }
    }
}
