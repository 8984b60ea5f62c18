/*
 * Wraps a string that serializes as a 2-byte length followed by its characters, with ordinal
 * equality and a hash built from the characters.
 */
using System;

namespace Torrora.Common.Filesystem.Diskmap.Helpers
{
    public class SerializableString : ISerializable
    {
        public SerializableString(string value)
        {
            Value = value;
        }

        #region Implementation of ISerializable

        public void deSerialize(BoundedDataInputStream dis)
        {
            Value = dis.ReadUtf();
        }

        public void serialize(JavaBinaryWriter writer)
        {
            writer.Write2ByteStringLength(Value);
            writer.WriteString(Value);
        }

        #endregion

        public override int GetHashCode()
        {
            // Key hashes are persisted in the table, so the hash is computed from the characters
            // and gives the same result in every process.
            unchecked
            {
                int hash = 0;
                foreach (char c in Value)
                {
                    // unchecked lets the sum wrap on long strings; "ab" gives 31*97 + 98 = 3105.
                    hash = 31 * hash + c;
                }
                return hash;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            // Ordinal comparison matches the per-character hash, so strings that compare equal
            // always hash alike.
            return obj is SerializableString && ((SerializableString) obj).Value.Equals(Value, StringComparison.Ordinal);
        }

        /// <summary>
        /// Set by the constructor and replaced by deSerialize.
        /// </summary>
        public string Value { get; private set; }
    }
}
