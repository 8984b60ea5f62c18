/*
 * Raised by StateMachine.StartTransitionTo when an allowed change of state is requested while
 * another transition is still open.
 */
using CalneVio.Services.Tasks.States;

namespace CalneVio.Services.Tasks.Exceptions
{
    internal class AlreadyHaveActiveTransitionException : InvalidTransitionException
    {
        public AlreadyHaveActiveTransitionException(string name, State current, State desired)
            : base(name, current, desired)
        {
        }
    }
}
