/*
 * Enumerator over an ArrayList that can be serialized. Only the list is written, under tag 1 and
 * before the closing tag 0, and reading it back creates a new enumerator positioned before the
 * first element.
 */
using System.Collections;

namespace net.torrora.bb.platform.utility.tle {
    public class TLEEnumeration : ITLEEnumeration {
        private const long TLE_SERIALIZATION_UID = 8148289934672677679L;

        // internal implementation
        private IEnumerator _enumeration = null;
        private ArrayList _list = null;

        /// <summary>
        /// Leaves the list and the enumerator null, so readFrom or the other constructor must run
        /// before MoveNext, Current or Reset.
        /// </summary>
        public TLEEnumeration() {
        }

        public TLEEnumeration(ArrayList list) {
            _list = list;
            _enumeration = list.GetEnumerator();
        }

        public void Reset() {
            // Restarts from the beginning by taking a new enumerator from the list.
            _enumeration = _list.GetEnumerator();
        }

        public virtual bool MoveNext() {
            return _enumeration.MoveNext();
        }

        public virtual object Current {
            get { return _enumeration.Current; }
        }

        // -------------------------------------------------------
        // TLESerializable methods
        public virtual long getTLESerialUID() {
            return TLE_SERIALIZATION_UID;
        }

        public virtual void readFrom(TLEReader tleReader) {
            bool done = false;
            while (!done) {
                switch (tleReader.readTag()) {
                case 0:
                    done = true;
                    break;
                case 1:
                    _list = (ArrayList)tleReader.readObject();
                    // Reading replaces any earlier position in the enumeration.
                    _enumeration = _list.GetEnumerator();
                    break;
                default:
                    tleReader.skip();
                    break;
                }
            }
        }

        public virtual void writeTo(TLEWriter tleWriter) {
            tleWriter.writeObject(1, _list);
            tleWriter.writeTag(0);
        }
    }
}
