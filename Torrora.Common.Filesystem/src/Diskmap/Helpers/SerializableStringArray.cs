/*
 * Wraps a string array so DiskMap can store it as a key or value. serialize and deSerialize use
 * matching layouts. GetHashCode combines per-element hashes computed from characters, so the hash
 * stored in the table is reproducible. Equals compares the lengths first and then each element in
 * order.
 */
namespace Torrora.Common.Filesystem.Diskmap.Helpers
{
    public class SerializableStringArray : ISerializable
    {
        private string[] _data;

        public SerializableStringArray(string[] value)
        {
            this._data = value;
        }

        #region Implementation of ISerializable

        public void deSerialize(BoundedDataInputStream dis)
        {
            // A 4-byte count precedes the length-prefixed strings.
            int intLength = dis.ReadInt();
            _data = new string[intLength];
            for (int i = 0; i < _data.Length; i++)
            {
                _data[i] = dis.ReadUtf();
            }
        }

        public void serialize(JavaBinaryWriter dos)
        {
            // deSerialize reads this layout back in the same order: the count first, then each
            // string as a length prefix plus its characters.
            dos.WriteInt32(_data.Length);
            for (int i = 0; i < _data.Length; i++)
            {
                dos.Write2ByteStringLength(_data[i]);
                dos.WriteString(_data[i]);
            }
        }

        #endregion

        public override int GetHashCode()
        {
            // An empty array hashes to 0.
            var value = 0;
            for (int i = 0; i < _data.Length; i++)
            {
                // Xor ignores order, so arrays holding the same strings in another order hash
                // alike; Equals still tells them apart.
                value ^= StableHash(_data[i]);
            }
            return value;
        }

        /// <summary>
        /// Characters are folded with multiplier 31, so the persisted hash is the same in every
        /// process; e.g. "ab" gives 97*31+98 = 3105.
        /// </summary>
        private static int StableHash(string s)
        {
            int h = 0;
            for (int j = 0; j < s.Length; j++)
            {
                h = unchecked(h * 31 + s[j]);
            }
            return h;
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            if (obj is SerializableStringArray)
            {
                var serializableObj = (SerializableStringArray) obj;
                // Checking the lengths first keeps the indexed loop below inside both arrays.
                if (serializableObj._data.Length != _data.Length)
                {
                    return false;
                }
                for (int i = 0; i < getValue().Length; i++)
                {
                    // String == compares ordinally, so this matches the element hashes.
                    if (serializableObj._data[i] != _data[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public string[] getValue()
        {
            return _data;
        }
    }
}
