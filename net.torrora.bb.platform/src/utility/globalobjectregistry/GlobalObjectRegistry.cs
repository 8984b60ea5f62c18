using System;
using System.Collections;
using System.Text;
using net.torrora.bb.platform.utility.globalobjectregistry;

namespace net.torrora.bb.platform.utility.globalobjectregistry {
    /// <summary>
    /// Process-wide singleton that forwards to a platform implementation found by type name at
    /// runtime.
    /// </summary>
    public class GlobalObjectRegistry : IGlobalObjectRegistry {
        static GlobalObjectRegistry _instance;

        // underlying implementation, may be replaced by an implementation 
        // with the same interfaces. its context depends from the runtime flavour.
        IGlobalObjectRegistry _impl;

        private static IGlobalObjectRegistry getPlatformInstance() {
            // we try to look for a device implementation first
            // if none is found we backoff to a server implementation
            // if still none is found we raise an unchecked exception
            try {
                Type aClass = null;
                lock(typeof(GlobalObjectRegistry)) {
                    // The device implementation is tried first; Type.GetType returns null rather
                    // than throwing when the name cannot be resolved.
                    aClass = Type.GetType(GetFQClassName(false));
                    if (aClass == null) {
                        aClass = Type.GetType(GetFQClassName(true));
                    }
                }
                // If neither name resolves, aClass is null and CreateInstance throws, which is
                // rethrown below as a plain Exception with the original text.
                return (IGlobalObjectRegistry)Activator.CreateInstance(aClass);
            } catch (Exception e) {
                throw new Exception(e.ToString());
            }
        }

        private static String GetFQClassName(bool forServer) {
            var buffer = new StringBuilder();
            buffer.Append("net.torrora");
            buffer.Append(".bb.platform.utility.globalobjectregistry");
            if (forServer) {
                buffer.Append(".server");
            } else {
                buffer.Append(".device");
            }
            buffer.Append(".GlobalObjectRegistryImpl");
            return buffer.ToString();
        }

        public static void register() {
            GlobalObjectRegistry.getInstance();
        }

        public static GlobalObjectRegistry getInstance() {
            // Lazy creation under a type lock, so concurrent first callers all get the same
            // instance.
            lock(typeof(GlobalObjectRegistry)) {
                if (_instance == null) {
                    _instance = new GlobalObjectRegistry();
                }
                return _instance;
            }
        }

        private GlobalObjectRegistry() {
            _impl = getPlatformInstance();
        }

        // interface methods, delegated to its underlying implementation
        public virtual void put(long id, Object anObject) {
            _impl.put(id, anObject);
        }

        public virtual Object get(long id, long timeout) {
            return _impl.get(id, timeout);
        }

        public virtual void setStore(Hashtable store) {
            _impl.setStore(store);
        }

        public static void stop() {}
    }
}
