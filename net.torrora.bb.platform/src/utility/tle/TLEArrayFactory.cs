/*
 * Maps array component-type strings to handler types and creates a new handler on request. The map
 * is stored in the global object registry under GUID, so it is created on first use and shared by
 * every caller of that registry.
 */
using System;
using System.Collections;
using net.torrora.bb.platform.utility.globalobjectregistry;

namespace net.torrora.bb.platform.utility.tle {
    public class TLEArrayFactory {
        private const long GUID = -6968044896660740820L;

        public static void init() {
            lock(typeof(TLEArrayFactory)) {
                getHashtableInstance();
            }
        }

        /// <summary>
        /// Registers an array implementation handler for a Java Type, ie: Ljava.lang.Object; 
        /// </summary>
        public static void registerArrayHandler(String componentType, Type arrayClassHandler) {
            Hashtable h = getHashtableInstance();
            // A later registration for the same component type replaces the earlier one.
            h[componentType] = arrayClassHandler;
        }

        public static ITLEArray forComponentType(String componentType) {
            Hashtable h = getHashtableInstance();
            Type aClass = (Type)h[componentType];
            ITLEArray retVal = null;
            // Each match creates a new handler, which needs a parameterless constructor. For an
            // unregistered type ending in ';', such as "Lfoo.Bar;", the "Ljava.lang.Object;"
            // handler is used instead; if that is missing too, the recursive call returns null,
            // because the Object type itself is excluded from the fallback.
            if (aClass != null) {
                retVal = (ITLEArray)Activator.CreateInstance(aClass);
            } else if (TLEArrayFactory.isObjectBaseComponent(componentType) && !componentType.Equals("Ljava.lang.Object;")) {
                // case for evolved enums of version 4.0 compatibility
                retVal = forComponentType("Ljava.lang.Object;");
            }
            return retVal;
        }

        public static Boolean isObjectBaseComponent(String componentType) {
            lock(typeof(TLEArrayFactory)) {
                return componentType.EndsWith(";");
            }
        }

        private static Hashtable getHashtableInstance() {
            lock(typeof(TLEArrayFactory)) {
                Hashtable h = (Hashtable)GlobalObjectRegistry.getInstance().get(GUID, 0);
                if (h == null) {
                    h = new Hashtable();
                    GlobalObjectRegistry.getInstance().put(GUID, h);
                }
                return h;
            }
        }
    }
}
