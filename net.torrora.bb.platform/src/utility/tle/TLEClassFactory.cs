/*
 * Keeps a table from TLE serial ids to types so that a reader can create an object from its id
 * alone. registerClass builds a throwaway instance to learn its id and records the type, while
 * newInstanceFor looks the id up and creates a new instance. The table lives in the global object
 * registry under GUID.
 */
using System;
using System.Collections;
using net.torrora.bb.platform.utility.globalobjectregistry;

namespace net.torrora.bb.platform.utility.tle {
    public class TLEClassFactory {
        private const long GUID = -6694428395075512845L;

        private TLEClassFactory() {}

        public static void init() {
            lock(typeof(TLEClassFactory)) {
                getHashtableInstance();
            }
        }

        public static void registerClass(Type tleBasedClass) {
            try {
                // Needs a public parameterless constructor; without one, MissingMethodException is
                // caught below and the type is left unregistered.
                var aTLEObject = (TLEObject)Activator.CreateInstance(tleBasedClass);
                long tleSerialUID = aTLEObject.getTLESerialUID();
                if (tleSerialUID == 0) {
                    // This ArgumentException is not one of the caught exception types, so it
                    // reaches the caller.
                    throw new ArgumentException("Class " + tleBasedClass + " provides an invalid TLESerialUID " + tleSerialUID);
                }

                Hashtable h = getHashtableInstance();
                lock(h) {
                    object o = tleSerialUID;
                    object currClass = h[o];
                    // The first type registered for an id wins; later types with the same id are
                    // ignored without notice.
                    if (currClass == null) {
                        h[o] = tleBasedClass;
                        Console.WriteLine("Registring TLE based Class  " + tleBasedClass + " with " + o);
                    }
                }
            } catch (TypeLoadException) {
            	// exception for evolved enums of version 4.0 compatibility
            } catch (MissingMethodException) {
            	// exception for evolved enums of version 4.0 compatibility
            	// we ignore it because it will be processed by the DataInputStream
            }
        }

        public static Object newInstanceFor(Int64 tleSerialUID) {
            Hashtable h = getHashtableInstance();
            Type aClass = null;
            lock(h) {
                object o = tleSerialUID;
                aClass = (Type)h[o];
            }
            if (aClass == null) {
                // An unknown id raises TypeLoadException rather than returning null.
                throw new TypeLoadException("TLE based class " + tleSerialUID + " not found");
            }
            return Activator.CreateInstance(aClass);
        }

        private static Hashtable getHashtableInstance() {
            Hashtable h = (Hashtable)GlobalObjectRegistry.getInstance().get(GUID, 0);
            if (h == null) {
                h = new Hashtable();
                GlobalObjectRegistry.getInstance().put(GUID, h);
            }
            return h;
        }
    }
}
