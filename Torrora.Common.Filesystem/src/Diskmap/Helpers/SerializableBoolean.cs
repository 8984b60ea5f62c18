/*
 * Wraps a bool as a map key or value that serializes to one byte and hashes to one of two fixed
 * constants, 1231 for true and 1237 for false. This keeps the hash identical across processes, as
 * DiskMap's stored hashes require, and equality compares the wrapped value.
 */
namespace Torrora.Common.Filesystem.Diskmap.Helpers
{
    public class SerializableBoolean : ISerializable
    {
        private bool _value;

        public SerializableBoolean(bool value)
        {
            this._value = value;
        }

        #region Implementation of ISerializable

        public void deSerialize(BoundedDataInputStream dis)
        {
            _value = dis.ReadBoolean();
        }

        public void serialize(JavaBinaryWriter dos)
        {
            dos.WriteBoolean(_value);
        }

        #endregion

        public override int GetHashCode()
        {
            return (this._value ? 1231 : 1237);
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            return obj is SerializableBoolean && ((SerializableBoolean) obj)._value == _value;
        }

        public bool getValue()
        {
            return _value;
        }
    }
}
