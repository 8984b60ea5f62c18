/*
 * Registers the built-in serializable types with TLEClassFactory and maps component-type strings
 * to their array handlers in TLEArrayFactory. Both tables live in the global object registry, so a
 * registration made here is visible to all later lookups.
 */
using net.torrora.bb.platform.utility.tle;

namespace net.torrora.bb.platform.utility.tle {
    public class TLEManager {
        private TLEManager() {
        }

        /// <summary>
        /// Registers the well known TLE classes. This method can be called by each thread (many times)
        /// </summary>
        public static void register() {
            // first register the TLE Serializable we need
            TLEClassFactory.init();
            // Repeat calls are harmless, because registerClass keeps the first type seen for an id
            // and prints only on first registration. Each type must be creatable with no
            // arguments, or it is skipped without notice.
            TLEClassFactory.registerClass(typeof(TLEEnumeration));
            TLEClassFactory.registerClass(typeof(TLEObjectArray));
            TLEClassFactory.registerClass(typeof(TLEObjectArray.TLEStringArray));
            TLEClassFactory.registerClass(typeof(TLEObjectArray.TLEbyteArray));
            TLEClassFactory.registerClass(typeof(TLEObjectArray.TLEbooleanArray));
            TLEClassFactory.registerClass(typeof(TLEObjectArray.TLEshortArray));
            TLEClassFactory.registerClass(typeof(TLEObjectArray.TLEcharArray));
            TLEClassFactory.registerClass(typeof(TLEObjectArray.TLEintArray));
            TLEClassFactory.registerClass(typeof(TLEObjectArray.TLEfloatArray));
            TLEClassFactory.registerClass(typeof(TLEObjectArray.TLElongArray));
            TLEClassFactory.registerClass(typeof(TLEObjectArray.TLEdoubleArray));

            // register array handlers
            TLEArrayFactory.init();
            // "Ljava.lang.Object;" is also the fallback TLEArrayFactory uses for unregistered
            // types ending in ';', so it must be registered for that fallback to return a handler.
            // Registering a key again just stores the same type.
            TLEArrayFactory.registerArrayHandler("Ljava.lang.Object;", typeof(TLEObjectArray));
            TLEArrayFactory.registerArrayHandler("Ljava.lang.String;", typeof(TLEObjectArray.TLEStringArray));
            TLEArrayFactory.registerArrayHandler("B", typeof(TLEObjectArray.TLEbyteArray));
            TLEArrayFactory.registerArrayHandler("Z", typeof(TLEObjectArray.TLEbooleanArray));
            TLEArrayFactory.registerArrayHandler("S", typeof(TLEObjectArray.TLEshortArray));
            TLEArrayFactory.registerArrayHandler("C", typeof(TLEObjectArray.TLEcharArray));
            TLEArrayFactory.registerArrayHandler("I", typeof(TLEObjectArray.TLEintArray));
            TLEArrayFactory.registerArrayHandler("F", typeof(TLEObjectArray.TLEfloatArray));
            TLEArrayFactory.registerArrayHandler("J", typeof(TLEObjectArray.TLElongArray));
            TLEArrayFactory.registerArrayHandler("D", typeof(TLEObjectArray.TLEdoubleArray));
        }

        public static void stop() {
        }
    }
}
