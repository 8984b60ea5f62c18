/*
 * Raised by StateMachine.StartTransitionTo when the definition forbids the requested change of
 * state.
 */
using System;

using CalneVio.Services.Tasks.States;

namespace CalneVio.Services.Tasks.Exceptions
{
    internal class InvalidTransitionException : Exception
    {
       public InvalidTransitionException(string name, State current, State desired)
       {
       }
    }
}
