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
            foreach (State i in current.Transitions)
            {
                if (ReferenceEquals(i, desiredState))
                {
                    return true;
                }

                if (!ReferenceEquals(i, current) && CanEventuallyTransitionFromTo(i, desiredState))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
