/*
 * Raised by StateMachine.DoneTransition and FailedTransition when no transition has been started;
 * it keeps the machine name and current state.
 */
using System;
using CalneVio.Services.Tasks.States;

namespace CalneVio.Services.Tasks.Exceptions
{
    internal class NoActiveTransitionException : ApplicationException
    {
        private readonly string _name;
        private readonly State _state;
        public NoActiveTransitionException(string name, State state)
        {
            _name = name;
            _state = state;
        }
    }
}
