/*
 * Tracks a current State taken from a StateMachineDefinition and changes it in two steps:
 * StartTransitionTo records a target and a name such as "Idle -> Running", then DoneTransition
 * commits it or FailedTransition abandons it. Item lists are registered per transition name with
 * AddTransitionItem, and while a transition is open TryGetNextOperation hands out that
 * transition's items one at a time in insertion order. All mutable fields are guarded by one lock,
 * so at most one transition is open at a time.
 */
using System.Collections.Generic;

using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Attributes;
using CalneVio.Services.Tasks.Exceptions;

namespace CalneVio.Services.Tasks.States
{
    /// <summary>
    /// Base class for all state machines in the system.
    /// </summary>
    [ThreadSafe]
    public class StateMachine<TTransitionQueueItem>
    {
        public const string TransitionNameStateSeparator = " -> ";

        /// <summary>
        /// Keys are built from state names, so two different State objects with the same name share
        /// one item list.
        /// </summary>
        private readonly Dictionary<string, List<TTransitionQueueItem>> _transitions;
        private readonly object _transitionLock = new object();

        private readonly StateMachineDefinition _definition;

        private readonly string _name;

        private State _current;

        /// <summary>
        /// Null when no transition is open; IsInTransition tests only this field.
        /// </summary>
        private string _currentTransition;
        private State _currentTransitionEndState;
        /// <summary>
        /// Position of the next item TryGetNextOperation returns from the open transition's list;
        /// reset to 0 whenever a transition is committed or abandoned.
        /// </summary>
        private int _currentTransitionItemIndex;

        public StateMachine(StateMachineDefinition definition, string name)
        {
            Validate.ParamNotNull(definition, "definition");

            _name = name;
            _definition = definition;
            _current = definition.InitialState;

            _transitions = new Dictionary<string, List<TTransitionQueueItem>>();
        }

        /// <summary>
        /// Marks the current state change as complete.
        /// </summary>
        public void DoneTransition()
        {
            lock (_transitionLock) {
                if (!IsInTransition) {
                    throw new NoActiveTransitionException(_name, _current);
                }

                _current = _currentTransitionEndState;
                ClearCurrentTransition();
            }
        }

        /// <summary>
        /// Monitor locks are reentrant, so callers that already hold _transitionLock can call this
        /// without blocking.
        /// </summary>
        private void ClearCurrentTransition()
        {
            lock (_transitionLock) {
                _currentTransition = null;
                _currentTransitionEndState = null;
                _currentTransitionItemIndex = 0;
            }
        }

        public State CurrentState
        {
            get { return _current; }
        }

        public string CurrentTransition
        {
            // Gives an empty string rather than null when no transition is open.
            get { return IsInTransition ? _currentTransition : ""; }
        }

        // Starts a transition to the specified state
        public void StartTransitionTo(State desiredState)
        {
            lock (_transitionLock) {
                // The definition is checked before the open-transition test, so a forbidden target
                // raises InvalidTransitionException even while another transition is open.
                if(!_definition.CanTransitionFromTo(_current, desiredState))
                {
                    throw new InvalidTransitionException(_name, _current, desiredState);
                }

                if (IsInTransition) {
                    throw new AlreadyHaveActiveTransitionException(_name, _current, desiredState);
                }

                _currentTransition = GetTransitionName(_current, desiredState);
                _currentTransitionEndState = desiredState;
            }
        }

        private string GetTransitionName(State from, State to)
        {
            return from.Name + TransitionNameStateSeparator + to.Name;
        }

        public bool IsInTransition
        {
            get {
                lock (_transitionLock) {
                    return (_currentTransition == null) ? false : true;
                }
            }
        }

        public bool HasEnded
        {
            get
            {
                lock (_transitionLock)
                {
                    // A state with no outgoing transitions is terminal; whether a transition is
                    // open does not affect the answer.
                    if (_current.TransitionCount == 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public void FailedTransition()
        {
            lock (_transitionLock) {
                if (!IsInTransition) {
                    throw new NoActiveTransitionException(_name, _current);
                }

                // A failed move toward a terminal state still lands there, ending the machine; a
                // failed move toward any other state leaves the current state unchanged.
                if (_currentTransitionEndState.TransitionCount == 0) {
                    _current = _currentTransitionEndState;
                }

                ClearCurrentTransition();
            }
        }

        public void AddTransitionItem(State from, State to, TTransitionQueueItem item)
        {
            List<TTransitionQueueItem> transition;

            lock (_transitionLock)
            {
                // Lists are created on first use, so items can be stored for any pair of states,
                // whether or not the definition allows that change.
                if (!TryGetTransitionList(from, to, out transition))
                {
                    var name = GetTransitionName(from, to);
                    transition = new List<TTransitionQueueItem>();
                    _transitions[name] = transition;
                }

                transition.Add(item);
            }
        }

        public bool TryGetTransitionList(State from, State to, out List<TTransitionQueueItem> list)
        {
            var name = GetTransitionName(from, to);
            var result = _transitions.TryGetValue(name, out list);

            return result;
        }

        internal bool TryGetNextOperation(out TTransitionQueueItem item)
        {
            var result = false;
            item = default (TTransitionQueueItem);

            lock (_transitionLock) {
                List<TTransitionQueueItem> transition;

                // Example: with items A and B stored for the open transition, the first two calls
                // return A then B, and the third returns false until a new transition resets the
                // index.
                if (TryGetTransitionList(_current, _currentTransitionEndState, out transition)
                    && _currentTransitionItemIndex < transition.Count) {
                    item = transition[_currentTransitionItemIndex];
                    _currentTransitionItemIndex++;

                    result = true;
                }
            }

            return result;
        }
    }
}
