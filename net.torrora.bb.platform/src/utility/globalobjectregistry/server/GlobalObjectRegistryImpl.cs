/*
 * Server-side registry that maps long ids to objects in one Hashtable shared by every instance;
 * each constructor call and each setStore call replaces that shared table.
 */
using System.Collections;
using net.torrora.bb.platform.utility.globalobjectregistry;

namespace net.torrora.bb.platform.utility.globalobjectregistry.server {
    public class GlobalObjectRegistryImpl : IGlobalObjectRegistry {
        static Hashtable _hTable = null;

        public GlobalObjectRegistryImpl() {
            _hTable = new Hashtable();
        }

        public virtual object get(long id, long timeout) {
            lock(_hTable) {
                // Returns null for an unknown id; the timeout argument is not used.
                return _hTable[id];
            }
        }

        public virtual void put(long id, object anObject) {
            lock(_hTable) {
                _hTable[id] = anObject;
            }
        }

        public virtual void setStore(Hashtable store) {
            _hTable = store;
        }
    }
}
