/*
 * Base for queued events: OnBeforeAddingEvent accepts the event by default, and Run calls the
 * subclass's OnExecute while discarding any exception it throws.
 */
using System;
using System.Collections.Generic;

namespace net.torrora.bb.platform.utility.eventhandler {
    public abstract class Event : IEvent {
        public virtual bool OnBeforeAddingEvent(IList<IEvent> queue) {
            return true;
        }

        public virtual void Run() {
            try {
                OnExecute();
            } catch (Exception) {
                // exceptions of an event are ignored
            }
        }

        public abstract void OnExecute();
    }
}
