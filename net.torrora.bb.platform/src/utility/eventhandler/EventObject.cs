/*
 * Base class for serializable events that carry a non-null source object. The serial form is the
 * source written under tag 1 and closed by tag 0; readFrom loops over tags until it reads 0,
 * restoring the source and skipping any tag it does not know.
 */
using System;
using net.torrora.bb.platform.utility.tle;


namespace net.torrora.bb.platform.utility.eventhandler {
    public abstract class EventObject : TLEObject {
        protected Object source;

        public EventObject(Object aSource) {
            if (aSource == null) {
                throw new ArgumentException("null source");
            }
            source = aSource;
        }

        /// <summary>
        /// Subclasses must return a nonzero id, because TLEClassFactory.registerClass rejects zero.
        /// </summary>
        public abstract long getTLESerialUID();

        public virtual Object getSource() {
            return source;
        }

        public override string ToString() {
            return GetType().FullName + "[source=" + source + ']';
        }

        // --------------------------------------------------------
        //  TLESerialize methods
        // --------------------------------------------------------
        public virtual void readFrom(TLEReader tleReader) {
            bool done = false;
            while (!done) {
                switch (tleReader.readTag()) {
                    case 0:
                        done = true;
                        break;
                    case 1:
                        source = tleReader.readObject();
                        break;
                    default:
                        // Unknown tags are skipped, so data that carries extra fields can still be
                        // read.
                        tleReader.skip();
                        break;
                }
            }
        }

        public virtual void writeTo(TLEWriter tleWriter) {
            tleWriter.writeObject(1, source);
            tleWriter.writeTag(0);
        }
    }
}
