/*
 * Runs queued events one at a time on its own background thread. Producers call AddEvent or
 * AddEvents, which append or prepend under a lock on the queue and pulse the worker. Run waits on
 * that lock, takes the head and executes it outside the lock. Interrupt marks the handler done and
 * wakes and interrupts the worker, which then leaves its loop and runs the optional end event
 * once.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace net.torrora.bb.platform.utility.eventhandler {
    public class EventHandler {
        private readonly List<IEvent> _events;
        private readonly IEvent _endEvent;
        /// <summary>
        /// Milliseconds each wait lasts before the worker rechecks the queue and the flags; 15000
        /// with the one-argument constructor.
        /// </summary>
        private readonly int    _idleTime;
        private Thread _thread;
        /// <summary>
        /// True while an event taken from the queue is executing; it is set and cleared only under
        /// the queue lock and read by IsBusy.
        /// </summary>
        private bool _processingEvent;
        private bool _interrupted;
        /// <summary>
        /// Set by Kill; once true, AddEvent drops new events and the worker skips an event it has
        /// already dequeued.
        /// </summary>
        private bool _done;

        public string Name { get; private set; }

        public EventHandler(string name) : this(name, 15000, null) {
        }

        public EventHandler(string name, int idleTime, IEvent endEvent) {
            Name = name;
            _events = new List<IEvent>();
            _idleTime = idleTime;
            _endEvent = endEvent;
        }

        /// <summary>
        /// Interrupts the thread of this event handler
        /// </summary>
        public void Interrupt() {
            _interrupted = true;
            Kill();
            // Thread.Interrupt breaks the worker out of Monitor.Wait with an exception that the
            // loop catches; the loop then sees IsInterrupted and exits. _thread is assigned in
            // Start, so Start must have run first.
            _thread.Interrupt();
        }

        public bool IsInterrupted {
            get { return _done | _interrupted; }
        }

        public void Start() {
            // Each call creates a new background thread, so the worker does not keep the process
            // alive; the flags are reset before the thread starts.
            _thread = new Thread(Run) {IsBackground = true};
            _interrupted = false;
            _done = false;
            _thread.Start();
        }

        public void Run() {
            // Stores this handler in the thread's named slot so that events running here can reach
            // it through AddThreadEvent.
            Thread.SetData(Thread.GetNamedDataSlot("EventHandler"), this);
            while(!IsInterrupted) {
                try {
                    IEvent eventToExecute = null;
                    lock(_events) {
                        _processingEvent = false;
                        while(!IsInterrupted && _events.Count == 0) {
                            // Wakes on a Pulse from AddEvent or Kill, or after _idleTime, then
                            // loops to recheck both the queue and the flags.
                            Monitor.Wait(_events, _idleTime);
                            var size = _events.Count;
                        }

                        if (!IsInterrupted) {
                            eventToExecute = _events[0];
                            // Always takes the head, so events added with front set run before the
                            // rest.
                            _events.RemoveAt(0);
                            _processingEvent = true;
                        }
                    }

                    if(!_done && eventToExecute != null) {
                        // Calls OnExecute directly rather than Run, so an exception lands in the
                        // catch below and the loop goes on with the next event.
                        eventToExecute.OnExecute();
                    }
                } catch(Exception) {
                    // exceptions of an event are ignored
                }
            }

            // start last event when handler gets interrupted
            if(_endEvent != null) {
                try {
                    // Runs once on the worker thread, after the loop ends through Interrupt or
                    // Kill.
                    _endEvent.OnExecute();
                } catch(Exception) {
                    // exceptions of the end event are ignored
                }
            }
        }

        public virtual void AddEvent(IEvent anEvent) {
            AddEvent(anEvent, false);
        }

        public virtual void AddEvent(IEvent anEvent, bool front) {
            lock(_events) {
                // The event sees the live queue under the lock and can refuse itself by returning
                // false; after Kill every event is dropped.
                if(!_done && anEvent.OnBeforeAddingEvent(_events)) {
                    if(front) {
                        _events.Insert(0, anEvent);
                    } else {
                        _events.Add(anEvent);
                    }
                    // Wakes the worker if it is waiting for an event.
                    Monitor.Pulse(_events);
                }
            }
        }

        public virtual void AddEvents(IList<IEvent> events) {
            AddEvents(events, false); // add in back
        }

        public virtual void AddEvents(IList<IEvent> arrayOfEvents, bool front) {
            lock(_events) {
                // With front set, walks the list backwards so the events end up at the head in
                // their original order; without it, walks forwards so they keep their order at the
                // tail. The outer lock is reentrant, so AddEvent locks again without blocking.
                for(var i = arrayOfEvents.Count - 1; !_done && i >= 0; i--) {
                    // Example with [a, b, c]: with front set, c, then b, then a are inserted at
                    // index 0, giving a b c at the head; without it, a, then b, then c are
                    // appended.
                    AddEvent(arrayOfEvents[front ? i : arrayOfEvents.Count - 1 - i], front);
                }
            }
        }

        private void Kill() {
            lock(_events) {
                _done = true;
                // Wakes the waiting worker so it sees _done at once rather than after the idle
                // timeout.
                Monitor.Pulse(_events);
            }
        }

        public virtual int Size {
            get {
                int retVal;
                lock(_events) {
                    retVal = _events.Count;
                }
                return retVal;
            }
        }

        public virtual bool IsBusy {
            get {
                bool retVal;
                lock(_events) {
                    // Busy if an event is running or any event is still queued.
                    retVal = _processingEvent || _events.Count != 0;
                }
                return retVal;
            }
        }

        public static void AddThreadEvent(IEvent eventToAdd) {
            // Works only on a thread that is executing Run; on any other thread the slot holds no
            // handler and the cast yields null.
            EventHandler eventHandler = (EventHandler)Thread.GetData(Thread.GetNamedDataSlot("EventHandler"));
            eventHandler.AddEvent(eventToAdd);
        }
    }
}
