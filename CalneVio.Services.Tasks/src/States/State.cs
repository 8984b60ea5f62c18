/*
 * A named node in a state graph that keeps an ordered list of the distinct states it may move to.
 * Transitions are added with AddTransitionTo until Freeze is called, after which adding throws; a
 * state with no outgoing transitions is treated as terminal by StateMachine.HasEnded and
 * FailedTransition.
 */
using System.Collections.Generic;

using Torrora.Common.Utilities;
using System;

namespace CalneVio.Services.Tasks.States
{
    public class State
    {
        private readonly IList<State> _transitions;
        private readonly string _name;

        public bool _frozen = false;

        public State(string name)
        {
            Validate.ParamNotNullOrEmpty(name, "name");

            _name = name;
            _transitions = new List<State>();
        }

        public string Name
        {
            get { return _name; }
        }

        public bool CanTransitionTo(State destination)
        {
            // State does not override Equals, so this matches only the same State instance, not
            // another state with the same name.
            var result = _transitions.Contains(destination);

            return result;
        }

        public IEnumerable<State> Transitions
        {
            get {
                foreach (var i in _transitions) {
                    yield return i;
                }
            }
        }

        public int TransitionCount
        {
            get { return _transitions.Count; }
        }

        public void Freeze()
        {
            _frozen = true;
        }

        public void AddTransitionTo(State destination)
        {
            if (_frozen)
            {
                throw new InvalidOperationException();
            }

            // Each destination may appear once; a second add of the same instance throws instead
            // of being ignored.
            if (_transitions.Contains(destination))
            {
                throw new ArgumentOutOfRangeException("destination");
            }

            _transitions.Add(destination);
        }
    }
}
