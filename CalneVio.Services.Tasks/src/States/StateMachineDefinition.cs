/*
 * Describes a state machine whose subclasses supply the initial state and a lookup by name, while
 * the base answers whether one state reaches another, either by a direct edge or through any chain
 * of transitions.
 */
using System.Collections.Generic;

namespace CalneVio.Services.Tasks.States
{
    public abstract class StateMachineDefinition
    {
        public abstract State InitialState { get; }

        public abstract State StateByName(string name);

        /// <summary>
        /// Only direct edges count; use CanEventuallyTransitionFromTo for reachability.
        /// </summary>
        public bool CanTransitionFromTo(State current, State desiredState)
        {
            if (current.CanTransitionTo(desiredState))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Depth-first search through outgoing edges; edges from a state back to itself are
        /// skipped.
        /// </summary>
        public bool CanEventuallyTransitionFromTo(State current, State desiredState)
        {
            return CanEventuallyTransitionFromTo(current, desiredState, new HashSet<State>());
        }

        private bool CanEventuallyTransitionFromTo(State current, State desiredState, HashSet<State> visited)
        {
            // Each state is expanded at most once, so a cycle such as A to B to A ends here with
            // false instead of recursing forever.
            if (!visited.Add(current))
            {
                return false;
            }

            foreach (State i in current.Transitions)
            {
                // Targets match by reference, so an equal but distinct State object does not count
                // as the desired state.
                if (ReferenceEquals(i, desiredState))
                {
                    return true;
                }

                if (!ReferenceEquals(i, current) && CanEventuallyTransitionFromTo(i, desiredState, visited))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
