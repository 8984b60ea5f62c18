/*
 * Assigns reference ids to objects met while serializing, so a repeated object can be referred to
 * by index. Ids are list positions in order of first addition. Objects match by identity, or by
 * value when both have exactly the same type and that type is in the static immutable set of
 * primitives and string.
 */
using System;
using System.Collections;

namespace net.torrora.bb.platform.utility.tle {
    public class TLEContext {
        /// <summary>
        /// Static and shared by every context; addImmutableClass extends it for all of them.
        /// </summary>
        private static Hashtable ImmutableClasses;
        static TLEContext() {
            ImmutableClasses = new Hashtable();
            addImmutableClass(typeof(byte));
            addImmutableClass(typeof(bool));
            addImmutableClass(typeof(short));
            addImmutableClass(typeof(char));
            addImmutableClass(typeof(int));
            addImmutableClass(typeof(float));
            addImmutableClass(typeof(long));
            addImmutableClass(typeof(double));
            addImmutableClass(typeof(string));
        }
        public static void addImmutableClass(Type aClass) {
            ImmutableClasses[aClass] = aClass;
        }

        private ArrayList _objects;

        public TLEContext() {
            _objects = new ArrayList();
        }

        public virtual void addObject(Object anObject) {
            lock(this) {
                int id = refId(anObject);
                if (id == -1) {
                    // Added only when not already found, so each distinct object, or each distinct
                    // immutable value, gets a single id.
                    _objects.Add(anObject);
                }
            }
        }

        // NOTE: objects are stored in an array by ordered addition
        //       the linear search for equal objects will yield the FIRST matching element
        public virtual int refId(Object anObject) {
            lock(this) {
                int retVal = -1;
                // For null, refId returns -1, so addObject appends a new null entry on every call.
                if (anObject != null) {
                    int size = _objects.Count;
                    for (int i = 0; retVal == -1 && i < size; i++) {
                        object aReferencedObject = _objects[i];
                        // Two separate strings "ab" share one id, but a boxed int 1 and a boxed
                        // long 1 do not, because their types differ.
                        if (aReferencedObject == anObject) {
                            retVal = i;
                        } else if (aReferencedObject != null
                                   && aReferencedObject.GetType().Equals(anObject.GetType())
                                   && ImmutableClasses.Contains(anObject.GetType())
                                   && aReferencedObject.Equals(anObject)) {
                            retVal = i;
                        }
                    }
                }
                return retVal;
            }
        }

        public virtual Object resolveRefId(int refId) {
            lock(this) {
                // An index that addObject never handed out makes the ArrayList indexer throw.
                return _objects[refId];
            }
        }
    }
}
